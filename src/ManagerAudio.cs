/*
 * At start, plays one randomly chosen song on its own AudioSource and exposes the last instance to
 * wake for playing clips. Normal clips rotate through the _audios channels, replacing whatever
 * that channel was playing. Priority clips use one channel and are dropped while it is busy.
 */
using UnityEngine;

public class ManagerAudio : MonoBehaviour {

    public enum playMode
    {
        Normal = 0,
        Priority = 1,
    }

    private static ManagerAudio _instance;

    [SerializeField]
    private AudioSource[] _audios;

    [SerializeField]
    private AudioSource _priorityChannel;

    [SerializeField]
    private AudioClip[] _songs;

    private AudioSource _audio;

    /// <summary>
    /// Starts at -1 so the first Normal clip goes to channel 0; with three channels the order is 0,
    /// 1, 2, 0.
    /// </summary>
    private int _channelIndex = -1;

    public static ManagerAudio Instance
    {
        get
        {
            return _instance;
        }
    }

    void Awake()
    {
        _instance = this;
        _audio = GetComponent<AudioSource>();
    }

    // Use this for initialization
    void Start()
    {
        AudioClip song = null;
        if (_songs.Length > 0)
        {
            // The integer Random.Range excludes the upper bound, so every index of _songs can be
            // picked.
            song = _songs[Random.Range(0, _songs.Length)];
        }

        _audio.clip = song;
        _audio.Play();
    }

    public void Play(AudioClip audio, playMode mode = playMode.Normal)
    {
        if (mode == playMode.Normal)
        {
            _channelIndex++;
            if (_channelIndex >= _audios.Length)
            {
                _channelIndex = 0;
            }

            var channel = _audios[_channelIndex];
            channel.clip = audio;
            channel.Play();
        }
        else if (mode == playMode.Priority)
        {
            if (!_priorityChannel.isPlaying)
            {
                _priorityChannel.clip = audio;
                _priorityChannel.Play();
            }
        }
    }
}
