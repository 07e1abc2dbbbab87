/*
 * Gizmo state: idle, creating, or moving horizontally, vertically or by rotation.
 */
namespace Layesta.Editor
{
    public enum GizmoMotionMode
    {
        Idle,
        Create,
        Horizontal,
        Vertical,
        Rotation,
    }
}
