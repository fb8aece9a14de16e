// Stand-in for Unity's serializer rules: which fields are serialized, default-filling, and Instantiate's clone-and-retarget.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serialization
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const int MaxDepth = 10;
        private static readonly Dictionary<System.Type, FieldInfo[]> s_fields = new Dictionary<System.Type, FieldInfo[]>();
        private static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private static bool IsEngineType(System.Type t) { return t.Namespace != null && t.Namespace.StartsWith("UnityEngine"); }

        internal static bool IsList(System.Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        // [Serializable] classes/structs of the game, or engine value types and helper classes.
        internal static bool IsSerializableType(System.Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) { return true; }
            // Arrays of arrays and arrays or lists of lists pass this check, since the element
            // type is tested with the same rule, whereas Unity does not serialize jagged arrays or
            // nested containers.
            if (t.IsArray) { return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType()); }
            if (IsList(t)) { return IsSerializableType(t.GetGenericArguments()[0]); }
            if (t.IsAbstract || t.IsInterface || typeof(System.Delegate).IsAssignableFrom(t) || t == typeof(object)) { return false; }
            if (t.Namespace != null && t.Namespace.StartsWith("System")) { return false; }
            return IsEngineType(t) || t.IsDefined(typeof(System.SerializableAttribute), false);
        }

        // Public or [SerializeField], not [NonSerialized], static, readonly or const; engine stand-ins
        // keep all their non-[NonSerialized] state, as Unity's native serialization would.
        internal static FieldInfo[] SerializedFields(System.Type type)
        {
            if (s_fields.TryGetValue(type, out FieldInfo[] cached)) { return cached; }
            var list = new List<FieldInfo>();
            for (System.Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) { continue; }
                    bool marked = f.IsPublic || f.IsDefined(typeof(SerializeField), true);
                    if (!marked && !IsEngineType(f.DeclaringType)) { continue; }
                    if (IsSerializableType(f.FieldType)) { list.Add(f); }
                }
            }
            return s_fields[type] = list.ToArray();
        }

        private static bool IsMarked(FieldInfo f) { return f.IsPublic || f.IsDefined(typeof(SerializeField), true); }

        internal static void FillDefaults(object obj) { FillDefaults(obj, 0); }

        // Null serialized fields become "", empty arrays/lists or new [Serializable] instances, as after Unity deserializes.
        private static void FillDefaults(object obj, int depth)
        {
            if (depth > MaxDepth) { return; }
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                if (!IsMarked(f) || f.FieldType.IsValueType || f.GetValue(obj) != null) { continue; }
                object v = DefaultFor(f.FieldType, depth);
                if (v != null) { f.SetValue(obj, v); }
            }
        }

        private static object DefaultFor(System.Type t, int depth)
        {
            if (t == typeof(string)) { return ""; }
            if (t.IsArray) { return System.Array.CreateInstance(t.GetElementType(), 0); }
            if (IsList(t)) { return System.Activator.CreateInstance(t); }
            if (typeof(Object).IsAssignableFrom(t) || depth >= MaxDepth) { return null; }
            object inst = TryCreate(t);
            if (inst != null) { FillDefaults(inst, depth + 1); }
            return inst;
        }

        internal static object TryCreate(System.Type t)
        {
            try { return System.Activator.CreateInstance(t, true); } catch { return null; }
        }

        // Copies serialized fields from src to dst, deep-copying containers and pointing references through map.
        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
            {
                object copy;
                if (TryDeepCopy(f.GetValue(src), f.FieldType, map, depth, out copy)) { f.SetValue(dst, copy); }
            }
        }

        private static bool TryDeepCopy(object value, System.Type type, Dictionary<Object, Object> map, int depth, out object copy)
        {
            copy = null;
            if (value == null) { return true; }
            if (value is Object o) { copy = map != null && map.TryGetValue(o, out Object mapped) ? mapped : o; return true; }
            System.Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string) { copy = value; return true; }
            if (depth >= MaxDepth) { return false; }
            if (value is System.Array arr)
            {
                var a = System.Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) { if (TryDeepCopy(arr.GetValue(i), t.GetElementType(), map, depth + 1, out object e)) { a.SetValue(e, i); } }
                copy = a;
                return true;
            }
            if (IsList(t))
            {
                var l = (IList)System.Activator.CreateInstance(t);
                foreach (object item in (IList)value) { TryDeepCopy(item, t.GetGenericArguments()[0], map, depth + 1, out object e); l.Add(e); }
                copy = l;
                return true;
            }
            if (t.IsValueType)
            {
                copy = s_memberwiseClone.Invoke(value, null);
                if (!IsEngineType(t)) { CopyFields(value, copy, map, depth + 1); }
                return true;
            }
            object inst = TryCreate(t);
            if (inst == null) { return false; }
            CopyFields(value, inst, map, depth + 1);
            copy = inst;
            return true;
        }
    }

    // Instantiate: a new instance of every component, serialized fields copied, inner references retargeted.
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) { throw new System.ArgumentException("The Object you want to instantiate is null."); }
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)System.Activator.CreateInstance(so.GetType(), true);
                Serialization.CopyFields(so, copy, new Dictionary<Object, Object> { { so, copy } }, 0);
                Serialization.FillDefaults(copy);
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject srcRoot = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component src, Component dst)>();
            Lifecycle.s_suspend++;
            GameObject root;
            try
            {
                root = CloneTree(srcRoot, null, map, pairs);
                foreach (var (src, dst) in pairs) { Serialization.CopyFields(src, dst, map, 0); Serialization.FillDefaults(dst); }
                root.name = srcRoot.name + "(Clone)";
                Transform rt = root.transform;
                if (parent != null) { rt.SetParent(parent, false); }
                if (position.HasValue)
                {
                    rt.position = position.Value;
                    rt.rotation = rotation.Value;
                }
                else if (parent == null || worldSpace)
                {
                    rt.position = srcRoot.transform.position;
                    rt.rotation = srcRoot.transform.rotation;
                }
            }
            finally
            {
                Lifecycle.s_suspend--;
            }
            Lifecycle.Activate(root);
            return original is GameObject ? root : map[original];
        }

        private static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, false);
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            foreach (Component c in src._components)
            {
                if (c._destroyed) { continue; }
                var copy = (Component)System.Activator.CreateInstance(c.GetType(), true);
                go.AttachComponent(copy);
                map[c] = copy;
                if (c is Transform t) { ((Transform)copy).CopyFrom(t); }
                else
                {
                    pairs.Add((c, copy));
                    if (c is Behaviour b) { ((Behaviour)copy).enabled = b.enabled; }
                }
            }
            if (parent != null) { go.transform._parent = parent; parent._children.Add(go.transform); }
            go.SetActive(src.activeSelf);
            foreach (Transform child in src.transform._children) { CloneTree(child.gameObject, go.transform, map, pairs); }
            return go;
        }
    }
}
