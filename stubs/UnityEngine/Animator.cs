// Stand-in for Unity's Animator: stores its parameters and layer weights. No clips play; the current state
// comes from a RuntimeAnimatorController, here a list of "parameter == value -> state" transitions the host sets up.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public struct Transition
        {
            public string parameter;
            public bool value;
            public string state;
            public Transition(string parameter, bool value, string state) { this.parameter = parameter; this.value = value; this.state = state; }
        }

        public string defaultState = "";
        public List<string> layers = new List<string> { "Base Layer" };
        public List<Transition> transitions = new List<Transition>();
    }

    public struct AnimatorStateInfo
    {
        internal string _name;
        public bool IsName(string name) => name == _name || name == "Base Layer." + _name;
    }

    public class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController m_Controller;
        [System.NonSerialized] private Dictionary<int, float> _floats = new Dictionary<int, float>();
        [System.NonSerialized] private Dictionary<int, int> _ints = new Dictionary<int, int>();
        [System.NonSerialized] private Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        [System.NonSerialized] private HashSet<int> _triggers = new HashSet<int>();
        [System.NonSerialized] private Dictionary<int, float> _layerWeights = new Dictionary<int, float>();
        [System.NonSerialized] private string _state;
        [System.NonSerialized] private bool _manual;

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get => m_Controller; set { m_Controller = value; _state = null; } }

        // FNV-1a: any stable name hash serves, since src only passes the hashes back.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name) { h = (h ^ c) * 16777619; }
                return (int)h;
            }
        }

        public void SetFloat(string name, float value) => _floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => _floats[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => _floats.TryGetValue(id, out float v) ? v : 0f;
        public void SetInteger(string name, int value) => _ints[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => _ints[id] = value;
        public void SetBool(string name, bool value) => _bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => _bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => _bools.TryGetValue(id, out bool v) && v;
        // A trigger is a bool that the transition it fires consumes.
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) { _bools[id] = true; _triggers.Add(id); }

        public int GetLayerIndex(string layerName) => m_Controller ? m_Controller.layers.IndexOf(layerName) : -1;
        /// <summary>
        /// Layer 0 keeps whatever weight is set here, while Unity always holds the base layer at
        /// weight 1.
        /// </summary>
        public void SetLayerWeight(int layerIndex, float weight) => _layerWeights[layerIndex] = weight;
        public float GetLayerWeight(int layerIndex) => _layerWeights.TryGetValue(layerIndex, out float w) ? w : layerIndex == 0 ? 1f : 0f;

        public void SetTimeUpdateMode(Experimental.Director.DirectorUpdateMode mode) => _manual = mode == Experimental.Director.DirectorUpdateMode.Manual;

        /// <summary>
        /// The new state is reported at once, while Unity applies Play on the animator's next
        /// update and shows the old state until then.
        /// </summary>
        public void Play(string stateName) => _state = stateName;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { _name = _state ?? (m_Controller ? m_Controller.defaultState : "") };
        }

        // Manual advance (DirectorUpdateMode.Manual), as src calls it.
        public void Update(float deltaTime) => Evaluate();

        protected internal override void EngineUpdate()
        {
            if (!_manual) Evaluate();
        }

        // Takes the first transition whose condition holds; a trigger that fires is consumed.
        private void Evaluate()
        {
            if (!m_Controller) return;
            if (_state == null) _state = m_Controller.defaultState;
            foreach (RuntimeAnimatorController.Transition t in m_Controller.transitions)
            {
                int id = StringToHash(t.parameter);
                if (GetBool(id) != t.value || t.state == _state) continue;
                _state = t.state;
                if (_triggers.Contains(id)) _bools[id] = false;
                break;
            }
        }
    }
}
