/*
 * The tuner's music player. The chart runs Offset seconds behind the music: CurrentTime (the
 * tuner's ChartTime) is MusicPlayer.time - Offset, taken again each frame while the music plays and
 * by FixCurrentTime when the offset changes.
 */
using UnityEngine;

namespace Layesta.Audio
{
    public class MediaPlayerManager : MonoBehaviour
    {
        public AudioSource MusicPlayer;
        /// <summary>
        /// Seconds; LytGameplayManager keeps it in milliseconds in the preferences.
        /// </summary>
        public float Offset;

        public float CurrentTime { get; private set; }

        /// <summary>
        /// Reads false once the music has reached its end. Setting true plays on from where the
        /// music stands; setting false pauses it there.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return MusicPlayer.isPlaying;
            }
            set
            {
                if (value == MusicPlayer.isPlaying) return;
                if (value)
                {
                    float time = MusicPlayer.time;
                    MusicPlayer.Play();
                    MusicPlayer.time = time;
                }
                else
                {
                    MusicPlayer.Pause();
                }
                FixCurrentTime();
            }
        }

        public void FixCurrentTime()
        {
            CurrentTime = MusicPlayer.time - Offset;
        }

        /// <summary>
        /// Puts a clip in the player, stopped at startTime.
        /// </summary>
        public void Load(AudioClip music, float startTime)
        {
            MusicPlayer.Stop();
            MusicPlayer.clip = music;
            MusicPlayer.time = startTime;
            FixCurrentTime();
        }

        public void UpdateTime()
        {
            if (MusicPlayer.isPlaying) FixCurrentTime();
        }

        public void CleanUp()
        {
            MusicPlayer.Stop();
            MusicPlayer.clip = null;
        }
    }
}
