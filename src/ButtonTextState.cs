/// <summary>
/// Each frame, sets the text to the enabled or disabled color according to whether the button is
/// interactable, and does nothing until both references are assigned.
/// </summary>
public class ButtonTextState : UnityEngine.MonoBehaviour {
    public UnityEngine.UI.Button buttonTarget;
    public UnityEngine.UI.Text textTarget;
    public UnityEngine.Color enabledColor = UnityEngine.Color.white;
    public UnityEngine.Color disabledColor = ExtensionMethods.SetAlpha(UnityEngine.Color.white, 0.25f);
    private void Update() {
        if (buttonTarget == null || textTarget == null) {
            return;
        }
        textTarget.color = buttonTarget.interactable ? enabledColor : disabledColor;
    }
}
