// Stand-in for UnityEngine.UI.Text (headless): keeps its text (null reads back as ""), alignment and font size;
// its generator lays the text out with the plain TextGenerator approximation.
using System;

namespace UnityEngine.UI {
    public class Text : MaskableGraphic {
        string m_Text = "";
        TextAnchor m_Alignment = TextAnchor.UpperLeft;
        int m_FontSize = 14;
        [NonSerialized] TextGenerator generator;

        public string text {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public TextAnchor alignment {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }

        public TextGenerator cachedTextGenerator {
            get {
                if (generator == null) {
                    generator = new TextGenerator();
                }
                return generator;
            }
        }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents) {
            return new TextGenerationSettings { generationExtents = extents, fontSize = m_FontSize };
        }
    }
}
