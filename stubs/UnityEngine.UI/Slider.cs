// Stand-in for UnityEngine.UI.Slider and Scrollbar (headless): keep their value, a Slider's clamped to its
// min..max, a Scrollbar's to 0..1 and snapped to its number of steps when that is above 1; a move up or down
// steps a Scrollbar's value.
namespace UnityEngine.UI {
    public class Slider : Selectable {
        RectTransform m_FillRect;
        float m_MinValue;
        float m_MaxValue = 1;
        float m_Value;

        public RectTransform fillRect {
            get { return m_FillRect; }
        }

        public float value {
            get { return m_Value; }
            set { m_Value = Mathf.Clamp(value, m_MinValue, m_MaxValue); }
        }
    }

    public class Scrollbar : Selectable {
        float m_Value;
        int m_NumberOfSteps;

        public float value {
            get {
                if (m_NumberOfSteps > 1) {
                    return Mathf.Round(m_Value * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
                }
                return m_Value;
            }
            set { m_Value = Mathf.Clamp(value, 0, 1); }
        }

        public int numberOfSteps {
            get { return m_NumberOfSteps; }
            set { m_NumberOfSteps = value; }
        }

        // Up and Down step the value (a vertical scrollbar, bottom to top, navigated automatically).
        public override void OnMove(int x, int y) {
            if (x == 0 && IsInteractable()) {
                value += y * (m_NumberOfSteps > 1 ? 1f / (m_NumberOfSteps - 1) : 0.1f);
            } else {
                base.OnMove(x, y);
            }
        }
    }
}
