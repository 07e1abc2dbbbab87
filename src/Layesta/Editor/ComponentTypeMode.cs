/*
 * Type component editing state: Idle by default, then Work or Create.
 */
namespace Layesta.Editor
{
    public enum ComponentTypeMode
    {
        Idle,
        Work,
        Create,
    }
}
