/*
 * Reveals a Text's content one character at a time. Type queues the characters and blanks the
 * text. Update then waits the start delay and appends one character per delay, playing the
 * AudioSource on the same object for each. Awake calls Type with whatever text the component
 * already holds, so a label types itself out on load.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TypedText : MonoBehaviour {

    private Queue<char> _chars = new Queue<char>();

    [SerializeField]
    private float _startDelay;
    private float _currentStart;
    
    private Text _text;

    [SerializeField]
    private float _delayPerWords;
    private float _currentDelay;

    private string _fullText;
    private AudioSource _audio;
    private bool _setup;

    private void Awake()
    {
        Setup();

        Type(_text.text);
    }

    private void Setup()
    {
        // Setup runs once, whether it is reached from Awake or from a Type call made before Awake.
        if (_setup) {return;}

        _setup = true;
        _text = GetComponent<Text>();
        _audio = GetComponent<AudioSource>();
    }

    public void Type(string text)
    {
        // Null or empty text leaves the current display and queue untouched.
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        Setup();

        _chars = new Queue<char>(text.ToCharArray());
        _currentDelay = _delayPerWords;
        _fullText = string.Empty;
        _text.text = string.Empty;
        // Both timers are reset, so every call waits the full start delay again.
        _currentStart = _startDelay;
    }

    private void Update()
    {
        if (_chars.Count > 0)
        {
            _currentStart -= Time.deltaTime;

            // Once the start delay runs out it stays at or below zero, so only the per-character
            // delay gates later characters. With a 0.05 delay, about 20 characters appear per
            // second, at most one per frame.
            if (_currentStart <= 0)
            {
                _currentDelay -= Time.deltaTime;
                if (_currentDelay <= 0)
                {
                    _currentDelay = _delayPerWords;
                    _fullText += _chars.Dequeue();
                    _text.text = _fullText;

                    if (_audio)
                    {
                        _audio.Play();
                    }
                }
            }
        }
    }
}
