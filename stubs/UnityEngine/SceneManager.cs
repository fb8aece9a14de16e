// Stand-in for Unity's SceneManagement: scenes are builder callbacks the host registers by name.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        internal void Complete() { progress = 1f; isDone = true; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        private readonly string _name;
        internal Scene(string name) { _name = name; }
        public string name { get { return _name; } }
        public bool IsValid() { return _name != null; }
        public bool isLoaded { get { return _name != null && SceneManager.s_loaded.Contains(_name); } }
        public override string ToString() { return _name ?? "(invalid scene)"; }
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, System.Action> s_builders = new Dictionary<string, System.Action>();
        internal static readonly List<string> s_loaded = new List<string>();
        internal static string s_active;
        private static readonly List<(string name, LoadSceneMode mode)> s_pending = new List<(string, LoadSceneMode)>();
        private static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> s_async = new List<(string, LoadSceneMode, AsyncOperation)>();

        // Host-facing: the builder makes the scene's objects in code.
        public static void AddScene(string name, System.Action build) { s_builders[name] = build; }

        public static Scene GetActiveScene() { return new Scene(s_active ?? ""); }
        public static Scene GetSceneByName(string name) { return s_loaded.Contains(name) ? new Scene(name) : new Scene(null); }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) { Debug.LogError("SceneManager.SetActiveScene failed; scene is not loaded"); return false; }
            s_active = scene.name;
            return true;
        }
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            // Outside a frame the load below runs at once, whereas Unity always finishes LoadScene
            // in the next frame.
            if (!Known(sceneName)) { return; }
            // Inside a frame the load happens at its end, as in Unity.
            if (EngineLoop.s_inFrame) { s_pending.Add((sceneName, mode)); }
            else { Load(sceneName, mode); }
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Known(sceneName)) { return null; }
            var op = new AsyncOperation();
            s_async.Add((sceneName, mode, op));
            return op;
        }

        private static bool Known(string name)
        {
            if (name != null && s_builders.ContainsKey(name)) { return true; }
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
            return false;
        }

        // Async loads read the scene in steps of 0.3 up to 0.9, then activate (if allowed) at the end of the frame.
        internal static void TickAsync()
        {
            foreach (var entry in s_async.ToArray())
            {
                AsyncOperation op = entry.op;
                // Progress here counts ticks rather than real loading: from 0 it goes 0.3, 0.6,
                // then 0.9 on the third tick, and activation happens on the fourth tick at the
                // earliest.
                if (op.progress < 0.9f) { op.progress = System.Math.Min(0.9f, op.progress + 0.3f); continue; }
                if (!op.allowSceneActivation) { continue; }
                s_async.Remove(entry);
                Load(entry.name, entry.mode);
                op.Complete();
            }
        }

        internal static void RunPending()
        {
            while (s_pending.Count > 0)
            {
                var p = s_pending[0];
                s_pending.RemoveAt(0);
                Load(p.name, p.mode);
            }
        }

        private static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in GameObject.s_scene.ToArray())
                {
                    if (!go._destroyed && go.transform.parent == null && !go._dontDestroyOnLoad && !go.IsDontSave) { EngineLoop.DestroyNow(go); }
                }
                s_loaded.Clear();
                s_active = name;
            }
            s_loaded.Add(name);
            var created = new List<GameObject>();
            List<GameObject> outer = EngineLoop.s_created;
            EngineLoop.s_created = created;
            Lifecycle.s_suspend++;
            try
            {
                s_builders[name]();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                Lifecycle.s_suspend--;
                EngineLoop.s_created = outer;
                outer?.AddRange(created);
            }
            if (!Lifecycle.Suspended)
            {
                foreach (GameObject go in created)
                {
                    if (go._destroyed || go._isAsset || !go.activeInHierarchy) { continue; }
                    foreach (Component c in go._components.ToArray()) { if (go.activeInHierarchy) { Lifecycle.Wake(c); } }
                }
            }
        }

        internal static void ResetState()
        {
            s_loaded.Clear();
            s_pending.Clear();
            s_async.Clear();
            s_active = null;
        }
    }
}
