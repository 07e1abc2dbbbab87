/*
 * A song read from the player's files. Only .layesta levels (LoadMethodCode.LayestaLevel) have a
 * reader; TryCreate gives null for other methods and for files LytLayestaReader.Validate refuses.
 */
using System.Collections;
using UnityEngine;

namespace Layesta.Model
{
    public class LytSong : LytSongBase
    {
        public int Width;
        public int Height;
        /// <summary>
        /// Levels whose info has no version are version 1.
        /// </summary>
        public int LayestaVersion = 1;
        public bool Loaded;

        public static LytSong TryCreate(string path, LoadMethodCode method)
        {
            if (method != LoadMethodCode.LayestaLevel || !LytLayestaReader.Validate(path))
            {
                return null;
            }
            LytSong song = new LytSong { LoadMethod = method, LoadingParam = path };
            new LytLayestaReader(song).LoadSongInfo(song);
            return song.Loaded ? song : null;
        }

        /// <summary>
        /// Loads background_blur.png as the preview image, or background.jpg when the level has no
        /// blurred image.
        /// </summary>
        public override IEnumerator Prepare()
        {
            LytLayestaReader reader = new LytLayestaReader(this);
            yield return reader.LoadPreviewImage(this);
            if (PreviewImage == null)
            {
                ObjectWrap<Sprite> background = new ObjectWrap<Sprite>();
                yield return reader.LoadBackgroundImage(background);
                PreviewImage = background.Reference;
            }
        }
    }
}
