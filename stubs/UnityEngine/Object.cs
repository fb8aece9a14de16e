// Stand-in for Unity's UnityEngine.Object: identity, null-equality once destroyed, Destroy, Instantiate, Find.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        private static int s_nextId;
        [System.NonSerialized] private int _instanceId = ++s_nextId;
        [System.NonSerialized] internal bool _destroyed;
        [System.NonSerialized] internal bool _isAsset;
        [System.NonSerialized] private string _name = "";
        [System.NonSerialized] private HideFlags _hideFlags;

        public virtual string name { get { return _name; } set { _name = value ?? ""; } }
        public HideFlags hideFlags { get { return _hideFlags; } set { _hideFlags = value; } }
        public int GetInstanceID() { return _instanceId; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object other) { return ReferenceEquals(this, other) || (other == null && _destroyed); }
        public override int GetHashCode() { return _instanceId; }

        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            // Two distinct destroyed objects compare equal here, but Unity compares instance IDs
            // when neither reference is null, so it calls them unequal.
            if (an || bn) { return an && bn; }
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        // Unity destroys at the end of the frame; a delay counts scaled time.
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) { return; }
            if (obj._isAsset) { Debug.LogError("Destroying assets is not permitted: " + obj.name); return; }
            EngineLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        /// <summary>
        /// allowDestroyingAssets is ignored and assets go to DestroyNow as well, unlike Unity,
        /// which refuses to destroy an asset unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj)) { return; }
            EngineLoop.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) { return; }
            go.transform.root.gameObject._dontDestroyOnLoad = true;
        }

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Clone(original, parent, instantiateInWorldSpace, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, true, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Clone(original, parent, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

        // Components on active scene objects (never assets or destroyed ones), in creation order.
        public static Object[] FindObjectsOfType(System.Type type)
        {
            var result = new List<Object>();
            foreach (GameObject go in GameObject.s_scene.ToArray())
            {
                // Unity leaves out objects flagged DontSave (hidden singletons).
                if (go._destroyed || !go.activeInHierarchy || go.IsDontSave) { continue; }
                // For typeof(Object) this branch returns only GameObjects and no components,
                // whereas Unity's FindObjectsOfType(typeof(Object)) includes components too.
                if (type.IsAssignableFrom(typeof(GameObject))) { result.Add(go); continue; }
                foreach (Component c in go._components)
                {
                    if (!c._destroyed && type.IsInstanceOfType(c)) { result.Add(c); }
                }
            }
            return result.ToArray();
        }
        public static Object FindObjectOfType(System.Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
    }
}
