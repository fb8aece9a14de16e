// Stand-in for Unity's AudioClip and AudioSource: nothing is heard; a source plays for its clip's length.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        [SerializeField] private float m_Length;
        public float length => m_Length;

        // Host-facing: a silent clip of the given name and length in seconds.
        public static AudioClip Blank(string name, float length) => new AudioClip { name = name, m_Length = length };
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private bool m_Loop;
        [System.NonSerialized] private float _playedFor = -1f;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool isPlaying => _playedFor >= 0f;

        public void Play() { _playedFor = m_Clip ? 0f : -1f; }

        // Playback runs on unscaled time, as audio is not slowed by Time.timeScale.
        protected internal override void EngineUpdate()
        {
            if (_playedFor < 0f) return;
            _playedFor += Time.unscaledDeltaTime;
            if (!m_Loop && (!m_Clip || _playedFor >= m_Clip.length)) _playedFor = -1f;
        }
    }
}
