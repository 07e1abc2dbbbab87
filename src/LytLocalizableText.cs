/*
 * Keeps a UI Text in step with the current language. On Start it subscribes to the localization
 * manager's event and applies the current language at once, and it unsubscribes on destroy. Each
 * change copies the matching entry's text and font onto the Text.
 */
using UnityEngine;
using UnityEngine.UI;
using Layesta.Localization;
using Layesta.Localization.Text;

[RequireComponent(typeof(Text))]
public class LytLocalizableText : MonoBehaviour
{
    private Text text;
    public LocalizableTextProperties[] localizations;

    void Start()
    {
        text = GetComponent<Text>();
        LytLocalizationManager.Instance.OnLanguageChange.AddListener(OnLanguageChange);
        OnLanguageChange(LytLocalizationManager.Instance.CurrentLanguage);
    }

    void OnDestroy()
    {
        LytLocalizationManager.Instance.OnLanguageChange.RemoveListener(OnLanguageChange);
    }

    public void Refresh()
    {
        OnLanguageChange(LytLocalizationManager.Instance.CurrentLanguage);
    }

    /// <summary>
    /// Entries for other languages are ignored, so with no match the text and font stay unchanged.
    /// An entry without a font falls back to the manager's default for that language.
    /// </summary>
    public void OnLanguageChange(LanguageCode language)
    {
        text = GetComponent<Text>();
        foreach (LocalizableTextProperties localization in localizations)
        {
            if (localization.Language == language)
            {
                text.text = localization.Text;
                if (localization.Font != null)
                {
                    text.font = localization.Font;
                }
                else
                {
                    text.font = LytLocalizationManager.Instance.DefaultFont(language);
                }
            }
        }
    }
}
