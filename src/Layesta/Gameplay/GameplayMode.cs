/*
 * Play modes for a session. NotSet is the default value.
 */
namespace Layesta.Gameplay
{
    public enum GameplayMode
    {
        NotSet,
        Normal,
        Practice,
        Auto,
        Lanotalium,
        Twitter
    }
}
