/*
 * Basic component editing state: Idle by default, then Work or Create.
 */
namespace Layesta.Editor
{
    public enum ComponentBasicMode
    {
        Idle,
        Work,
        Create,
    }
}
