// Stand-in for Unity's Component, Behaviour, MonoBehaviour and ScriptableObject.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [System.NonSerialized] internal GameObject _gameObject;

        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return _gameObject?.transform; } }
        public override string name { get { return _gameObject != null ? _gameObject.name : base.name; } set { if (_gameObject != null) { _gameObject.name = value; } else { base.name = value; } } }
        public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }
        /// <summary>
        /// An undefined tag simply compares unequal here, unlike Unity, which reports an undefined
        /// tag as an error.
        /// </summary>
        public bool CompareTag(string t) { return _gameObject.tag == t; }

        public Component GetComponent(System.Type type) { return _gameObject.GetComponent(type); }
        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public Component[] GetComponents(System.Type type) { return _gameObject.GetComponents(type); }
        public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
        public void GetComponents<T>(List<T> results) { _gameObject.GetComponents(results); }
        public Component GetComponentInChildren(System.Type type, bool includeInactive = false) { return _gameObject.GetComponentInChildren(type, includeInactive); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return _gameObject.GetComponentInChildren<T>(includeInactive); }
        public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(false); }
        public Component[] GetComponentsInChildren(System.Type type, bool includeInactive = false) { return _gameObject.GetComponentsInChildren(type, includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(false); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { _gameObject.GetComponentsInChildren(includeInactive, results); }
        public void GetComponentsInChildren<T>(List<T> results) { _gameObject.GetComponentsInChildren(results); }
        public Component GetComponentInParent(System.Type type) { return _gameObject.GetComponentInParent(type); }
        public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return _gameObject.GetComponentsInParent<T>(includeInactive); }

        public void SendMessage(string methodName) { _gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { _gameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { _gameObject.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { _gameObject.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName) { _gameObject.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object parameter) { _gameObject.BroadcastMessage(methodName, parameter); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { _gameObject.BroadcastMessage(methodName, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { _gameObject.BroadcastMessage(methodName, parameter, options); }
    }

    public class Behaviour : Component
    {
        [System.NonSerialized] private bool _enabled = true;
        // Lifecycle state kept by the engine loop.
        [System.NonSerialized] internal bool _awoken;
        [System.NonSerialized] internal bool _enableCalled;
        [System.NonSerialized] internal bool _started;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) { return; }
                _enabled = value;
                if (_isAsset || _destroyed || !_awoken || _gameObject == null || !_gameObject.activeInHierarchy) { return; }
                if (value) { Lifecycle.CallEnable(this); } else { Lifecycle.CallDisable(this); }
            }
        }
        public bool isActiveAndEnabled { get { return _enabled && _gameObject != null && _gameObject.activeInHierarchy; } }

        // Per-frame hook for engine stand-ins (agents, animators, particles), run after Update.
        protected internal virtual void EngineUpdate() { }
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine); }
        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, routine); }
        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, routine); }
        public void StopCoroutine(string methodName) { Coroutines.StopByName(this, methodName); }
        public void StopAllCoroutines() { Coroutines.StopAll(this); }

        public void Invoke(string methodName, float time) { Invokes.Add(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Invokes.Add(this, methodName, time, repeatRate); }
        public void CancelInvoke() { Invokes.Cancel(this, null); }
        public void CancelInvoke(string methodName) { Invokes.Cancel(this, methodName); }
        public bool IsInvoking() { return Invokes.IsInvoking(this, null); }
        public bool IsInvoking(string methodName) { return Invokes.IsInvoking(this, methodName); }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(System.Type type)
        {
            // This stub only creates the object, fills its serialized defaults and clears its
            // name; Unity's CreateInstance also calls the new object's Awake and OnEnable.
            var so = (ScriptableObject)System.Activator.CreateInstance(type, true);
            Serialization.FillDefaults(so);
            so.name = "";
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
    }
}
