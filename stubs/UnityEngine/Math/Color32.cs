// Stand-in for UnityEngine.Color32: RGBA bytes, convertible to and from Color.
namespace UnityEngine
{
    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

        public static implicit operator Color32(Color c)
        {
            // Truncates where Unity rounds: 0.5 gives 127 here, 128 in Unity.
            return new Color32((byte)(Mathf.Clamp(c.r, 0f, 1f) * 255f), (byte)(Mathf.Clamp(c.g, 0f, 1f) * 255f),
                (byte)(Mathf.Clamp(c.b, 0f, 1f) * 255f), (byte)(Mathf.Clamp(c.a, 0f, 1f) * 255f));
        }
    }
}
