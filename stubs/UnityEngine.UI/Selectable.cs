// Stand-in for UnityEngine.UI.Selectable (headless): keeps `interactable` (also blocked by a CanvasGroup above it
// that is not interactable), selects itself through the current EventSystem, and on a move finds its neighbour in a
// direction the way automatic navigation does: among the other active, interactable Selectables whose position
// lies ahead, the one that scores best on distance ahead over squared distance.
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour {
        bool m_Interactable = true;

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
            if (to != null) {
                to.Select();
            }
        }

        public virtual Selectable FindSelectableOnUp() {
            return FindSelectable(0, 1);
        }

        public virtual Selectable FindSelectableOnDown() {
            return FindSelectable(0, -1);
        }

        public virtual Selectable FindSelectableOnLeft() {
            return FindSelectable(-1, 0);
        }

        public virtual Selectable FindSelectableOnRight() {
            return FindSelectable(1, 0);
        }

        Selectable FindSelectable(float dx, float dy) {
            Vector3 from = transform.position;
            Selectable best = null;
            float bestScore = 0;
            foreach (Selectable s in FindObjectsOfType<Selectable>()) {
                if (s == this || !s.isActiveAndEnabled || !s.IsInteractable()) {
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
}
