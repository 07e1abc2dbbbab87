/*
 * A song shipped with the game: its music, background and one chart file per difficulty, in the
 * order of Charts. LayestaSystem lists the built-in songs it is given in BuiltInSongs.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Layesta.Model
{
    [Serializable]
    public class LytBuiltInSong : LytSongBase
    {
        public AudioClip Music;
        public Sprite Background;
        /// <summary>
        /// Chart text (JSON of the LnmReadJson shape) of each difficulty, in the order of Charts.
        /// </summary>
        public TextAsset[] ChartFiles = new TextAsset[0];

        public LytBuiltInSong()
        {
            LoadMethod = LoadMethodCode.BuiltIn;
        }

        /// <summary>
        /// The chart text of a difficulty, or null for a difficulty the song lacks. "MasterDefault"
        /// (a song without difficulty names) gives the first chart.
        /// </summary>
        public string GetChartText(string difficulty)
        {
            int index = difficulty == "MasterDefault" ? 0 : Array.IndexOf(Charts, difficulty);
            return index < 0 || index >= ChartFiles.Length ? null : ChartFiles[index].text;
        }

        public override IEnumerator Prepare()
        {
            PreviewImage = Background;
            yield break;
        }
    }
}
