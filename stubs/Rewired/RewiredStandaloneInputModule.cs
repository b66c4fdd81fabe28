// Stand-in for Rewired.Integration.UnityUI.RewiredStandaloneInputModule (headless): each frame, when the event
// system sends navigation events, it reads every Rewired player (the System player too): a movement axis that
// leaves zero moves the selection to the active Selectable found that way, then the submit action submits the selected
// object (a Button clicks, a Toggle flips) and the cancel action calls its ICancelHandlers.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Rewired.Integration.UnityUI {
    public class RewiredStandaloneInputModule : BaseInputModule {
        public string submitButton = "Submit";
        const string cancelButton = "Cancel";
        const string horizontalAxis = "Move Horizontal";
        const string verticalAxis = "Move Vertical";

        public override void Process() {
            EventSystem eventSystem = GetComponent<EventSystem>();
            if (eventSystem == null || !eventSystem.sendNavigationEvents || eventSystem.currentSelectedGameObject == null) {
                return;
            }
            int x = 0, y = 0;
            bool submit = false, cancel = false;
            foreach (Player player in ReInput.players.GetPlayers(true)) {
                x += player.AxisTurned(horizontalAxis);
                y += player.AxisTurned(verticalAxis);
                submit |= player.GetButtonDown(submitButton);
                cancel |= player.GetButtonDown(cancelButton);
            }
            Selectable from = eventSystem.currentSelectedGameObject.GetComponent<Selectable>();
            if (from != null && (x != 0 || y != 0)) {
                Selectable to = x > 0 ? from.FindSelectableOnRight() : x < 0 ? from.FindSelectableOnLeft()
                    : y > 0 ? from.FindSelectableOnUp() : from.FindSelectableOnDown();
                if (to != null && to.isActiveAndEnabled) {
                    to.Select();
                }
            }
            GameObject selected = eventSystem.currentSelectedGameObject;
            if (submit && selected != null) {
                Button button = selected.GetComponent<Button>();
                Toggle toggle = selected.GetComponent<Toggle>();
                if (button != null) {
                    button.OnSubmit(new BaseEventData(eventSystem));
                }
                if (toggle != null && toggle.isActiveAndEnabled && toggle.IsInteractable()) {
                    toggle.isOn = !toggle.isOn;
                }
            }
            if (cancel && selected != null) {
                foreach (ICancelHandler handler in selected.GetComponents<ICancelHandler>()) {
                    handler.OnCancel(new BaseEventData(eventSystem));
                }
            }
        }
    }
}
