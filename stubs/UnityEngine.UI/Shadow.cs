// Stand-in for UnityEngine.UI.Shadow (headless): keeps its effect color; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class Shadow : UIBehaviour {
        Color m_EffectColor = new Color(0, 0, 0, 0.5f);

        public Color effectColor {
            get { return m_EffectColor; }
            set { m_EffectColor = value; }
        }
    }
}
