// Stand-in for UnityEngine.EventSystems.EventTrigger (headless): the scene's entries for the Select and Deselect
// events, whose callbacks (persistent calls set in scene data) run when the event system selects or leaves its
// GameObject.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems {
    public enum EventTriggerType {
        Select = 9,
        Deselect = 10
    }

    public class EventTrigger : MonoBehaviour, ISelectHandler, IDeselectHandler {
        [Serializable]
        public class TriggerEvent : UnityEvent {
        }

        [Serializable]
        public class Entry {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        List<Entry> m_Delegates = new List<Entry>();

        public void OnSelect(BaseEventData eventData) {
            Execute(EventTriggerType.Select);
        }

        public void OnDeselect(BaseEventData eventData) {
            Execute(EventTriggerType.Deselect);
        }

        void Execute(EventTriggerType id) {
            foreach (Entry entry in m_Delegates) {
                if (entry.eventID == id) {
                    entry.callback.Invoke();
                }
            }
        }
    }
}
