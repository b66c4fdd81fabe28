// Stand-in for UnityEngine.EventSystems.EventSystem and BaseInputModule (headless): the most recently enabled
// EventSystem is `current`; it keeps the selected GameObject and, each Update, lets the enabled input module on
// its GameObject process input (the module moves the selection and submits to the selected object). Select and
// deselect events reach the enabled handlers of the objects. When the module
// first runs with nothing selected, the inspector's first selected object is selected.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.EventSystems {
    public class EventSystem : UIBehaviour {
        static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        [NonSerialized] GameObject selected;
        [NonSerialized] bool activated;
        GameObject m_FirstSelected;

        static EventSystem() {
            Engine.Resetting += () => enabledSystems.Clear();
        }

        public static EventSystem current {
            get { return enabledSystems.Count == 0 ? null : enabledSystems[enabledSystems.Count - 1]; }
        }

        public bool sendNavigationEvents { get; set; } = true;

        public GameObject currentSelectedGameObject {
            get { return selected; }
        }

        public void SetSelectedGameObject(GameObject selected) {
            if (this.selected == selected) {
                return;
            }
            GameObject left = this.selected;
            this.selected = selected;
            if (left != null) {
                foreach (IDeselectHandler handler in left.GetComponents<IDeselectHandler>()) {
                    if (((Behaviour)handler).isActiveAndEnabled) {
                        handler.OnDeselect(new BaseEventData(this));
                    }
                }
            }
            if (selected != null) {
                foreach (ISelectHandler handler in selected.GetComponents<ISelectHandler>()) {
                    if (((Behaviour)handler).isActiveAndEnabled) {
                        handler.OnSelect(new BaseEventData(this));
                    }
                }
            }
        }

        protected void OnEnable() {
            enabledSystems.Remove(this);
            enabledSystems.Add(this);
        }

        protected void OnDisable() {
            enabledSystems.Remove(this);
        }

        protected void Update() {
            if (current != this) {
                return;
            }
            BaseInputModule module = GetComponent<BaseInputModule>();
            if (module != null && module.isActiveAndEnabled) {
                if (!activated) {
                    activated = true;
                    if (selected == null) {
                        SetSelectedGameObject(m_FirstSelected);
                    }
                }
                module.Process();
            }
        }
    }

    public abstract class BaseInputModule : UIBehaviour {
        public abstract void Process();
    }
}
