/*
 * Sound-effect themes for the tuner. Lanota is the default value.
 */
namespace Layesta.Tuner
{
    public enum AudioEffectTheme
    {
        Lanota,
        Stellights,
    }
}
