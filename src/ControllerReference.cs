/// <summary>
/// Player panel that lists input prompts for one player index. Awake finds every
/// ControllerInputLabel below it, including inactive ones, and gives each label this panel's index
/// unless that label's index is locked. Each OnEnable dims the panel when the player is absent,
/// colors and numbers the title, and refreshes the labels.
/// </summary>
public class ControllerReference : UnityEngine.MonoBehaviour {
    public UnityEngine.UI.Text playerLabel;
    public QUAMEBEX.PlayerIndex playerIndex;
    private System.Collections.Generic.List<ControllerInputLabel> inputLabels;
    private UnityEngine.CanvasGroup canvasGroup;
    private void Awake() {
        inputLabels = System.Linq.Enumerable.ToList<ControllerInputLabel>(base.GetComponentsInChildren<ControllerInputLabel>(true));
        for (int i = 0; i < inputLabels.Count; i++) {
            inputLabels[i].SetPlayerIndex(playerIndex, false);
        }
        canvasGroup = base.GetComponent<UnityEngine.CanvasGroup>();
    }
    private void OnEnable() {
        UpdateUI();
    }
    public void UpdateUI() {
        canvasGroup.alpha = GameState.shared.PlayerForIndex(playerIndex) == null ? 0.25f : 1f;
        playerLabel.color = DataManager.ColorForPlayerIndex(playerIndex);
        playerLabel.GetComponent<UnityEngine.UI.Shadow>().effectColor = ExtensionMethods.SetAlpha(DataManager.ColorForPlayerIndex(playerIndex), Constants.TEXT_SHADOW_ALPHA);
        // The title shows the localized word for player followed by the index's integer value plus
        // one.
        playerLabel.text = string.Format("{0} {1}", LocaleManager.Value("ui", "player", false).ToUpper(), (int)playerIndex + 1);
        for (int i = 0; i < inputLabels.Count; i++) {
            // RefreshDisplay only updates labels whose objects are active in the hierarchy.
            inputLabels[i].RefreshDisplay(null);
        }
    }
}
