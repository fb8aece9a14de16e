// Stand-in for Unity's rendering leaf types: renderers, materials, shaders, textures, sprites, mesh filters, Rect,
// Gizmos and GUI. Nothing is drawn; materials and textures hold the values and pixels src reads back.
using System.Collections.Generic;

namespace UnityEngine
{
    [System.Serializable]
    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
        public Vector2 size => new Vector2(width, height);
    }

    public class Shader : Object { }

    public class Texture : Object
    {
        [SerializeField] protected int m_Width;
        [SerializeField] protected int m_Height;
        public int width => m_Width;
        public int height => m_Height;
    }

    // Pixels row by row from the bottom-left, as Unity stores them.
    public class Texture2D : Texture
    {
        [SerializeField] private Color[] m_Pixels;

        // For placeholders made by reflection: a blank white 8x8 image.
        internal Texture2D() : this(8, 8)
        {
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Color.white;
        }

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color[width * height];
        }

        // Host-facing: a blank placeholder image of one colour.
        public static Texture2D Blank(string name, Color color, int width = 8, int height = 8)
        {
            var t = new Texture2D(width, height) { name = name };
            for (int i = 0; i < t.m_Pixels.Length; i++) t.m_Pixels[i] = color;
            return t;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || x + blockWidth > m_Width || y + blockHeight > m_Height)
                throw new System.ArgumentException("Texture rectangle is out of bounds");
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    block[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + x + i];
            return block;
        }
        public Color32[] GetPixels32()
        {
            var result = new Color32[m_Pixels.Length];
            for (int i = 0; i < result.Length; i++) result[i] = m_Pixels[i];
            return result;
        }
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != m_Pixels.Length) throw new System.ArgumentException("SetPixels: array size does not match the texture");
            System.Array.Copy(colors, m_Pixels, colors.Length);
        }
        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != m_Pixels.Length) throw new System.ArgumentException("SetPixels32: array size does not match the texture");
            for (int i = 0; i < colors.Length; i++) m_Pixels[i] = colors[i];
        }
        // Uploading to a GPU has no counterpart here.
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
    }

    public class Sprite : Object
    {
        [SerializeField] private Texture2D m_Texture;
        [SerializeField] private Rect m_Rect;

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        public Rect textureRect => m_Rect;

        // A blank white 8x8 placeholder, so that `new Sprite { name = ... }` is a usable sprite.
        public Sprite() : this(new Texture2D(), new Rect(0, 0, 8, 8)) { }
        private Sprite(Texture2D texture, Rect rect) { m_Texture = texture; m_Rect = rect; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite(texture, rect);
        // Host-facing: a placeholder sprite of one colour.
        public static Sprite Blank(string name, Color color, int width = 8, int height = 8) =>
            new Sprite(Texture2D.Blank(name, color, width, height), new Rect(0, 0, width, height)) { name = name };
    }

    public class Material : Object
    {
        [SerializeField] private Shader m_Shader;
        [System.NonSerialized] private Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        [System.NonSerialized] private Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();

        private Material() { }
        public Material(Shader shader) { m_Shader = shader; }
        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            name = source.name;
            _colors = new Dictionary<string, Color>(source._colors);
            _textures = new Dictionary<string, Texture>(source._textures);
        }

        public Shader shader { get => m_Shader; set => m_Shader = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Color GetColor(string name) => _colors.TryGetValue(name, out Color c) ? c : Color.white;
        public void SetColor(string name, Color value) => _colors[name] = value;
        public Texture GetTexture(string name) => _textures.TryGetValue(name, out Texture t) ? t : null;
        public void SetTexture(string name, Texture value) => _textures[name] = value;
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_Material;
        [System.NonSerialized] private bool _ownsMaterial;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public Material sharedMaterial { get => m_Material; set { m_Material = value; _ownsMaterial = false; } }
        // Like Unity, the first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!_ownsMaterial && m_Material)
                {
                    m_Material = new Material(m_Material);
                    _ownsMaterial = true;
                }
                return m_Material;
            }
            set { m_Material = value; _ownsMaterial = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Bounds localBounds { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        // No trail points are kept, so there is nothing to clear.
        public void Clear() { }
    }

    public class LineRenderer : Renderer { }

    public class MeshFilter : Component { }

    // Editor-only drawing: nothing to draw here.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    // Immediate-mode GUI: there is no screen to draw on, so the labels of the last OnGUI pass are
    // kept for the host to list.
    public static class GUI
    {
        public static readonly List<string> Labels = new List<string>();
        public static void Label(Rect position, string text) { Labels.Add(text); }
    }
}
