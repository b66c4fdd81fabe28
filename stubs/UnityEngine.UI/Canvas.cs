// Stand-in for UnityEngine.Canvas, CanvasGroup and CanvasRenderer (headless): they keep what is set on them.
// A CanvasRenderer without a material of its own reports its Graphic's material, as Unity's would after drawing.
namespace UnityEngine {
    public class Canvas : Behaviour {
        public Camera worldCamera { get; set; }

        public float planeDistance { get; set; } = 100;
    }

    public class CanvasGroup : Behaviour {
        float m_Alpha = 1;
        bool m_Interactable = true;

        public float alpha {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp(value, 0, 1); }
        }

        public bool interactable {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }
    }

    public class CanvasRenderer : Component {
        Material material;

        public Material GetMaterial() {
            if (material != null) {
                return material;
            }
            UI.Graphic graphic = GetComponent<UI.Graphic>();
            return graphic == null ? null : graphic.material;
        }

        public void SetMaterial(Material material, int index) {
            this.material = material;
        }
    }
}
