/*
 * Media player state: UnInitialized by default, then one of two music modes.
 */
namespace Layesta.MediaPlayer
{
    public enum MediaPlayerMode
    {
        UnInitialized,
        MusicOboe,
        MusicPrecise,
    }
}
