/*
 * Paths, loaded assets and per-asset load flags for one chart. ChartProperty derives the folder
 * and name from the chart file path, ChartBackground holds three sprites and a video path, and
 * ChartMusic wraps an audio clip together with its length.
 */
using System.IO;
using UnityEngine;

namespace Layesta.Chart
{
    public class ChartProperty
    {
        public string ChartPath;
        public string ChartFolder;
        public string ChartName;
        public ChartProperty(string ChartPath)
        {
            this.ChartPath = ChartPath;
            // Takes the directory that contains the chart file and turns backslashes into forward
            // slashes. For example, C:\Charts\Song\chart.txt gives C:/Charts/Song, and ChartName
            // becomes Song.
            ChartFolder = Directory.GetParent(ChartPath).FullName.Replace('\\', '/');
            ChartName = new DirectoryInfo(ChartFolder).Name;
        }
    }

    public class ChartLoadResult
    {
        public bool isMusicLoaded = false;
        public bool isBackgroundLoaded = false;
        public bool isBackgroundGrayLoaded = false;
        public bool isBackgroundLinearLoaded = false;
        public bool isBackgroundVideoDetected = false;
        public bool isChartLoaded = false;
    }

    public class ChartBackground
    {
        public Sprite Linear;
        public Sprite Gray;
        public Sprite Color;
        public string VideoPath;
    }

    public class ChartMusic
    {
        public AudioClip Music;
        public float Length;
        public ChartMusic(AudioClip Music)
        {
            this.Music = Music;
            // The length is read once from the clip at construction. A null clip throws here.
            Length = Music.length;
        }
    }
}
