/*
 * Holds the current language and its fonts and string lists, indexed by the enum's integer value,
 * and broadcasts changes through OnLanguageChange. Start loads the saved preference and fires the
 * event. RollLanguage cycles to the next language, saves it, and reports it to the server when
 * access is granted. The report is skipped when the locale stored in PlayerPrefs already matches,
 * and the stored value is updated only after a Succeed reply.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Layesta.Localization;
using Newtonsoft.Json.Linq;

public class LytLocalizationManager : MonoBehaviour
{
    [HideInInspector]
    public OnLanguageChangeEvent OnLanguageChange = new OnLanguageChangeEvent();
    public Font[] DefaultFonts;
    public static LytLocalizationManager Instance { get; private set; }
    public LanguageCode CurrentLanguage;
    public LytLocalizableString[] StringLists;
    /// <summary>
    /// Code sent to the server; every language other than English maps to zh.
    /// </summary>
    public string CurrentLanguageCode
    {
        get
        {
            switch (CurrentLanguage)
            {
                case LanguageCode.简体中文:
                    return "zh";
                case LanguageCode.English:
                    return "en";
                default:
                    return "zh";
            }
        }
    }
    public Font DefaultFont(LanguageCode language)
    {
        // Relies on DefaultFonts being ordered by the enum's integer values.
        return DefaultFonts[(int)language];
    }

    void Start()
    {
        Instance = this;
        CurrentLanguage = LayestaSystem.Preferences.Language;
        OnLanguageChange.Invoke(CurrentLanguage);
    }

    public void RollLanguage()
    {
        // Wraps at the length of DefaultFonts, so that array decides how many languages are
        // cycled; e.g. with two fonts, 1 + 1 = 2 wraps to 0.
        int lang = (int)CurrentLanguage + 1;
        if (lang == DefaultFonts.Length)
        {
            lang = 0;
        }
        CurrentLanguage = (LanguageCode)lang;
        LayestaSystem.Preferences.Language = CurrentLanguage;
        OnLanguageChange.Invoke(CurrentLanguage);
        UploadLocale();
    }

    public string this[string Key]
    {
        get
        {
            // StringLists follows the same per-language order as DefaultFonts.
            return StringLists[(int)CurrentLanguage][Key];
        }
    }

    public void UploadLocale()
    {
        if (LayestaSystem.Instance.AccessGranted)
        {
            // Sends only when no locale is stored or the stored one differs from the current code.
            if (!PlayerPrefs.HasKey("layesta_locale") || !PlayerPrefs.GetString("layesta_locale").Equals(CurrentLanguageCode))
            {
                StartCoroutine(UploadLocaleCoroutine());
            }
        }
    }

    IEnumerator UploadLocaleCoroutine()
    {
        UnityWebRequest web = new UnityWebRequest
        {
            downloadHandler = new DownloadHandlerBuffer(),
            url = $"https://api.game-server.example/user/locale/{CurrentLanguageCode}",
            method = "GET"
        };
        web.SetRequestHeader("Authorization", "Bearer " + LayestaSystem.Instance.UserInfo.AccessToken);
        yield return web.SendWebRequest();
        if (!string.IsNullOrWhiteSpace(web.error))
        {
            Debug.Log(web.error);
            yield break;
        }
        string reponse = web.downloadHandler.text;
        try
        {
            JObject obj = JObject.Parse(reponse);
            // A reply without a Message field throws here and is logged by the catch.
            string message = obj["Message"].Value<string>();
            if (message.Equals("Succeed"))
            {
                PlayerPrefs.SetString("layesta_locale", CurrentLanguageCode);
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
        }
    }
}
