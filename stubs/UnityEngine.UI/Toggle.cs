// Stand-in for UnityEngine.UI.Toggle (headless): keeps isOn.
namespace UnityEngine.UI {
    public class Toggle : Selectable {
        bool m_IsOn;

        public bool isOn {
            get { return m_IsOn; }
            set { m_IsOn = value; }
        }
    }
}
