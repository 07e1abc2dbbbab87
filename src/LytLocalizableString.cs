/*
 * An asset of key-value string pairs, with multiline values, that is looked up by key through its
 * indexer.
 */
using UnityEngine;

[System.Serializable]
public class LytLocalizableStringProperties
{
    public string Key;
    [Multiline]
    public string Value;
}

[CreateAssetMenu(menuName = "Layesta/Localizable/StringList")]
public class LytLocalizableString : ScriptableObject
{
    public LytLocalizableStringProperties[] Strings;
    public string this[string Key]
    {
        get
        {
            // Linear scan in which the first matching key wins. A missing key returns the literal
            // text Key Not Found.
            foreach(LytLocalizableStringProperties prop in Strings)
            {
                if (prop.Key == Key)
                {
                    return prop.Value;
                }
            }
            return "Key Not Found";
        }
    }
}
