// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic (headless): keeps its color and material; nothing is
// drawn. Without a material of its own it shares the default UI material, and its main texture is a white one.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour {
        static Material defaultMaterial;
        static Texture2D whiteTexture;

        Color m_Color = Color.white;
        Material m_Material;

        public Color color {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual Material material {
            get {
                if (m_Material != null) {
                    return m_Material;
                }
                if (defaultMaterial == null) {
                    defaultMaterial = new Material { name = "Default UI Material" };
                }
                return defaultMaterial;
            }
            set { m_Material = value; }
        }

        public RectTransform rectTransform {
            get { return transform as RectTransform; }
        }

        public Texture mainTexture {
            get {
                if (whiteTexture == null) {
                    whiteTexture = new Texture2D(1, 1, TextureFormat.RGB24, false);
                }
                return whiteTexture;
            }
        }

        public virtual void SetNativeSize() {
        }
    }

    public abstract class MaskableGraphic : Graphic {
    }
}
