/// <summary>
/// Base panel with a focus indicator, optional left and right arrows and a title; its visibility
/// and interactability are set through the panel's CanvasGroup. Awake hides the arrows and applies
/// startsFocused. Subclasses that override Awake must call it, or canvasGroup stays unset.
/// </summary>
public class ContainerPanel : UnityEngine.MonoBehaviour {
    public UnityEngine.GameObject focusedIndicator;
    public bool startsFocused;
    public UnityEngine.UI.Image leftArrow;
    public UnityEngine.UI.Image rightArrow;
    public UnityEngine.UI.Text title;
    public UnityEngine.GameObject firstSelected;
    /// <summary>
    /// Private and never assigned, so it stays 0, and an arrow that cannot step becomes fully
    /// transparent while still active.
    /// </summary>
    private float disabledAlpha;
    protected bool isFocused;
    protected UnityEngine.CanvasGroup canvasGroup;
    public virtual void Awake() {
        canvasGroup = base.GetComponent<UnityEngine.CanvasGroup>();
        SetArrowsOn(false);
        SetFocused(startsFocused);
    }
    public void SetTitle(string newTitle) {
        title.text = newTitle;
    }
    public void SetTitleColor(UnityEngine.Color newColor) {
        title.color = newColor;
        // The title needs a Shadow component; the shadow reuses the title color with the shared
        // shadow alpha.
        title.GetComponent<UnityEngine.UI.Shadow>().effectColor = new UnityEngine.Color(newColor.r, newColor.g, newColor.b, Constants.TEXT_SHADOW_ALPHA);
    }
    public void SetCanDecrement(bool canDecrement) {
        leftArrow.color = ExtensionMethods.SetAlpha(leftArrow.color, canDecrement ? 1f : disabledAlpha);
    }
    public void SetCanIncrement(bool canIncrement) {
        rightArrow.color = ExtensionMethods.SetAlpha(rightArrow.color, canIncrement ? 1f : disabledAlpha);
    }
    public void SetArrowsOn(bool arrowsOn) {
        leftArrow.gameObject.SetActive(arrowsOn);
        rightArrow.gameObject.SetActive(arrowsOn);
    }
    public void SetFocused(bool focused) {
        isFocused = focused;
        focusedIndicator.SetActive(isFocused);
    }
    public void SetVisible(bool visible) {
        canvasGroup.alpha = visible ? 1f : 0f;
    }
    public bool IsVisible() {
        // Any alpha above zero counts as visible, so a panel that is partly faded still reports
        // visible.
        return canvasGroup.alpha > 0f;
    }
    public void SetInteractable(bool interactable) {
        canvasGroup.interactable = interactable;
    }
}
