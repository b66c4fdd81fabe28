using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Rewired.UI.ControlMapper {
    /// <summary>
    /// Provides a common interface to all UI elements that can be selected using the combined EventSystem.
    /// </summary>
    public interface ICustomSelectable : ICancelHandler {

        /// <summary>
        /// The Sprite to be used when DisableInteraction() is called.
        /// </summary>
        Sprite disabledHighlightedSprite { get; set; }

        /// <summary>
        /// The Color to be used when DisableInteraction() is called.
        /// </summary>
        Color disabledHighlightedColor { get; set; }

        /// <summary>
        /// The Animator trigger to be used when DisableInteraction() is called.
        /// </summary>
        string disabledHighlightedTrigger { get; set; }

        /// <summary>
        /// Automatically return up to the previous control when this control is active  and the up navigation arrow is pressed.
        /// </summary>
        bool autoNavUp { get; set; }

        /// <summary>
        /// Automatically return down to the previous control when this control is active and the down navigation arrow is pressed.
        /// </summary>
        bool autoNavDown { get; set; }

        /// <summary>
        /// Automatically return left to the previous control when this control is active and the left navigation arrow is pressed.
        /// </summary>
        bool autoNavLeft { get; set; }

        /// <summary>
        /// Automatically return right to the previous control when this control is active and the right navigation arrow is pressed.
        /// </summary>
        bool autoNavRight { get; set; }

        /// <summary>
        /// Event fired when the control is cancelled.
        /// </summary>
        event UnityAction CancelEvent;
    }
}
