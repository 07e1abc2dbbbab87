/*
 * Hold-note editing state, which adds NotSupport to Idle, Work and Create.
 */
namespace Layesta.Editor
{
    public enum ComponentHoldNoteMode
    {
        Idle,
        NotSupport,
        Work,
        Create
    }
}
