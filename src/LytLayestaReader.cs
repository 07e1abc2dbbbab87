/*
 * Reads a song package zip through lzip. Validate checks that an archive has a parsable
 * info.bytes, a music entry and background.jpg, and LoadSongInfo fills an LytSong from info.bytes.
 * Coroutines read entry bytes on a thread-pool Task, yielding each frame until it completes, then
 * build textures, sprites and audio on the main thread. The instance coroutines read the stored
 * song's LoadingParam as the archive path, and its LayestaVersion picks the chart entry name, so
 * that song's info must be loaded before LoadIntoChartContainer. Music is written to a temp file,
 * loaded through a file URL, then deleted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Text;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Layesta;
using Layesta.Model;
using Layesta.Chart;

public class LayestaReaderException : System.Exception
{
    public LayestaReaderException(string message) : base(message)
    {
    }
}

public class LytLayestaReader
{
    /// <summary>
    /// Returns false at the first failing check. info.bytes is read field by field in the same
    /// layout LoadSongInfo uses, and any read error counts as invalid.
    /// </summary>
    public static bool Validate(string path)
    {
        if (lzip.validateFile(path) == false)
        {
            return false;
        }
        if (lzip.entryExists(path, "info.bytes") == false)
        {
            return false;
        }
        try {
            MemoryStream infoStream = new MemoryStream(lzip.entry2Buffer(path, "info.bytes"));
            BinaryReader infoReader = new BinaryReader(infoStream);
            infoReader.ReadString(); // name
            infoReader.ReadString(); // designer
            // Count of chart name strings that follow, each skipped.
            int charts = infoReader.ReadInt32();
            for (int i = 0; i < charts; ++i)
            {
                infoReader.ReadString();
            }
            infoReader.ReadInt32(); // width
            infoReader.ReadInt32(); // height
            // Artist and version are optional trailing fields, read only while bytes remain, so
            // shorter info.bytes files still validate.
            if (infoReader.BaseStream.Length > infoReader.BaseStream.Position)
            {
                infoReader.ReadString(); // artist
            }
            if (infoReader.BaseStream.Length > infoReader.BaseStream.Position)
            {
                infoReader.ReadInt32(); // layesta version
            }
            infoReader.Close();
            infoStream.Close();
        } catch (Exception) {
            return false;
        }
        // The Windows editor expects an OGG entry and every other platform an MP3 entry, the same
        // entry LoadAudioClip extracts.
        if (lzip.entryExists(path, Application.platform == RuntimePlatform.WindowsEditor ? "music.ogg" : "music.mp3") == false)
        {
            return false;
        }
        if (lzip.entryExists(path, "background.jpg") == false)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Song whose LoadingParam and LayestaVersion the instance coroutines read.
    /// </summary>
    private LytSong song;
    public LytLayestaReader(LytSong song)
    {
        this.song = song;
    }
    /// <summary>
    /// Fills the song passed in rather than the stored one. Loaded becomes true only if every read
    /// succeeds; on failure the exception is logged and fields read so far stay set.
    /// </summary>
    public void LoadSongInfo(LytSong song)
    {
        try
        {
            MemoryStream infoStream = new MemoryStream(lzip.entry2Buffer(song.LoadingParam, "info.bytes"));
            BinaryReader infoReader = new BinaryReader(infoStream);
            song.Name = infoReader.ReadString();
            song.Designer = infoReader.ReadString();
            // The Int32 count sizes the array before the names are read in order.
            song.Charts = new string[infoReader.ReadInt32()];
            for (int i = 0; i < song.Charts.Length; ++i)
            {
                song.Charts[i] = infoReader.ReadString();
            }
            song.Width = infoReader.ReadInt32();
            song.Height = infoReader.ReadInt32();
            if (infoReader.BaseStream.Length > infoReader.BaseStream.Position)
            {
                song.Artist = infoReader.ReadString();
            }
            if (infoReader.BaseStream.Length > infoReader.BaseStream.Position)
            {
                song.LayestaVersion = infoReader.ReadInt32();
            }
            infoReader.Close();
            infoStream.Close();
            song.Loaded = true;
        } catch (System.Exception ex)
        {
            Debug.LogException(ex);
        }
    }

    /// <summary>
    /// Leaves PreviewImage unchanged when the archive has no background_blur.png.
    /// </summary>
    public IEnumerator LoadPreviewImage(LytSong song)
    {
        if (lzip.entryExists(song.LoadingParam, "background_blur.png") == false)
        {
            yield break;
        }
        // Extraction runs off the main thread while the coroutine polls IsCompleted each frame, so
        // the frame is not blocked. Texture creation then happens back on the main thread, as
        // Unity requires.
        Task<byte[]> task = new Task<byte[]>(() =>
        {
            return lzip.entry2Buffer(song.LoadingParam, "background_blur.png");
        });
        task.Start();
        while (task.IsCompleted == false)
        {
            yield return null;
        }
        // The 2x2 size is a placeholder: LoadImage resizes the texture to the decoded image, and
        // the sprite pivot is its centre.
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(task.Result);
        song.PreviewImage = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        yield break;
    }

    /// <summary>
    /// Same pattern for background.jpg, returning the sprite through the wrapper because iterator
    /// methods cannot have out parameters.
    /// </summary>
    public IEnumerator LoadBackgroundImage(ObjectWrap<Sprite> sprite)
    {
        if (lzip.entryExists(song.LoadingParam, "background.jpg") == false)
        {
            yield break;
        }
        Task<byte[]> task = new Task<byte[]>(() =>
        {
            return lzip.entry2Buffer(song.LoadingParam, "background.jpg");
        });
        task.Start();
        while (task.IsCompleted == false)
        {
            yield return null;
        }
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(task.Result);
        sprite.Reference = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        yield break;
    }

    /// <summary>
    /// Leaves bytes.Reference null when the entry is missing, which every caller checks as its
    /// signal to stop.
    /// </summary>
    IEnumerator LoadBytes(ObjectWrap<byte[]> bytes, string entry)
    {
        if (lzip.entryExists(song.LoadingParam, entry) == false)
        {
            yield break;
        }
        Task<byte[]> task = new Task<byte[]>(() =>
        {
            return lzip.entry2Buffer(song.LoadingParam, entry);
        });
        task.Start();
        while (task.IsCompleted == false)
        {
            yield return null;
        }
        bytes.Reference = task.Result;
        yield break;
    }

    /// <summary>
    /// Writes the entry into the temp folder under the entry's own name and returns the path with
    /// forward slashes, e.g. C:\Temp\music.ogg becomes C:/Temp/music.ogg for the file URL.
    /// </summary>
    IEnumerator LoadBytesIntoFile(ObjectWrap<string> path, string entry)
    {
        ObjectWrap<byte[]> bytes = new ObjectWrap<byte[]>();
        yield return LoadBytes(bytes, entry);
        if (bytes.Reference == null)
        {
            yield break;
        }
        string audio = $"{LayestaSystem.Instance.TempFolderPath}/{entry}";
        File.WriteAllBytes(audio, bytes.Reference);
        path.Reference = audio.Replace("\\", "/");
    }

    /// <summary>
    /// Builds a sprite from one of the three background entries and sets the matching
    /// ChartLoadResult flag. Any other entry name has its texture destroyed and sets nothing.
    /// </summary>
    IEnumerator LoadSprite(ChartContainer chartContainer, string entry)
    {
        ObjectWrap<byte[]> bytes = new ObjectWrap<byte[]>();
        yield return LoadBytes(bytes, entry);
        if (bytes.Reference == null)
        {
            yield break;
        }
        Texture2D texture = new Texture2D(2, 2);
        // The true argument marks the texture non-readable after upload, releasing its CPU-side
        // copy.
        texture.LoadImage(bytes.Reference, true);
        if (entry == "background.jpg")
        {
            chartContainer.ChartBackground.Color = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            chartContainer.ChartLoadResult.isBackgroundLoaded = true;
        }
        else if (entry == "background_gray.jpg")
        {
            chartContainer.ChartBackground.Gray = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            chartContainer.ChartLoadResult.isBackgroundGrayLoaded = true;
        }
        else if (entry == "background_linear.jpg")
        {
            chartContainer.ChartBackground.Linear = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            chartContainer.ChartLoadResult.isBackgroundLinearLoaded = true;
        }
        else
        {
            GameObject.Destroy(texture);
        }
    }

    /// <summary>
    /// Returns a compressed clip through the wrapper. The temp file is deleted whether loading
    /// succeeds or reports an error.
    /// </summary>
    public IEnumerator LoadAudioClip(ObjectWrap<AudioClip> audioClip)
    {
        ObjectWrap<string> path = new ObjectWrap<string>();
        yield return LoadBytesIntoFile(path, Application.platform == RuntimePlatform.WindowsEditor ? "music.ogg" : "music.mp3");
        if (path.Reference == null)
        {
            yield break;
        }
        string musicUrl = $"{(Application.platform == RuntimePlatform.WindowsEditor ? "file:///" : "file://")}{path.Reference}";
        WWW w = new WWW(musicUrl);
        yield return w;
        if (w.error != null)
        {
            Debug.Log(w.error);
            File.Delete(path.Reference);
            yield break;
        }
        audioClip.Reference = w.GetAudioClipCompressed();
        File.Delete(path.Reference);
    }

    /// <summary>
    /// Container variant; isMusicLoaded is set only when the clip was created.
    /// </summary>
    IEnumerator LoadAudioClip(ChartContainer chartContainer)
    {
        ObjectWrap<string> path = new ObjectWrap<string>();
        yield return LoadBytesIntoFile(path, Application.platform == RuntimePlatform.WindowsEditor ? "music.ogg" : "music.mp3");
        if (path.Reference == null)
        {
            yield break;
        }
        string musicUrl = $"{(Application.platform == RuntimePlatform.WindowsEditor ? "file:///" : "file://")}{path.Reference}";
        WWW w = new WWW(musicUrl);
        yield return w;
        if (w.error != null)
        {
            Debug.Log(w.error);
            File.Delete(path.Reference);
            yield break;
        }
        // A compressed clip is used only when the preference asks for it and the UseOboe player
        // pref is 0 or unset; otherwise the fully decoded clip is taken.
        chartContainer.ChartMusic = new ChartMusic(LayestaSystem.Preferences.ReadAudioClipAsCompressed && PlayerPrefs.GetInt("UseOboe", 0) == 0 ? w.GetAudioClipCompressed() : w.GetAudioClip());
        chartContainer.ChartLoadResult.isMusicLoaded = true;
        File.Delete(path.Reference);
    }

    /// <summary>
    /// Decodes the entry as text with StreamReader's default UTF-8 handling and parses it into
    /// ChartData.
    /// </summary>
    IEnumerator LoadChart(ChartContainer chartContainer, string entry)
    {
        ObjectWrap<byte[]> bytes = new ObjectWrap<byte[]>();
        yield return LoadBytes(bytes, entry);
        if (bytes.Reference == null)
        {
            yield break;
        }
        StreamReader reader = new StreamReader(new MemoryStream(bytes.Reference));
        string chartText = reader.ReadToEnd();
        reader.Close();
        chartContainer.ChartData = new ChartData(chartText);
        chartContainer.ChartLoadResult.isChartLoaded = true;
    }

    /// <summary>
    /// Runs the steps in sequence: three backgrounds, music, then chart. A missing entry only
    /// leaves its ChartLoadResult flag unset, so callers must check the flags.
    /// </summary>
    public IEnumerator LoadIntoChartContainer(ChartContainer chartContainer, string difficulty)
    {
        yield return LoadSprite(chartContainer, "background.jpg");
        yield return LoadSprite(chartContainer, "background_gray.jpg");
        yield return LoadSprite(chartContainer, "background_linear.jpg");
        yield return LoadAudioClip(chartContainer);
        switch (song.LayestaVersion)
        {
            case 1:
                // Version 1 names charts after the difficulty, with MasterDefault mapped to plain
                // chart.txt; e.g. Hard gives chart_Hard.txt. Versions other than 1 or 2 load no
                // chart.
                yield return LoadChart(chartContainer, difficulty == "MasterDefault" ? "chart.txt" : $"chart_{difficulty}.txt");
                break;
            case 2:
                // Version 2 Base64-encodes the UTF-8 difficulty name, so any name maps to ASCII;
                // e.g. Hard gives chart_SGFyZA==.txt.
                yield return LoadChart(chartContainer, $"chart_{System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(difficulty))}.txt");
                break;
        }
    }
}
