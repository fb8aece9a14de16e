// Stand-in for Unity's GameObject: components, activation (raising lifecycle messages), find by name/tag, SendMessage.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        // Scene objects (not assets), in creation order.
        internal static readonly List<GameObject> s_scene = new List<GameObject>();

        [System.NonSerialized] internal readonly List<Component> _components = new List<Component>();
        [System.NonSerialized] internal bool _dontDestroyOnLoad;
        [System.NonSerialized] private bool _activeSelf = true;
        [System.NonSerialized] private Transform _transform;

        /// <summary>
        /// Any string can be set as the tag here. In Unity, tag is a property, and setting a tag
        /// that is not defined in the tag manager throws a UnityException.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// A plain field here, so any int is kept. Unity's layer property only accepts 0 to 31 and
        /// logs an error for other values.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params System.Type[] components) : this(name, true)
        {
            foreach (System.Type t in components) { AddComponent(t); }
        }
        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            s_scene.Add(this);
            EngineLoop.NoteCreated(this);
            if (withTransform) { AttachComponent(new Transform()); }
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (!_activeSelf || _destroyed) { return false; }
                Transform p = _transform?.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }
        /// <summary>
        /// Plain string equality here, so an undefined tag simply gives false. Unity's CompareTag
        /// logs an error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string t) { return tag == t; }
        internal bool IsDontSave { get { return (hideFlags & HideFlags.DontSave) == HideFlags.DontSave; } }

        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed) { return; }
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            bool nowActive = activeInHierarchy;
            if (wasActive == nowActive || _isAsset) { return; }
            if (nowActive) { Lifecycle.Activate(this); } else { Lifecycle.Deactivate(this); }
        }

        internal void AttachComponent(Component c)
        {
            c._gameObject = this;
            c._isAsset = _isAsset;
            if (c is Transform t) { _transform = t; _components.Insert(0, c); }
            else { _components.Add(c); }
        }

        public Component AddComponent(System.Type type)
        {
            var c = (Component)System.Activator.CreateInstance(type, true);
            if (c is Transform t)
            {
                ReplaceTransform(t);
                return t;
            }
            AttachComponent(c);
            Serialization.FillDefaults(c);
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (System.Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (req != null && GetComponent(req) == null) { AddComponent(req); }
                }
            }
            if (!_isAsset && activeInHierarchy && !Lifecycle.Suspended) { Lifecycle.Wake(c); }
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        // A RectTransform takes the place of the plain Transform, keeping placement, parent and children.
        private void ReplaceTransform(Transform t)
        {
            Transform old = _transform;
            t.CopyFrom(old);
            _components.Remove(old);
            AttachComponent(t);
            t._parent = old._parent;
            if (old._parent != null) { old._parent._children[old._parent._children.IndexOf(old)] = t; }
            foreach (Transform c in old._children) { c._parent = t; t._children.Add(c); }
            old._destroyed = true;
        }

        public Component GetComponent(System.Type type)
        {
            foreach (Component c in _components) { if (!c._destroyed && type.IsInstanceOfType(c)) { return c; } }
            return null;
        }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component[] GetComponents(System.Type type) { return _components.Where(c => !c._destroyed && type.IsInstanceOfType(c)).ToArray(); }
        public T[] GetComponents<T>() { return GetComponents(typeof(T)).Cast<T>().ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in _transform._children.ToArray())
            {
                foreach (GameObject g in child.gameObject.SelfAndDescendants()) { yield return g; }
            }
        }

        public Component[] GetComponentsInChildren(System.Type type, bool includeInactive = false)
        {
            var result = new List<Component>();
            Collect(this, type, includeInactive, result);
            return result.ToArray();
        }
        private static void Collect(GameObject go, System.Type type, bool includeInactive, List<Component> result)
        {
            if (!includeInactive && !go.activeInHierarchy) { return; }
            result.AddRange(go.GetComponents(type));
            foreach (Transform child in go._transform._children) { Collect(child.gameObject, type, includeInactive, result); }
        }
        public Component GetComponentInChildren(System.Type type, bool includeInactive = false) { return GetComponentsInChildren(type, includeInactive).FirstOrDefault(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

        public Component[] GetComponentsInParent(System.Type type, bool includeInactive = false)
        {
            var result = new List<Component>();
            for (Transform t = _transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy) { result.AddRange(t.gameObject.GetComponents(type)); }
            }
            return result.ToArray();
        }
        public Component GetComponentInParent(System.Type type) { return GetComponentsInParent(type, true).FirstOrDefault(); }
        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray(); }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) { return null; }
            bool fromRoot = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in s_scene.ToArray())
            {
                if (go._destroyed || !go.activeInHierarchy || go.name != parts[0]) { continue; }
                if (fromRoot && go._transform.parent != null) { continue; }
                Transform t = parts.Length == 1 ? go._transform : go._transform.Find(string.Join("/", parts.Skip(1)));
                if (t != null && t.gameObject.activeInHierarchy) { return t.gameObject; }
            }
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that no object has, defined or not, gives an empty array in this stub. Unity
            // throws a UnityException when the tag is not defined.
            return s_scene.Where(g => !g._destroyed && g.activeInHierarchy && g.tag == tag).ToArray();
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Messages.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver! (" + name + ")");
            }
        }
        public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool any = false;
            foreach (GameObject go in SelfAndDescendants().ToArray()) { any |= Messages.Send(go, methodName, parameter); }
            if (!any && options == SendMessageOptions.RequireReceiver) { Debug.LogError("BroadcastMessage " + methodName + " has no receiver! (" + name + ")"); }
        }
    }
}
