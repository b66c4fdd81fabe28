// Stand-in for UnityEngine.UI.Button (headless): onClick keeps its listeners; OnSubmit (what an input module
// calls for the selected object's Submit) invokes them when the button is active and interactable.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class Button : Selectable {
        public class ButtonClickedEvent : UnityEvent {
        }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick {
            get { return m_OnClick; }
        }

        public virtual void OnSubmit(BaseEventData eventData) {
            if (isActiveAndEnabled && IsInteractable()) {
                m_OnClick.Invoke();
            }
        }
    }
}
