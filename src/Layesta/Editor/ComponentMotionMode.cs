/*
 * Motion editing state: idle, horizontal, vertical, rotation or multiple.
 */
namespace Layesta.Editor
{
    public enum ComponentMotionMode
    {
        Idle,
        Horizontal,
        Vertical,
        Rotation,
        Multiple,
    }
}
