/*
 * The player's preferences, kept by LayestaSystem as JSON in Settings/Preferences.json. Optimize
 * sets the defaults used when there is no saved file.
 */
using Layesta.Localization;
using Newtonsoft.Json;
using UnityEngine;

public class PreferencesContainer
{
    public int Build;
    /// <summary>
    /// Resolution in tenths of the device resolution: 10 is 1.0x.
    /// </summary>
    public int ResolutionRatio = 10;
    public LanguageCode Language = LanguageCode.简体中文;
    /// <summary>
    /// Tenths of the tuner's chart speed: 75 is 7.5.
    /// </summary>
    public int ChartplaySpeed = 70;
    /// <summary>
    /// Music offset in milliseconds.
    /// </summary>
    public int MusicPlayerPreciseOffset;
    public bool DisplayJudgeDeltaTime;
    public bool ReadAudioClipAsCompressed;

    /// <summary>
    /// 1 when note positions are computed by scheduled jobs. The setting menu's toggle keeps it in
    /// PlayerPrefs under the same name.
    /// </summary>
    [JsonIgnore]
    public int UseJobSystem => PlayerPrefs.GetInt("UseJobSystem", 1);

    public void Optimize()
    {
        ResolutionRatio = 10;
        Language = LanguageCode.简体中文;
        ChartplaySpeed = 70;
        MusicPlayerPreciseOffset = 0;
        DisplayJudgeDeltaTime = false;
        ReadAudioClipAsCompressed = false;
    }
}
