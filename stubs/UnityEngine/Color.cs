// Stand-in for Unity's Color, Color32, Gradient (colour and alpha keys, Evaluate) and LayerMask.
namespace UnityEngine
{
    [System.Serializable]
    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public static Color red => new Color(1, 0, 0);
        public static Color green => new Color(0, 1, 0);
        public static Color blue => new Color(0, 0, 1);
        public static Color white => new Color(1, 1, 1);
        public static Color yellow => new Color(1, 0.92156863f, 0.015686275f);
        public static Color cyan => new Color(0, 1, 1);
        public static Color magenta => new Color(1, 0, 1);
        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }
        public static Color operator +(Color x, Color y) => new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);
        public static Color operator -(Color x, Color y) => new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a);
        public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
        public static Color operator *(Color x, float d) => new Color(x.r * d, x.g * d, x.b * d, x.a * d);
        public static Color operator /(Color x, float d) => new Color(x.r / d, x.g / d, x.b / d, x.a / d);
        /// <summary>
        /// Equality here compares the four channels exactly, whereas Unity's Color == treats
        /// colours as equal when they differ by only a tiny amount, so nearly equal colours can
        /// compare unequal in this stub.
        /// </summary>
        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public override bool Equals(object o) => o is Color c && c == this;
        public override int GetHashCode() => r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1);
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    [System.Serializable]
    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        static byte ToByte(float f) => (byte)System.Math.Round(Mathf.Clamp01(f) * 255f);
        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    [System.Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    [System.Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    // Blend-mode gradient: colour and alpha are interpolated separately between their keys.
    [System.Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        [SerializeField] private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
        /// <summary>
        /// The getter hands out the gradient's own array, so changing an element changes the
        /// gradient; Unity's getter returns a copy, and keys change there only through the setter
        /// or SetKeys.
        /// </summary>
        public GradientColorKey[] colorKeys { get => m_ColorKeys; set => m_ColorKeys = value; }
        public GradientAlphaKey[] alphaKeys { get => m_AlphaKeys; set => m_AlphaKeys = value; }
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { m_ColorKeys = colorKeys; m_AlphaKeys = alphaKeys; }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            var ck = m_ColorKeys;
            if (ck != null && ck.Length > 0)
            {
                int i = Segment(ck.Length, k => ck[k].time, time, out float t);
                c = i == 0 ? ck[0].color : Color.Lerp(ck[i - 1].color, ck[i].color, t);
            }
            var ak = m_AlphaKeys;
            if (ak != null && ak.Length > 0)
            {
                int i = Segment(ak.Length, k => ak[k].time, time, out float t);
                c.a = i == 0 ? ak[0].alpha : Mathf.Lerp(ak[i - 1].alpha, ak[i].alpha, t);
            }
            else
            {
                c.a = 1f;
            }
            return c;
        }

        // The first key at or after time (the last key past the end), and how far time is from the key before it.
        private static int Segment(int count, System.Func<int, float> timeAt, float time, out float t)
        {
            t = 1f;
            if (time <= timeAt(0)) { return 0; }
            for (int i = 1; i < count; i++)
            {
                if (time <= timeAt(i))
                {
                    float span = timeAt(i) - timeAt(i - 1);
                    t = span > 0 ? (time - timeAt(i - 1)) / span : 1f;
                    return i;
                }
            }
            return count - 1;
        }
    }

    // A 32-bit set of layers; bit n stands for GameObject.layer n.
    [System.Serializable]
    public struct LayerMask
    {
        [SerializeField] private int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int bits) => new LayerMask { m_Mask = bits };
        public override string ToString() => m_Mask.ToString();
    }
}
