/*
 * Contract giving a note's type, time, degree, world pose and combo degree.
 */
using UnityEngine;

namespace Layesta.Gameplay
{
    public interface INoteInformation
    {
        (int, float, float, Vector3, Quaternion) Basic();
        float ComboDegree();
    }
}
