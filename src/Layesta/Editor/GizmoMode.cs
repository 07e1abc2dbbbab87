/*
 * Parameterless callback type used for a gizmo edit mode.
 */
namespace Layesta.Editor
{
    public delegate void GizmoEditMode();
}
