// Stand-in for UnityEngine.RectTransform (headless): a Transform with a size. Anchors are taken as one point at
// the parent's centre and the pivot as the centre, so anchoredPosition is the local x/y and rect is sizeDelta
// centred on the origin.
namespace UnityEngine {
    public class RectTransform : Transform {
        Vector2 m_SizeDelta = new Vector2(100, 100);

        public Vector2 sizeDelta {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }

        public Vector2 anchoredPosition {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Rect rect {
            get { return new Rect(-m_SizeDelta.x / 2, -m_SizeDelta.y / 2, m_SizeDelta.x, m_SizeDelta.y); }
        }
    }
}
