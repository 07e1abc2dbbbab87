/*
 * Whether the tuner head is placed in the tuner or in the editor.
 */
namespace Layesta.Editor
{
    public enum TunerHeadMode
    {
        InTuner,
        InEditor,
    }
}
