/*
 * Contract giving a note's type, time, degree, world pose and combo degree.
 */
using UnityEngine;

namespace Layesta.Gameplay
{
    public interface INoteInformation
    {
        (int type, float time, float degree, Vector3 position, Quaternion rotation) Basic();
        float ComboDegree();
    }
}
