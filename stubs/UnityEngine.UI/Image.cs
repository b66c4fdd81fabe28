// Stand-in for UnityEngine.UI.Image and RawImage (headless): keep the sprite or texture set on them.
namespace UnityEngine.UI {
    public class Image : MaskableGraphic {
        Sprite m_Sprite;

        public Sprite sprite {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }
    }

    public class RawImage : MaskableGraphic {
        Texture m_Texture;

        public Texture texture {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }
}
