/*
 * Plays one clip picked at random from _effects on the attached AudioSource, and ignores further
 * Play calls until the _restTime cooldown, counted down in Update, has run out.
 */
using UnityEngine;

public class RandomSfx : MonoBehaviour {

    private AudioSource _audio;
    [SerializeField]
    private AudioClip[] _effects;
    private float _currentRest;
    [SerializeField]
    private float _restTime = 1f;

	// Use this for initialization
	void Awake () {
        _audio = GetComponent<AudioSource>();
	}

    public void Play() {
        if (!_audio) return;
        if (_currentRest > 0)
            return;

        _audio.clip = _effects[Random.Range(0, _effects.Length)];
        _audio.Play();
        _currentRest = _restTime;
    }

    void Update() {
        if (_currentRest > 0) {
            _currentRest -= Time.deltaTime;
        }
    }
}
