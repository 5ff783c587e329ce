// Stand-in for UnityEngine.AudioListener, AudioSource and AudioClip: nothing is heard; the volume and what plays are
// kept, and each clip played is written in the log ("AudioSource.Play: <clip>"). A source plays for its clip's length
// (the clips are art: a placeholder clip lasts 0 seconds), or on if it loops.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
        private bool m_Playing;
        private float m_Start;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float panStereo { get; set; }
        public bool loop { get; set; }

        public bool isPlaying { get { return m_Playing && clip != null && (loop || Time.time - m_Start < clip.length); } }

        public void Play()
        {
            m_Playing = true;
            m_Start = Time.time;
            Debug.Log("AudioSource.Play: " + (clip != null ? clip.name : "-") + (loop ? " (loop)" : string.Empty));
        }

        public void Stop() { m_Playing = false; }
    }
}
