// Stand-in for UnityEngine.UI.Selectable (headless): keeps `interactable` (also blocked by a CanvasGroup above it
// that is not interactable), selects itself through the current EventSystem, on a move selects the active neighbour it finds in a
// direction as its navigation (set in scene and prefab data) says: automatic navigation, along both axes or only
// one, takes among the other active, interactable Selectables whose navigation is not none and whose position
// lies ahead the one that scores best on distance ahead over squared distance; explicit navigation names the
// neighbour; none has no neighbour.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour {
        bool m_Interactable = true;
        Navigation m_Navigation = new Navigation { m_Mode = Navigation.Mode.Automatic };

        public bool interactable {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public virtual bool IsInteractable() {
            if (!m_Interactable) {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent) {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && !group.interactable) {
                    return false;
                }
            }
            return true;
        }

        public virtual void Select() {
            if (EventSystem.current != null) {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        // A move event while selected (x, y: -1, 0 or 1): selects the neighbour that way, if any.
        public virtual void OnMove(int x, int y) {
            Selectable to = x > 0 ? FindSelectableOnRight() : x < 0 ? FindSelectableOnLeft()
                : y > 0 ? FindSelectableOnUp() : FindSelectableOnDown();
            if (to != null && to.isActiveAndEnabled) {
                to.Select();
            }
        }

        public virtual Selectable FindSelectableOnUp() {
            return m_Navigation.m_Mode == Navigation.Mode.Explicit ? m_Navigation.m_SelectOnUp : FindSelectable(0, 1);
        }

        public virtual Selectable FindSelectableOnDown() {
            return m_Navigation.m_Mode == Navigation.Mode.Explicit ? m_Navigation.m_SelectOnDown : FindSelectable(0, -1);
        }

        public virtual Selectable FindSelectableOnLeft() {
            return m_Navigation.m_Mode == Navigation.Mode.Explicit ? m_Navigation.m_SelectOnLeft : FindSelectable(-1, 0);
        }

        public virtual Selectable FindSelectableOnRight() {
            return m_Navigation.m_Mode == Navigation.Mode.Explicit ? m_Navigation.m_SelectOnRight : FindSelectable(1, 0);
        }

        Selectable FindSelectable(float dx, float dy) {
            if ((m_Navigation.m_Mode & (dx != 0 ? Navigation.Mode.Horizontal : Navigation.Mode.Vertical)) == 0) {
                return null;
            }
            Vector3 from = transform.position;
            Selectable best = null;
            float bestScore = 0;
            foreach (Selectable s in FindObjectsOfType<Selectable>()) {
                if (s == this || !s.isActiveAndEnabled || !s.IsInteractable() || s.m_Navigation.m_Mode == Navigation.Mode.None) {
                    continue;
                }
                Vector3 to = s.transform.position;
                float x = to.x - from.x;
                float y = to.y - from.y;
                float ahead = x * dx + y * dy;
                if (ahead <= 0) {
                    continue;
                }
                float score = ahead / (x * x + y * y);
                if (score > bestScore) {
                    bestScore = score;
                    best = s;
                }
            }
            return best;
        }
    }

    // The inspector's navigation of a Selectable.
    [Serializable]
    struct Navigation {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode m_Mode;
        public Selectable m_SelectOnUp;
        public Selectable m_SelectOnDown;
        public Selectable m_SelectOnLeft;
        public Selectable m_SelectOnRight;
    }
}
