// Stand-in for Unity's asset deserialization: fills serialized fields of data assets from data/<path>.json.
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    internal static class DataLoader
    {
        internal static Object LoadAsset(string file, System.Type type, string path)
        {
            if (!File.Exists(file)) { return null; }
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
            {
                JsonElement root = doc.RootElement;
                // A plain Load(path) names the asset's type in "$type".
                if (root.TryGetProperty("$type", out JsonElement t))
                {
                    System.Type named = FindType(t.GetString());
                    if (named != null && type.IsAssignableFrom(named)) { type = named; }
                }
                if (!typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) { return null; }
                ScriptableObject so = ScriptableObject.CreateInstance(type);
                so.name = Path.GetFileName(path);
                so._isAsset = true;
                Fill(so, root);
                return so;
            }
        }

        private static System.Type FindType(string name)
        {
            return typeof(DataLoader).Assembly.GetTypes().FirstOrDefault(x => x.FullName == name || x.Name == name);
        }

        // Fields missing from the JSON keep their initialisers.
        internal static void Fill(object target, JsonElement json)
        {
            if (json.ValueKind != JsonValueKind.Object) { return; }
            foreach (FieldInfo f in Serialization.SerializedFields(target.GetType()))
            {
                if (!json.TryGetProperty(f.Name, out JsonElement v)) { continue; }
                try
                {
                    f.SetValue(target, Convert(v, f.FieldType, f.GetValue(target)));
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Data field " + target.GetType().Name + "." + f.Name + ": " + e.Message);
                }
            }
        }

        private static object Convert(JsonElement v, System.Type type, object current)
        {
            if (v.ValueKind == JsonValueKind.Null) { return type.IsValueType ? System.Activator.CreateInstance(type) : null; }
            if (type == typeof(string)) { return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText(); }
            if (type == typeof(bool)) { return v.GetBoolean(); }
            if (type.IsEnum)
            {
                return v.ValueKind == JsonValueKind.String ? System.Enum.Parse(type, v.GetString()) : System.Enum.ToObject(type, v.GetInt64());
            }
            if (type.IsPrimitive) { return System.Convert.ChangeType(v.GetDouble(), type, CultureInfo.InvariantCulture); }
            if (typeof(Object).IsAssignableFrom(type))
            {
                // An object reference is read as a Resources path and loaded through
                // Resources.Load, whereas Unity's serialized data refers to other objects by file
                // and asset IDs. When a Component field's path leads to a GameObject, that
                // object's component of the field's type is used.
                Object o = Resources.Load(v.GetString(), typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) ? typeof(Object) : type);
                if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) { return go.GetComponent(type); }
                return type.IsInstanceOfType(o) ? o : null;
            }
            if (type.IsArray)
            {
                var items = v.EnumerateArray().ToArray();
                var a = System.Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) { a.SetValue(Convert(items[i], type.GetElementType(), null), i); }
                return a;
            }
            if (Serialization.IsList(type))
            {
                var l = (IList)System.Activator.CreateInstance(type);
                foreach (JsonElement item in v.EnumerateArray()) { l.Add(Convert(item, type.GetGenericArguments()[0], null)); }
                return l;
            }
            // A colour field may be written as a hex string here, a form that Unity's own
            // serialized data does not use for colours.
            if (v.ValueKind == JsonValueKind.String && type.Name.StartsWith("Color")) { return ParseColor(v.GetString(), type); }
            if (v.ValueKind == JsonValueKind.Number)
            {
                // LayerMask and the like convert from an int.
                MethodInfo op = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType == typeof(int));
                if (op != null) { return op.Invoke(null, new object[] { v.GetInt32() }); }
            }
            object inst = current ?? Serialization.TryCreate(type);
            if (inst == null) { return null; }
            Serialization.FillDefaults(inst);
            Fill(inst, v);
            return inst;
        }

        // "#RRGGBB" or "#RRGGBBAA".
        internal static object ParseColor(string s, System.Type type)
        {
            s = s.TrimStart('#');
            float Channel(int i) { return i * 2 + 2 <= s.Length ? int.Parse(s.Substring(i * 2, 2), NumberStyles.HexNumber) / 255f : 1f; }
            var c = new Color(Channel(0), Channel(1), Channel(2), Channel(3));
            if (type == typeof(Color)) { return c; }
            MethodInfo op = type.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType == typeof(Color));
            return op != null ? op.Invoke(null, new object[] { c }) : null;
        }
    }
}
