/*
 * Parameterless callback types for syncing values and for stopping, playing and pausing media.
 */
namespace Layesta.MediaPlayer
{
    public delegate void SyncValuesDelegate();
    public delegate void StopMediaDelegate();
    public delegate void PlayMediaDelegate();
    public delegate void PauseMediaDelegate();
}
