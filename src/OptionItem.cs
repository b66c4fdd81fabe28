/*
 * Shows one settings row and dims each arrow to disabledAlpha unless the row is editable and that
 * direction is allowed. The setters store flags and redraw the arrows. Update turns held Left or
 * Right on the selected, editable row into clicks on the arrow's Button, so the value changes in
 * that button's handler.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// A settings row: label, value (text or on/off icon) and the arrows that change it; Left/Right on the selected row
// press its arrows.
public class OptionItem : MonoBehaviour, ISelectHandler
{
    public Text label;
    public Text valueLabel;
    public Image valueIcon;
    public Sprite onIcon;
    public Sprite offIcon;
    public Image leftArrow;
    public Image rightArrow;
    public float disabledAlpha = 0.25f;
    public AudioEvent selectedAudio;
    /// <summary>
    /// Cleared on the first selection, so only one OnSelect stays silent.
    /// </summary>
    public bool skipFirstSelectedAudio;

    public bool canIncrement { get; private set; }
    public bool canDecrement { get; private set; }

    /// <summary>
    /// SetEditable also sets the Selectable's interactable flag, if there is one, to the same
    /// value.
    /// </summary>
    bool editable = true;

    public void SetLabel(string text)
    {
        label.text = text;
    }

    public void SetValue(string text)
    {
        valueLabel.text = text;
    }

    public void SetUsesIcons(bool usesIcons)
    {
        valueIcon.gameObject.SetActive(usesIcons);
        valueLabel.gameObject.SetActive(!usesIcons);
    }

    public void SetIconValue(bool on)
    {
        valueIcon.sprite = on ? onIcon : offIcon;
    }

    public void SetEditable(bool editable)
    {
        this.editable = editable;
        Selectable selectable = GetComponent<Selectable>();
        if (selectable != null) {
            selectable.interactable = editable;
        }
        UpdateArrows();
    }

    public void SetCanIncrement(bool canIncrement)
    {
        this.canIncrement = canIncrement;
        UpdateArrows();
    }

    public void SetCanDecrement(bool canDecrement)
    {
        this.canDecrement = canDecrement;
        UpdateArrows();
    }

    void Update()
    {
        // Rows that are not selected or not editable ignore input, so at most one row reacts at a
        // time.
        if (!editable || EventSystem.current.currentSelectedGameObject != gameObject) {
            return;
        }
        // The two checks are separate, so holding both directions presses both arrows in the same
        // frame.
        if (ControllerManager.shared.IsHeldByAnyone("Left", true)) {
            Press(leftArrow);
        }
        if (ControllerManager.shared.IsHeldByAnyone("Right", true)) {
            Press(rightArrow);
        }
    }

    /// <summary>
    /// An arrow without a Button does nothing; canIncrement and canDecrement are not checked here,
    /// only in UpdateArrows for the alpha.
    /// </summary>
    void Press(Image arrow)
    {
        Button button = arrow.GetComponent<Button>();
        if (button != null) {
            button.onClick.Invoke();
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (skipFirstSelectedAudio) {
            skipFirstSelectedAudio = false;
            return;
        }
        AudioManager.Play(selectedAudio);
    }

    void UpdateArrows()
    {
        // For example, an editable row with canDecrement false shows its left arrow at the default
        // alpha of 0.25.
        leftArrow.color = leftArrow.color.SetAlpha(editable && canDecrement ? 1f : disabledAlpha);
        rightArrow.color = rightArrow.color.SetAlpha(editable && canIncrement ? 1f : disabledAlpha);
    }
}
