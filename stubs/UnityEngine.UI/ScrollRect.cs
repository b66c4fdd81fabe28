// Stand-in for UnityEngine.UI.ScrollRect (headless): keeps its vertical scroll position (0 bottom .. 1 top).
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour {
        float m_VerticalNormalizedPosition;

        public float verticalNormalizedPosition {
            get { return m_VerticalNormalizedPosition; }
            set { m_VerticalNormalizedPosition = Mathf.Clamp(value, 0, 1); }
        }
    }
}
