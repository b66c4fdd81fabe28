// Stand-in for uGIF (GIFEncoder and Image), written over SixLabors.ImageSharp: the frames given are encoded as a
// real animated GIF into the stream passed to Start when Finish is called. Pixels of the `transparent` colour
// become transparent; `quality` (uGIF's colour-sampling step) is kept but ImageSharp's quantizer is used for all.
using System;
using System.IO;
using System.Linq;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.PixelFormats;
using UnityEngine;

namespace uGIF {
    public class Image {
        internal readonly int width;
        internal readonly int height;
        internal readonly Color32[] pixels;

        public Image(Texture2D texture) {
            width = texture.width;
            height = texture.height;
            pixels = texture.GetPixels32();
        }

        // Turns the rows upside down (Unity's rows run from the bottom, a GIF's from the top).
        public void Flip() {
            for (int y = 0; y < height / 2; y++) {
                for (int x = 0; x < width; x++) {
                    int a = y * width + x;
                    int b = (height - 1 - y) * width + x;
                    Color32 swap = pixels[a];
                    pixels[a] = pixels[b];
                    pixels[b] = swap;
                }
            }
        }
    }

    public class GIFEncoder {
        public bool useGlobalColorTable;
        public int repeat = -1;
        public Color32? transparent;
        public int dispose = -1;
        public int quality = 10;
        int delay;
        MemoryStream output;
        Image<Rgba32> gif;

        public float FPS {
            set { delay = (int)Math.Round(100f / value); }
        }

        public void Start(MemoryStream os) {
            output = os;
            gif = null;
        }

        public void AddFrame(Image im) {
            Rgba32[] pixels = im.pixels.Select(c => IsTransparent(c) ? new Rgba32(0, 0, 0, 0) : new Rgba32(c.r, c.g, c.b, 255)).ToArray();
            ImageFrame<Rgba32> frame;
            if (gif == null) {
                gif = SixLabors.ImageSharp.Image.LoadPixelData(pixels, im.width, im.height);
                frame = gif.Frames.RootFrame;
            } else {
                frame = gif.Frames.AddFrame(pixels);
            }
            GifFrameMetadata metadata = frame.Metadata.GetGifMetadata();
            metadata.FrameDelay = delay;
            if (dispose >= 0) {
                metadata.DisposalMethod = (GifDisposalMethod)dispose;
            }
        }

        public void Finish() {
            if (gif == null) {
                return;
            }
            if (repeat >= 0) {
                gif.Metadata.GetGifMetadata().RepeatCount = (ushort)repeat;
            }
            gif.SaveAsGif(output, new GifEncoder { ColorTableMode = useGlobalColorTable ? GifColorTableMode.Global : GifColorTableMode.Local });
            gif.Dispose();
            gif = null;
        }

        bool IsTransparent(Color32 c) {
            return transparent.HasValue && c.r == transparent.Value.r && c.g == transparent.Value.g && c.b == transparent.Value.b;
        }
    }
}
