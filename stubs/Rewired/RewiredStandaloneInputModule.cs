// Stand-in for Rewired.Integration.UnityUI.RewiredStandaloneInputModule (headless): each frame, when the event
// system sends navigation events, it reads every Rewired player (the System player too): a movement axis that
// leaves zero sends a move to the selected Selectable (which selects the active one found that way), repeated while held
// after the repeat delay at the input actions per second, then the submit action submits the selected object (a
// Button clicks, a Toggle flips) and the cancel action calls its ICancelHandlers.
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Rewired.Integration.UnityUI {
    public class RewiredStandaloneInputModule : BaseInputModule {
        public string submitButton = "Submit";
        const string cancelButton = "Cancel";
        const string horizontalAxis = "Move Horizontal";
        const string verticalAxis = "Move Vertical";
        const float inputActionsPerSecond = 10;
        const float repeatDelay = 0.5f;
        float nextMoveTime;

        public override void Process() {
            EventSystem eventSystem = GetComponent<EventSystem>();
            if (eventSystem == null || !eventSystem.sendNavigationEvents || eventSystem.currentSelectedGameObject == null) {
                return;
            }
            int x = 0, y = 0, heldX = 0, heldY = 0;
            bool submit = false, cancel = false;
            foreach (Player player in ReInput.players.GetPlayers(true)) {
                x += player.AxisTurned(horizontalAxis);
                y += player.AxisTurned(verticalAxis);
                heldX += Math.Sign(player.GetAxis(horizontalAxis));
                heldY += Math.Sign(player.GetAxis(verticalAxis));
                submit |= player.GetButtonDown(submitButton);
                cancel |= player.GetButtonDown(cancelButton);
            }
            if (x != 0 || y != 0) {
                nextMoveTime = Time.unscaledTime + repeatDelay;
            } else if ((heldX != 0 || heldY != 0) && Time.unscaledTime >= nextMoveTime) {
                x = heldX;
                y = heldY;
                nextMoveTime = Time.unscaledTime + 1f / inputActionsPerSecond;
            }
            Selectable from = eventSystem.currentSelectedGameObject.GetComponent<Selectable>();
            if (from != null && (x != 0 || y != 0)) {
                from.OnMove(x, y);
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
