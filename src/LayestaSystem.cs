/*
 * Persistent singleton that sets up the app's folders, error log and settings and builds the
 * in-memory song list. Awake loads preferences and user info, creates the per-platform folders,
 * opens the log file and hooks Unity's log callback. It then starts the database coroutine, which
 * scans the imported songs folder, appends built-in songs and prepares each song before setting
 * IsInitialized. Preferences are static and saved on quit, while user info is saved only through
 * SaveUserInfo. Folder paths differ for Android, iOS and the Windows editor and are null on other
 * platforms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Layesta;
using Layesta.Editor;
using Layesta.Gameplay;
using Layesta.Model;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Windows;
using File = System.IO.File;
using Directory = System.IO.Directory;
using LogType = UnityEngine.LogType;
using Screen = UnityEngine.Screen;
using StreamReader = System.IO.StreamReader;

public class LayestaSystem : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; whichever instance wakes last replaces any earlier one.
    /// </summary>
    public static LayestaSystem Instance { get; private set; }
    /// <summary>
    /// False while the song list is being rebuilt; set true only after every song has finished
    /// Prepare.
    /// </summary>
    public bool IsInitialized;

    #region 信息
    public static string LanotaliumServer = "http://editor-server.example";
    #endregion

    #region 持久化数据
    public List<LytBuiltInSong> BuiltInSongs = new List<LytBuiltInSong>();
    public List<LytSongBase> Songs = new List<LytSongBase>();
    public GameplayInfo GameplayInfo = new GameplayInfo();
    public ResultInfo ResultInfo;
    public FanmadeServerUserInfo UserInfo = new FanmadeServerUserInfo();
    /// <summary>
    /// Static, so the loaded preferences outlive this object.
    /// </summary>
    public static PreferencesContainer Preferences = new PreferencesContainer();
    #endregion

    #region 路径
    public string SettingsFolderPath => Application.persistentDataPath + "/Settings";
    public string DatabaseFolderPath => Application.persistentDataPath + "/Database";
    /// <summary>
    /// Calls into the Android Environment class on every access, so it only works on Android;
    /// callers read it only on that platform's branch.
    /// </summary>
    public string ExternalStorageDirectory => new AndroidJavaClass("android.os.Environment").CallStatic<AndroidJavaObject>("getExternalStorageDirectory").Call<string>("getPath");
    public string PreferencesFilePath => SettingsFolderPath + "/Preferences.json";
    public string DefaultSongsFolderPath
    {
        get
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return ExternalStorageDirectory + "/Layesta/Charts";
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return Application.streamingAssetsPath + "/Charts";
            }
            else if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                return "H:\\LayestaLevels";
            }
            return null;
        }
    }
    public string ImportedSongsFolderPath
    {
        get
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return ExternalStorageDirectory + "/Layesta/Lanotalium";
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return Application.persistentDataPath + "/Lanotalium";
            }
            else if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                return "H:\\LayestaLevels";
            }
            return null;
        }
    }
    public string TempFolderPath
    {
        get
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return ExternalStorageDirectory + "/Layesta/Temp";

            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return Application.temporaryCachePath + "/Temp";
            }
            else if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                return "H:\\LayestaLevels\\Temp";
            }
            return null;
        }
    }

    public string UserInfoFilePath
    {
        get
        {
            return Application.persistentDataPath + "/Settings/UserInfo.json";
        }
    }

    public string ErrorLogPath
    {
        get
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return ExternalStorageDirectory + "/Layesta/error_log.txt";

            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return Application.temporaryCachePath + "/error_log.txt";
            }
            else if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                return "H:\\LayestaLevels\\error_log.txt";
            }
            return null;
        }
    }
    #endregion

    #region 广告
    public string AdvertisementGameId
    {
        get
        {
            return "YOUR_ADS_GAME_ID";
        }
    }
    #endregion

    #region System
    /// <summary>
    /// Application.version must be two to four dot-separated integers or Version.Parse throws;
    /// inside LoadPreferences such a throw lands in the catch and resets preferences.
    /// </summary>
    public Version Version => Version.Parse(Application.version);
    StreamWriter debugWriter;
    FileStream debugFileStream;
    public Resolution defaultResolution;
    private void Awake()
    {
        Instance = this;
        LoadPreferences();
        LoadUserInfo();

        if (Application.platform != RuntimePlatform.WindowsEditor)
            Application.targetFrameRate = 60;

        if (Application.platform == RuntimePlatform.Android)
        {
            var StoragePath = ExternalStorageDirectory + "/Layesta";
            if (!Directory.Exists(StoragePath))
                Directory.CreateDirectory(StoragePath);
        }

        if (!Directory.Exists(TempFolderPath))
            Directory.CreateDirectory(TempFolderPath);

        if (!Directory.Exists(SettingsFolderPath))
            Directory.CreateDirectory(SettingsFolderPath);

        if (!Directory.Exists(DatabaseFolderPath))
            Directory.CreateDirectory(DatabaseFolderPath);

        if (!Directory.Exists(ImportedSongsFolderPath))
            Directory.CreateDirectory(ImportedSongsFolderPath);

        // FileMode.Create truncates the log at every launch; the share flags let other processes
        // read or delete the file while it stays open.
        debugFileStream = new FileStream(ErrorLogPath, FileMode.Create, FileAccess.Write, FileShare.Read | FileShare.Delete);
        debugWriter = new StreamWriter(debugFileStream);
        Application.logMessageReceived += Application_logMessageReceived;

        Debug.Log($"Layesta {Version}");
        // Kept across scene loads, so the log hook and song list last for the whole session.
        DontDestroyOnLoad(gameObject);

        // Runs after the log hook is attached, so exceptions logged while scanning songs are
        // written to the file.
        SingletonStartBuildSongDatabase();

        JPush.JPushBinding.Instance.Init(name);
        JPush.JPushBinding.Instance.RequestPermission();

        if (Application.platform == RuntimePlatform.Android)
            Debug.Log(ExternalStorageDirectory);
    }

    private void OnDestroy()
    {
        // Unsubscribe before closing the writer so no later log message writes to a closed stream.
        Application.logMessageReceived -= Application_logMessageReceived;
        debugWriter.Close();
    }

    private void Application_logMessageReceived(string condition, string stackTrace, LogType type)
    {
        var text = type + "\n" + condition + "\n" + stackTrace;
        // Exceptions are also shown as a toast when the scene utility exists; other log types only
        // go to the file.
        if (type == LogType.Exception && LytSceneUtility.Instance != null)
            LytSceneUtility.Instance.Toast(text);

        // Each entry is a wall-clock timestamp, seconds since startup, then type, message and
        // stack trace; flushing after each entry keeps the file complete if the app stops
        // abruptly.
        debugWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        debugWriter.WriteLine(Time.realtimeSinceStartup);
        debugWriter.WriteLine(text);
        debugWriter.Flush();
    }

    public void SavePreferences()
    {
        File.WriteAllText(PreferencesFilePath, JsonConvert.SerializeObject(Preferences));
    }

    public void LoadPreferences()
    {
        try
        {
            // Captured before scaling, so ResolutionRatio scales the starting size: ratio 8 on
            // 1920x1080 gives 1536x864.
            defaultResolution = new Resolution{width = Screen.width, height = Screen.height};
            if (!File.Exists(PreferencesFilePath))
            {
                // With no saved file the existing static container is kept and only Optimize is
                // applied to it.
                Preferences.Optimize();
                return;
            }
            Preferences = JsonConvert.DeserializeObject<PreferencesContainer>(File.ReadAllText(PreferencesFilePath));
            // A JSON text of null deserializes to null instead of throwing, so it is replaced with
            // fresh defaults here.
            if (Preferences == null)
            {
                Preferences = new PreferencesContainer();
                Preferences.Optimize();
                return;
            }
            
            // The stored build number is overwritten with the running build on every successful
            // load.
            Preferences.Build = Version.Build;
            Screen.SetResolution(Mathf.RoundToInt(Preferences.ResolutionRatio / 10f * defaultResolution.width),
                Mathf.RoundToInt(Preferences.ResolutionRatio / 10f * defaultResolution.height), true);
        }
        catch (Exception)
        {
            // Any failure while reading or applying settings deletes the file, so the same file is
            // not read again next launch.
            if (File.Exists(PreferencesFilePath))
            {
                File.Delete(PreferencesFilePath);
            }
            Preferences = new PreferencesContainer();
            Preferences.Optimize();
        }
    }

    public bool AccessGranted
    {
        get
        {
            return !string.IsNullOrWhiteSpace(UserInfo.AccessToken) && !string.IsNullOrWhiteSpace(UserInfo.Id);
        }
    }

    public void SaveUserInfo()
    {
        if (UserInfo == null)
        {
            return;
        }
        File.WriteAllText(UserInfoFilePath, JsonConvert.SerializeObject(UserInfo));
    }

    public void LoadUserInfo()
    {
        try
        {
            // A missing file keeps the default instance from the field initializer.
            if (File.Exists(UserInfoFilePath))
            {
                UserInfo = JsonConvert.DeserializeObject<FanmadeServerUserInfo>(File.ReadAllText(UserInfoFilePath));
                if (UserInfo == null)
                {
                    UserInfo = new FanmadeServerUserInfo();
                }
            }
        }
        catch (Exception e)
        {
            UserInfo = new FanmadeServerUserInfo();
            Debug.Log(e);
        }
    }

    Coroutine buildDatabaseCoroutine;
    void SingletonStartBuildSongDatabase()
    {
        // Only one build runs at a time: a call during a build is ignored, and the field is
        // cleared when the build ends.
        if (buildDatabaseCoroutine == null)
        {
            buildDatabaseCoroutine = StartCoroutine(BuildSongDatabase());
        }
    }

    public void RebuildSongDatabase()
    {
        // Cleared before starting so anything waiting on IsInitialized waits for the new list.
        IsInitialized = false;
        SingletonStartBuildSongDatabase();
    }

    void LoadBuiltInSongs()
    {
        foreach (var song in BuiltInSongs)
        {
            Songs.Add(song);
        }
    }

    void GatherSongs(string Folder)
    {
        foreach (var file in Directory.GetFiles(Folder))
        {
            LytSong song = null;
            // Files ending in .layesta load as packed levels and files whose path has no dot load
            // as asset bundles; other files are skipped. Only the top level is scanned, and each
            // subfolder is tried as one song of separate files.
            if (file.EndsWith(".layesta"))
                song = LytSong.TryCreate(file, LoadMethodCode.LayestaLevel);
            else if (!file.Contains("."))
                song = LytSong.TryCreate(file, LoadMethodCode.AssetBundle);
            if (song != null)
                Songs.Add(song);
        }

        foreach (var folder in Directory.GetDirectories(Folder))
        {
            var song = LytSong.TryCreate(folder, LoadMethodCode.SeperateFiles);
            if (song != null)
                Songs.Add(song);
        }
    }

    IEnumerator PrepareSongViews()
    {
        foreach (var song in Songs)
        {
            // Songs are prepared one after another; each Prepare finishes before the next starts.
            yield return song.Prepare();
        }
    }


    IEnumerator BuildSongDatabase()
    {
        // When the main scene is already active it is reloaded with a callback that reports
        // IsInitialized, which turns true only at the end of this coroutine.
        if (SceneManager.GetActiveScene().name == "LytMain")
            LytSceneUtility.Instance.LoadScene("LytMain", null, () => { return IsInitialized; });

        // Cleared first, so a rebuild replaces every entry instead of adding duplicates.
        Songs.Clear();

        //加载内置曲目
        try
        {
            // Imported songs come first and built-in songs are appended; if the scan throws, the
            // built-in songs in the same block are not added, and the error is logged and toasted.
            GatherSongs(ImportedSongsFolderPath);
            LoadBuiltInSongs();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            LytSceneUtility.Instance.Toast(e.Message);
        }

        yield return PrepareSongViews();
        buildDatabaseCoroutine = null;
        IsInitialized = true;
    }


    private void OnApplicationQuit()
    {
        // Only preferences are saved on quit; user info is written only when SaveUserInfo is
        // called.
        SavePreferences();
    }

    #endregion
}
