// Stand-in for Unity's engine (not Unity): AudioSource; a source plays for its clip's length in
// simulated time (Time.time) unless it loops or is stopped; paused time does not count.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        [System.NonSerialized]
        private bool started;
        private bool paused;
        private float startTime;
        private float pauseStart;
        private float pausedTotal;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public int priority { get; set; } = 128;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        public bool isPlaying
        {
            get
            {
                if (!started || paused || clip == null)
                {
                    return false;
                }
                return loop || Time.time - startTime - pausedTotal < clip.length;
            }
        }

        /// <summary>
        /// Starts the clip from its beginning; a disabled source or one without a clip does not play.
        /// </summary>
        public void Play()
        {
            started = clip != null && isActiveAndEnabled;
            paused = false;
            startTime = Time.time;
            pausedTotal = 0f;
        }

        public void Stop()
        {
            started = false;
            paused = false;
        }

        public void Pause()
        {
            if (started && !paused)
            {
                paused = true;
                pauseStart = Time.time;
            }
        }

        public void UnPause()
        {
            if (paused)
            {
                paused = false;
                pausedTotal += Time.time - pauseStart;
            }
        }
    }
}
