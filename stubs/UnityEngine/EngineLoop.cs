// Stand-in for Unity's player loop: the host steps frames of fixed length; each frame runs the game's callbacks in Unity's order.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>
        /// Every frame is exactly this long, so Time advances by the same step each frame; in
        /// Unity, frame length follows the real frame rate.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        internal static bool s_inFrame;
        private static readonly List<(Object obj, double at)> s_destroyQueue = new List<(Object, double)>();
        // GameObjects made while a builder runs, woken in creation order when it is done.
        internal static List<GameObject> s_created;

        internal static void NoteCreated(GameObject go) { s_created?.Add(go); }

        public static void Run(float seconds)
        {
            int frames = (int)System.Math.Ceiling(seconds / FrameTime - 1e-4);
            for (int i = 0; i < frames; i++) { Step(); }
        }

        public static void Step()
        {
            s_inFrame = true;
            try
            {
                Time.Advance(FrameTime);
                StartPending();
                // FixedUpdate runs exactly once per frame, and physics is stepped by the frame's
                // deltaTime; Unity instead steps at its fixed timestep, zero or more times per
                // frame.
                if (Time.deltaTime > 0)
                {
                    ForEachLive("FixedUpdate");
                    Physics.Simulate(Time.deltaTime);
                }
                StartPending();
                ForEachLive("Update");
                foreach (Behaviour b in LiveBehaviours()) { if (IsLive(b)) { Try(b.EngineUpdate); } }
                Coroutines.Resume(false);
                Invokes.Run();
                ForEachLive("LateUpdate");
                GUI.Labels.Clear();
                ForEachLive("OnGUI");
                SceneManagement.SceneManager.TickAsync();
                Coroutines.Resume(true);
                FlushDestroys(false);
                SceneManagement.SceneManager.RunPending();
            }
            finally
            {
                s_inFrame = false;
            }
        }

        // Destroys every object (kept ones too), clears pending work and resets Time.
        public static void Reset()
        {
            foreach (GameObject go in GameObject.s_scene.ToArray())
            {
                if (!go._destroyed && go.transform.parent == null) { DestroyNow(go); }
            }
            GameObject.s_scene.Clear();
            s_destroyQueue.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            Resources.Clear();
            SceneManagement.SceneManager.ResetState();
            Lifecycle.s_suspend = 0;
            s_created = null;
            Time.Reset();
            Input.Reset();
            Application.Reset();
            Advertisements.Advertisement.Reset();
        }

        private static void Try(System.Action a)
        {
            try { a(); } catch (System.Exception e) { Debug.LogException(e); }
        }

        private static IEnumerable<Behaviour> LiveBehaviours()
        {
            var list = new List<Behaviour>();
            foreach (GameObject go in GameObject.s_scene.ToArray())
            {
                if (go._destroyed || go._isAsset || !go.activeInHierarchy) { continue; }
                foreach (Component c in go._components) { if (c is Behaviour b && b.enabled && b._awoken && !b._destroyed) { list.Add(b); } }
            }
            return list;
        }

        private static bool IsLive(Behaviour b) { return !b._destroyed && b.enabled && b.gameObject.activeInHierarchy; }

        private static void StartPending()
        {
            foreach (Behaviour b in LiveBehaviours())
            {
                if (!b._started && IsLive(b) && !DestroyDue(b)) { b._started = true; Messages.Invoke(b, "Start"); }
            }
        }

        // A behaviour destroyed (itself or an object above it) before its Start never starts, as in Unity.
        private static bool DestroyDue(Behaviour b)
        {
            foreach (var entry in s_destroyQueue)
            {
                if (entry.at > Time.s_time + 1e-6) { continue; }
                if (entry.obj == b) { return true; }
                for (Transform t = b.transform; t != null; t = t.parent) { if (entry.obj == t.gameObject) { return true; } }
            }
            return false;
        }

        private static void ForEachLive(string message)
        {
            foreach (Behaviour b in LiveBehaviours())
            {
                if (b._started && IsLive(b)) { var m = Messages.Find(b.GetType(), message); if (m != null) { Messages.Call(b, m); } }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_destroyQueue.Add((obj, Time.s_time + (delay > 0 ? delay : 0)));
        }

        // End of frame: objects whose time has come are destroyed (all of them when forced).
        private static void FlushDestroys(bool all)
        {
            foreach (var entry in s_destroyQueue.ToArray())
            {
                if (all || entry.at <= Time.s_time + 1e-6)
                {
                    s_destroyQueue.Remove(entry);
                    if (!Object.IsNull(entry.obj)) { DestroyNow(entry.obj); }
                }
            }
        }

        /// <summary>
        /// Objects that are neither GameObjects nor components, such as ScriptableObjects, are only
        /// marked destroyed here; Unity also calls their OnDisable and OnDestroy.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go) { DestroyGameObject(go); }
            else if (obj is Transform t) { Debug.LogError("Can't destroy Transform component of '" + t.name + "'. Destroy the GameObject instead."); }
            else if (obj is Component c)
            {
                if (c is Behaviour b && !c._isAsset)
                {
                    if (b._enableCalled) { Lifecycle.CallDisable(b); }
                    if (b._awoken) { Messages.Invoke(b, "OnDestroy"); }
                }
                if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); }
                c._destroyed = true;
                c.gameObject?._components.Remove(c);
            }
            else { obj._destroyed = true; }
        }

        private static void DestroyGameObject(GameObject root)
        {
            if (root._destroyed) { return; }
            GameObject[] all = root.SelfAndDescendants().ToArray();
            if (root.activeInHierarchy && !root._isAsset) { Lifecycle.Deactivate(root); }
            foreach (GameObject go in all)
            {
                foreach (Component c in go._components.ToArray())
                {
                    if (c is Behaviour b && b._awoken && !b._isAsset) { Messages.Invoke(b, "OnDestroy"); }
                    if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); }
                    c._destroyed = true;
                }
                go._destroyed = true;
                GameObject.s_scene.Remove(go);
            }
            Transform t = root.transform;
            if (t._parent != null && !t._parent._destroyed) { t._parent._children.Remove(t); }
        }
    }

    // Invoke/InvokeRepeating timers, counted in scaled time.
    internal static class Invokes
    {
        private class Entry { public MonoBehaviour Owner; public string Method; public double Due; public float Repeat; }
        private static readonly List<Entry> s_entries = new List<Entry>();

        internal static void Clear() { s_entries.Clear(); }

        internal static void Add(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_entries.Add(new Entry { Owner = owner, Method = method, Due = Time.s_time + time, Repeat = repeat });
        }

        internal static void Cancel(MonoBehaviour owner, string method)
        {
            s_entries.RemoveAll(e => ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return s_entries.Any(e => ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method));
        }

        internal static void Run()
        {
            foreach (Entry e in s_entries.OrderBy(x => x.Due).ToArray())
            {
                if (!s_entries.Contains(e)) { continue; }
                if (e.Owner._destroyed) { s_entries.Remove(e); continue; }
                if (e.Due > Time.s_time + 1e-6) { continue; }
                // Unity skips invokes on inactive objects but keeps repeating ones scheduled.
                bool live = e.Owner.gameObject.activeInHierarchy;
                if (e.Repeat > 0) { e.Due += e.Repeat; } else { s_entries.Remove(e); }
                var m = Messages.Find(e.Owner.GetType(), e.Method);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called."); continue; }
                if (live) { Messages.Call(e.Owner, m); }
            }
        }
    }
}
