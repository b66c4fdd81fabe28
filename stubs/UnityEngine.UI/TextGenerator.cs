// Stand-in for UnityEngine.TextGenerator, TextGenerationSettings, UILineInfo and TextAnchor (headless): a plain
// layout where every character is half the font size wide and a line is one font size high; lines break at
// '\n' and wrap at the last space (or mid-word) when they pass the width of the extents.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public enum TextAnchor {
        UpperLeft, MiddleLeft, MiddleRight
    }

    public struct TextGenerationSettings {
        public Vector2 generationExtents;
        public int fontSize;
    }

    public struct UILineInfo {
        public int startCharIdx;
    }

    public class TextGenerator {
        readonly List<UILineInfo> lines = new List<UILineInfo>();

        public bool Populate(string str, TextGenerationSettings settings) {
            lines.Clear();
            float charWidth = settings.fontSize * 0.5f;
            int perLine = charWidth > 0 && settings.generationExtents.x > 0
                ? Math.Max(1, (int)(settings.generationExtents.x / charWidth)) : int.MaxValue;
            int start = 0;
            int space = -1;
            lines.Add(new UILineInfo { startCharIdx = 0 });
            for (int i = 0; i < str.Length; i++) {
                if (str[i] == '\n') {
                    start = i + 1;
                    space = -1;
                } else if (str[i] == ' ') {
                    space = i;
                    continue;
                } else if (i - start >= perLine) {
                    start = space >= start ? space + 1 : i;
                    space = -1;
                } else {
                    continue;
                }
                lines.Add(new UILineInfo { startCharIdx = start });
            }
            return true;
        }

        public UILineInfo[] GetLinesArray() {
            return lines.ToArray();
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings) {
            Populate(str, settings);
            return lines.Count * settings.fontSize;
        }
    }
}
