/*
 * Which time-value list is being edited: none, tempo, or scroll speed.
 */
namespace Layesta.Editor
{
    public enum TimeValuePairMode
    {
        Idle,
        Bpm,
        ScrollSpeed,
    }
}
