// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture and Graphics.Blit (headless): textures hold real
// pixels (rows from the bottom, as Unity's GetPixels32), so what is blitted and read back can be encoded; nothing
// is drawn, so a camera's target stays blank. A texture that was never written holds no pixel array.
using System;

namespace UnityEngine {
    public enum FilterMode {
        Point = 0,
        Bilinear = 1
    }

    public enum TextureFormat {
        RGB24 = 3,
        RGBA32 = 4
    }

    public enum RenderTextureFormat {
        ARGB32 = 0
    }

    public class Texture : Object {
        [NonSerialized] internal Color32[] pixels;

        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public float mipMapBias { get; set; }
        public int anisoLevel { get; set; } = 1;

        internal Color32[] Pixels() {
            if (pixels == null || pixels.Length != width * height) {
                pixels = new Color32[width * height];
            }
            return pixels;
        }

        internal Color32 Pixel(int x, int y) {
            return pixels == null || x < 0 || y < 0 || x >= width || y >= height ? new Color32() : pixels[y * width + x];
        }
    }

    public class Texture2D : Texture {
        public Texture2D() {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
            this.width = width;
            this.height = height;
            this.format = format;
            Pixels();
        }

        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

        public Color32[] GetPixels32() {
            return (Color32[])Pixels().Clone();
        }

        // Copies a rectangle of the active RenderTexture (the blank screen when none is active) into this texture.
        public void ReadPixels(Rect source, int destX, int destY) {
            RenderTexture from = RenderTexture.active;
            Color32[] to = Pixels();
            for (int y = 0; y < (int)source.height; y++) {
                for (int x = 0; x < (int)source.width; x++) {
                    int tx = destX + x;
                    int ty = destY + y;
                    if (tx < width && ty < height) {
                        to[ty * width + tx] = from == null ? new Color32() : from.Pixel((int)source.x + x, (int)source.y + y);
                    }
                }
            }
        }

        public void Apply() {
        }
    }

    public class RenderTexture : Texture {
        public static RenderTexture active { get; set; }

        public RenderTexture() {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool useMipMap { get; set; }

        public bool Create() {
            return true;
        }

        public void Release() {
            pixels = null;
        }
    }

    public static class Graphics {
        public static void Blit(Texture source, RenderTexture dest) {
            Blit(source, dest, null);
        }

        // Copies source onto dest, scaled to fit; through a material (a shader that can't be run here) the source
        // is laid over what dest holds by its alpha.
        public static void Blit(Texture source, RenderTexture dest, Material mat) {
            if (dest == null) {
                return;
            }
            if (source == null || source.pixels == null) {
                if (mat == null) {
                    dest.pixels = null;
                }
                return;
            }
            Color32[] to = dest.Pixels();
            for (int y = 0; y < dest.height; y++) {
                for (int x = 0; x < dest.width; x++) {
                    Color32 c = source.Pixel(x * source.width / dest.width, y * source.height / dest.height);
                    int i = y * dest.width + x;
                    to[i] = mat == null ? c : (Color32)Color.Lerp(to[i], c, c.a / 255f);
                }
            }
        }
    }
}
