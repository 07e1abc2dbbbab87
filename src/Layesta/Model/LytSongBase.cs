/*
 * A song of the song list: its info, how it is loaded (LoadMethod, with LoadingParam the file
 * path) and its preview image, which Prepare loads before the list is shown.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Layesta.Model
{
    [Serializable]
    public abstract class LytSongBase
    {
        public string Name;
        public string Designer;
        public string Artist;
        /// <summary>
        /// Difficulty names.
        /// </summary>
        public string[] Charts = new string[0];
        public LoadMethodCode LoadMethod;
        public string LoadingParam;
        [NonSerialized]
        public Sprite PreviewImage;

        /// <summary>
        /// Key of the song's high scores: the same for the same name and designer wherever the
        /// file lies.
        /// </summary>
        public string SongHash
        {
            get
            {
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Name + "\n" + Designer));
                    return BitConverter.ToString(hash).Replace("-", "");
                }
            }
        }

        public abstract IEnumerator Prepare();
    }
}
