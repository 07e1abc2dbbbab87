/*
 * Interface languages. Simplified Chinese comes first, so it is the default value.
 */
namespace Layesta.Localization
{
    public enum LanguageCode
    {
        简体中文,
        English,
    }
}
