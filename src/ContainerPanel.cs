public class ContainerPanel : UnityEngine.MonoBehaviour {
    public UnityEngine.GameObject focusedIndicator;
    public bool startsFocused;
    public UnityEngine.UI.Image leftArrow;
    public UnityEngine.UI.Image rightArrow;
    public UnityEngine.UI.Text title;
    public UnityEngine.GameObject firstSelected;
    private float disabledAlpha;
    protected bool isFocused;
    protected UnityEngine.CanvasGroup canvasGroup;
    public ContainerPanel() {
    }
    public virtual void Awake() {
        canvasGroup = base.GetComponent<UnityEngine.CanvasGroup>();
        SetArrowsOn(false);
        SetFocused(startsFocused);
    }
    public void SetTitle(string newTitle) {
        title.text = newTitle;
    }
    public void SetTitleColor(UnityEngine.Color newColor) {
        ((UnityEngine.UI.Graphic)title).color = newColor;
        ((UnityEngine.Component)title).GetComponent<UnityEngine.UI.Shadow>().effectColor = new UnityEngine.Color(newColor.r, newColor.g, newColor.b, 0.5f);
    }
    public void SetCanDecrement(bool canDecrement) {
        ((UnityEngine.UI.Graphic)leftArrow).color = ExtensionMethods.SetAlpha(((UnityEngine.UI.Graphic)leftArrow).color, canDecrement ? 1f : disabledAlpha);
    }
    public void SetCanIncrement(bool canIncrement) {
        ((UnityEngine.UI.Graphic)rightArrow).color = ExtensionMethods.SetAlpha(((UnityEngine.UI.Graphic)rightArrow).color, canIncrement ? 1f : disabledAlpha);
    }
    public void SetArrowsOn(bool arrowsOn) {
        ((UnityEngine.Component)leftArrow).gameObject.SetActive(arrowsOn);
        ((UnityEngine.Component)rightArrow).gameObject.SetActive(arrowsOn);
    }
    public void SetFocused(bool focused) {
        isFocused = focused;
        focusedIndicator.SetActive(isFocused);
    }
    public void SetVisible(bool visible) {
        canvasGroup.alpha = visible ? 1f : 0f;
    }
    public bool IsVisible() {
        return canvasGroup.alpha > 0f;
    }
    public void SetInteractable(bool interactable) {
        canvasGroup.interactable = interactable;
    }
}
