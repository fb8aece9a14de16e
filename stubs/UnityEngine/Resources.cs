// Stand-in for Unity's Resources: assets the host registers by path, data assets read from data/<path>.json, blank placeholders.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_registered = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

        internal static string DataFolder { get { return Path.Combine(System.AppContext.BaseDirectory, "data"); } }

        // Host-facing: marks the object as an asset and makes it loadable at that path.
        public static void Register(string path, Object asset)
        {
            MakeAsset(asset);
            s_registered[path] = asset;
        }

        // Host-facing: an asset (a prefab) kept out of the scene: not found, not destroyed by loads, no callbacks.
        public static T MakeAsset<T>(T obj) where T : Object
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go == null) { obj._isAsset = true; return obj; }
            go = go.transform.root.gameObject;
            foreach (GameObject g in go.SelfAndDescendants())
            {
                g._isAsset = true;
                GameObject.s_scene.Remove(g);
                foreach (Component c in g._components) { c._isAsset = true; }
            }
            return obj;
        }

        // Host-facing: builds a prefab with lifecycle callbacks held back, then marks it an asset
        // (other objects the build made are woken as usual).
        public static T MakeAsset<T>(System.Func<T> build) where T : Object
        {
            var created = new List<GameObject>();
            List<GameObject> outer = EngineLoop.s_created;
            EngineLoop.s_created = created;
            Lifecycle.s_suspend++;
            T asset;
            try
            {
                asset = MakeAsset(build());
            }
            finally
            {
                Lifecycle.s_suspend--;
                EngineLoop.s_created = outer;
                outer?.AddRange(created);
            }
            if (!Lifecycle.Suspended)
            {
                foreach (GameObject go in created) { if (!go._isAsset && !go._destroyed && go.activeInHierarchy) { Lifecycle.Activate(go); } }
            }
            return asset;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, System.Type type)
        {
            if (path == null) { return null; }
            if (s_registered.TryGetValue(path, out Object asset) && !Object.IsNull(asset))
            {
                if (type.IsInstanceOfType(asset)) { return asset; }
                GameObject go = asset as GameObject ?? (asset as Component)?.gameObject;
                if (go != null && typeof(Component).IsAssignableFrom(type)) { return go.GetComponent(type); }
                if (go != null && type == typeof(GameObject)) { return go; }
                // Otherwise a data asset of the same path (a unit's prefab and its GridSlot share one).
            }
            string file = Path.Combine(DataFolder, path + ".json");
            string key = path;
            if (s_loaded.TryGetValue(key, out Object loaded) && !Object.IsNull(loaded) && type.IsInstanceOfType(loaded)) { return loaded; }
            if (typeof(ScriptableObject).IsAssignableFrom(type) || (type == typeof(Object) && File.Exists(file)))
            {
                Object data = DataLoader.LoadAsset(file, type, path);
                if (data != null) { s_loaded[key] = data; }
                return data;
            }
            // Sprites, textures, clips, materials and mixers have no content here: a blank placeholder;
            // "Name#RRGGBB" gives a sprite or texture its colour.
            if (type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(AudioClip) || type == typeof(Material)
                || type == typeof(Audio.AudioMixer) || type == typeof(PhysicMaterial))
            {
                string name = Path.GetFileName(path);
                int hash = name.IndexOf('#');
                Color color = hash < 0 ? Color.white : (Color)DataLoader.ParseColor(name.Substring(hash), typeof(Color));
                name = hash < 0 ? name : name.Substring(0, hash);
                Object placeholder = type == typeof(Sprite) ? Sprite.Blank(name, color)
                    : type == typeof(Texture2D) ? Texture2D.Blank(name, color) : (Object)Serialization.TryCreate(type);
                placeholder.name = name;
                placeholder._isAsset = true;
                s_loaded[key] = placeholder;
                return placeholder;
            }
            return null;
        }

        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        // Reset forgets loaded data assets (the game may have changed them); registrations stay.
        internal static void Clear() { s_loaded.Clear(); }
    }
}
