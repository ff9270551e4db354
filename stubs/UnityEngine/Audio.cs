// Stands in for the engine (UnityEngine): audio clips and sources play nothing, but a source plays a
// clip for the clip's length (a blank clip is silent and zero long).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        bool playing;
        float startedAt, pausedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        public float time
        {
            get => playing ? Time.unscaledTime - startedAt : pausedAt;
            set { startedAt = Time.unscaledTime - value; pausedAt = value; }
        }
        public bool isPlaying => playing && clip != null && (loop || time < clip.length);

        public void Play() { playing = true; time = 0f; }
        public void Stop() { playing = false; pausedAt = 0f; }
        public void Pause() { if (playing) { pausedAt = time; playing = false; } }
        public void UnPause() { if (!playing) { playing = true; time = pausedAt; } }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}
