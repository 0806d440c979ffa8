// Stand-in for Unity's AudioClip and AudioSource: silent clips of a length; a playing source advances its time and stops at the clip's end.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public AudioClip() { }
        internal int samples { get; private set; }
        internal int channels { get; private set; }
        internal int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        AudioClip current;
        bool playing, paused;

        public AudioClip clip
        {
            get { return current; }
            set { if (value != current) Stop(); current = value; }
        }
        public bool isPlaying { get { return playing && !paused; } }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float volume { get; set; } = 1f;
        public float time { get; private set; }

        // From the start of the clip; an inactive object's source does not play.
        public void Play()
        {
            Stop();
            playing = current != null && gameObject.activeInHierarchy;
        }
        public void Pause() { if (playing) paused = true; }
        public void UnPause() { paused = false; }
        public void Stop() { playing = paused = false; time = 0f; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        // Audio runs in real time: the unscaled frame time.
        internal void Advance(float seconds)
        {
            if (!isPlaying) return;
            if (current == null || !enabled || !gameObject.InScene) { Stop(); return; }
            time += seconds;
            float length = current.length;
            if (time < length) return;
            if (loop && length > 0) time %= length;
            else Stop();
        }
    }
}
