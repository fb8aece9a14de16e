// Stand-in for Unity's UnityEngine.Audio.AudioMixer: exposed parameters are stored and read back; nothing is mixed.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : UnityEngine.Object
    {
        [System.NonSerialized] private readonly Dictionary<string, float> _values = new Dictionary<string, float>();

        public bool SetFloat(string name, float value) { _values[name] = value; return true; }
        public bool GetFloat(string name, out float value) { return _values.TryGetValue(name, out value); }
    }
}
