public class ButtonTextState : UnityEngine.MonoBehaviour {
    public UnityEngine.UI.Button buttonTarget;
    public UnityEngine.UI.Text textTarget;
    public UnityEngine.Color enabledColor = UnityEngine.Color.white;
    public UnityEngine.Color disabledColor = ExtensionMethods.SetAlpha(UnityEngine.Color.white, 0.25f);
    public ButtonTextState() {
    }
    private void Update() {
        if ((UnityEngine.Object)buttonTarget == (UnityEngine.Object)null || (UnityEngine.Object)textTarget == (UnityEngine.Object)null) {
            return;
        }
        ((UnityEngine.UI.Graphic)textTarget).color = ((UnityEngine.UI.Selectable)buttonTarget).interactable ? enabledColor : disabledColor;
    }
}
