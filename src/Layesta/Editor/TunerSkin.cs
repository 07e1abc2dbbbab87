/*
 * Visual skins for the tuner. Ritmo is the default value.
 */
namespace Layesta.Editor
{
    public enum TunerSkin
    {
        Ritmo,
        Fisica,
    }
}
