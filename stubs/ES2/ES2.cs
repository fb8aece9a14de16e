// Stand-in for Easy Save 2 (ES2): Exists, Save, Load, LoadArray and LoadList on paths of the form
// "file?tag=name". Each file lives in Application.persistentDataPath as plain text, one tag a line:
// "Tag<TAB>json-value". The file is read fresh on every call, so a second launch sees what the first wrote.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;

public static class ES2
{
    private const string _tagMark = "?tag=";

    // Relaxed escaping keeps names with quotes or accents readable in the file.
    private static readonly JsonSerializerOptions _json = new JsonSerializerOptions
    {
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        Converters = { new ColorConverter() },
    };

    public static bool Exists(string path)
    {
        string file;
        string tag;
        Split(path, out file, out tag);
        if (!File.Exists(file))
        {
            return false;
        }
        return tag == null || ReadTags(file).ContainsKey(tag);
    }

    public static void Save<T>(T value, string path)
    {
        string file;
        string tag;
        Split(path, out file, out tag);
        if (tag == null)
        {
            throw new System.ArgumentException("ES2 stand-in: path needs a ?tag=: " + path);
        }
        Dictionary<string, string> tags = File.Exists(file) ? ReadTags(file) : new Dictionary<string, string>();
        tags[tag] = JsonSerializer.Serialize(value, _json);
        WriteTags(file, tags);
    }

    public static T Load<T>(string path)
    {
        return JsonSerializer.Deserialize<T>(ReadTag(path), _json);
    }

    public static T[] LoadArray<T>(string path)
    {
        return JsonSerializer.Deserialize<T[]>(ReadTag(path), _json);
    }

    public static List<T> LoadList<T>(string path)
    {
        return JsonSerializer.Deserialize<List<T>>(ReadTag(path), _json);
    }

    // Relative file names are taken from the persistent data folder, as Easy Save does.
    private static void Split(string path, out string file, out string tag)
    {
        int mark = path.IndexOf(_tagMark, System.StringComparison.Ordinal);
        string name = mark < 0 ? path : path.Substring(0, mark);
        tag = mark < 0 ? null : path.Substring(mark + _tagMark.Length);
        file = Path.Combine(Application.persistentDataPath, name);
    }

    private static string ReadTag(string path)
    {
        string file;
        string tag;
        Split(path, out file, out tag);
        string json;
        if (tag == null || !File.Exists(file) || !ReadTags(file).TryGetValue(tag, out json))
        {
            throw new IOException("ES2 stand-in: nothing saved at " + path);
        }
        return json;
    }

    // Keeps the order tags were first written in, so the file reads the same from one save to the next.
    private static Dictionary<string, string> ReadTags(string file)
    {
        var tags = new Dictionary<string, string>();
        foreach (string line in File.ReadAllLines(file))
        {
            int tab = line.IndexOf('\t');
            if (tab > 0)
            {
                tags[line.Substring(0, tab)] = line.Substring(tab + 1);
            }
        }
        return tags;
    }

    // Written to a side file then moved over, so a crash mid-write never leaves half a save.
    private static void WriteTags(string file, Dictionary<string, string> tags)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
        var text = new StringBuilder();
        foreach (KeyValuePair<string, string> pair in tags)
        {
            text.Append(pair.Key).Append('\t').Append(pair.Value).Append('\n');
        }
        string temp = file + ".tmp";
        File.WriteAllText(temp, text.ToString());
        File.Move(temp, file, true);
    }

    // Colours are written as {"r":..,"g":..,"b":..,"a":..} from their four channels only.
    private class ColorConverter : JsonConverter<Color>
    {
        public override Color Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            var c = new Color(0f, 0f, 0f, 1f);
            while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
            {
                string name = reader.GetString();
                reader.Read();
                float v = reader.GetSingle();
                switch (name)
                {
                    case "r": c.r = v; break;
                    case "g": c.g = v; break;
                    case "b": c.b = v; break;
                    case "a": c.a = v; break;
                }
            }
            return c;
        }

        public override void Write(Utf8JsonWriter writer, Color value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteNumber("r", value.r);
            writer.WriteNumber("g", value.g);
            writer.WriteNumber("b", value.b);
            writer.WriteNumber("a", value.a);
            writer.WriteEndObject();
        }
    }
}
