// Stand-in for the Unity engine: audio clips as named blank placeholders, and audio sources that log what plays.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        bool playing, paused, _loop;
        float playEnd, oneShotEnd, pausedAt;
        AudioClip last;

        public AudioClip clip { get; set; }
        public bool loop
        {
            get { return _loop; }
            set
            {
                if (_loop && !value && playing)
                    playEnd = Time.time + (clip != null ? clip.length : 0f);
                _loop = value;
            }
        }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;

        public bool isPlaying
        {
            // Playing is judged only from clip lengths against the stub's frame clock, and no
            // sound is ever produced.
            get { return !paused && ((playing && (loop || Time.time < playEnd)) || Time.time < oneShotEnd); }
        }

        string Name { get { return last != null ? last.name : "(no clip)"; } }

        static void Log(string line) { System.Console.WriteLine("[audio] " + line); }

        public void Play()
        {
            // A disabled or inactive source, or one with no clip, returns silently here, whereas
            // Unity logs a warning when asked to play a disabled source.
            if (!enabled || !gameObject.activeInHierarchy || clip == null)
                return;
            last = clip;
            playing = true;
            paused = false;
            playEnd = Time.time + clip.length;
            Log("play " + clip.name + (loop ? " (loop)" : ""));
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            if (!enabled || !gameObject.activeInHierarchy || oneShot == null)
                return;
            last = oneShot;
            oneShotEnd = Mathf.Max(oneShotEnd, Time.time + oneShot.length);
            Log("one-shot " + oneShot.name);
        }

        public void Stop()
        {
            bool wasOn = isPlaying || paused;
            playing = paused = false;
            oneShotEnd = 0f;
            if (wasOn)
                Log("stop " + Name);
        }

        public void Pause()
        {
            if (!isPlaying)
                return;
            paused = true;
            pausedAt = Time.time;
            Log("pause " + Name);
        }

        public void UnPause()
        {
            if (!paused)
                return;
            paused = false;
            playEnd += Time.time - pausedAt;
            oneShotEnd += Time.time - pausedAt;
            Log("resume " + Name);
        }
    }
}
