/// <summary>
/// Shows an input prompt for one player: a controller icon and a label, with an optional
/// highlighted key-name prefix. With PlayerIndex.None it follows whichever player was last active.
/// UpdateUI looks up the Rewired player, decides whether that player uses the keyboard, builds the
/// prefix and label text, picks the icon and applies the visibility option. It reruns on locale and
/// last-controller changes while active and on every SetPlayerIndex. Start calls SetPlayerIndex
/// with force, so the serialized index takes effect even when the index is locked.
/// </summary>
public class ControllerInputLabel : UnityEngine.MonoBehaviour {
    public QUAMEBEX.PlayerIndex playerIndex;
    public bool playerIndexLocked;
    public bool hideIconIfKeyboard;
    public bool forceKeyboard;
    public bool hidePrefix;
    public ControllerLabelVisibilityOptions visibility;
    public bool forceSystemIfKeyboard;
    public bool ignoreLabelLayout;
    public UnityEngine.CanvasGroup canvasGroup;
    public UnityEngine.UI.Image inputIcon;
    public UnityEngine.UI.Text inputLabel;
    /// <summary>
    /// Recomputed at the start of each UpdateUI, so the value set in SetPlayerIndex is replaced at
    /// once.
    /// </summary>
    private Rewired.Player rewiredPlayer;
    private bool isKeyboard;
    public InputActionType inputActionType = InputActionType.None;
    public string customType = string.Empty;
    public string label = "Action";
    public string localeID = string.Empty;
    [UnityEngine.HideInInspector]
    public string suffix = string.Empty;
    public string prefixSeparator = ":";
    public string customCalloutColor = string.Empty;
    private void Awake() {
        SetAvailable(true);
        EventManager.shared.StartListening(this, Notifications.LocaleChangedEvent, new System.Action<System.Collections.Hashtable>(RefreshDisplay), false);
        EventManager.shared.StartListening(this, Notifications.LastControllerChangedEvent, new System.Action<System.Collections.Hashtable>(RefreshDisplay), false);
    }
    private void Start() {
        SetPlayerIndex(playerIndex, true);
    }
    public void SetPlayerIndex(QUAMEBEX.PlayerIndex newPlayerIndex, bool force = false) {
        // A locked index ignores outside changes unless forced, but the display still refreshes.
        if (force || !playerIndexLocked) {
            playerIndex = newPlayerIndex;
            rewiredPlayer = playerIndex == QUAMEBEX.PlayerIndex.None ? ControllerManager.shared.LastActivePlayer() : ControllerManager.shared.PlayerForIndex(playerIndex);
        }
        UpdateUI();
    }
    public void RefreshDisplay(System.Collections.Hashtable data = null) {
        if (base.gameObject.activeInHierarchy) {
            UpdateUI();
        }
    }
    private void UpdateUI() {
        rewiredPlayer = playerIndex == QUAMEBEX.PlayerIndex.None ? ControllerManager.shared.LastActivePlayer() : ControllerManager.shared.PlayerForIndex(playerIndex);
        // With no Rewired player, both icon and label are hidden and nothing else is updated.
        inputLabel.gameObject.SetActive(rewiredPlayer != null);
        inputIcon.gameObject.SetActive(rewiredPlayer != null);
        if (rewiredPlayer == null) {
            return;
        }
        isKeyboard = ControllerManager.shared.IsKeyboard(rewiredPlayer) || forceKeyboard;
        if (isKeyboard) {
            // On keyboard, the last-active case, or forceSystemIfKeyboard, switches the key and
            // icon lookups to Rewired's system player.
            if (playerIndex == QUAMEBEX.PlayerIndex.None || forceSystemIfKeyboard) {
                rewiredPlayer = Rewired.ReInput.players.GetSystemPlayer();
            }
        }
        if (isKeyboard && hideIconIfKeyboard) {
            inputIcon.gameObject.SetActive(false);
        }
        string prefix = string.Empty;
        if (!hidePrefix) {
            // Custom types always get customType plus the separator as a prefix. Named actions get
            // the keyboard key name, or an empty prefix on a controller; even an empty prefix is
            // still wrapped in the callout codes.
            if (inputActionType == InputActionType.None) {
                prefix = customType + prefixSeparator + " ";
            } else {
                prefix = isKeyboard ? ControllerManager.shared.KeyNameForAction(inputActionType.ToString(), rewiredPlayer).ToUpper() + prefixSeparator + " " : string.Empty;
            }
            string calloutBegin = string.IsNullOrEmpty(customCalloutColor) ? Constants.CALLOUT_CODE_BEGIN : "<color=" + customCalloutColor + ">";
            string calloutEnd = string.IsNullOrEmpty(customCalloutColor) ? Constants.CALLOUT_CODE_END : "</color>";
            prefix = Tools.FormatText(calloutBegin + prefix + calloutEnd);
        }
        inputLabel.text = prefix + Label() + suffix;
        string inputName = ControllerManager.shared.InputNameForAction(inputActionType.ToString(), rewiredPlayer);
        // A customType overrides the action's input name when the icon is chosen.
        inputIcon.sprite = !string.IsNullOrEmpty(customType) ? ControllerManager.shared.SpriteForStringType(customType) : ControllerManager.shared.SpriteForStringType(inputName);
        inputIcon.SetNativeSize();
        if (!ignoreLabelLayout) {
            // The label is placed so it starts 2 units before the icon's right edge.
            inputLabel.rectTransform.anchoredPosition = new UnityEngine.Vector2(inputIcon.rectTransform.rect.width - 2f, 0f);
        }
        // Hidden for Never, for Keyboard when not on a keyboard, and for Device when on a
        // keyboard. Otherwise alpha is raised to 1 only if it was 0, so the 0.25 dimming from
        // SetAvailable survives.
        if (visibility == ControllerLabelVisibilityOptions.Never || (visibility == ControllerLabelVisibilityOptions.Keyboard && !isKeyboard || visibility == ControllerLabelVisibilityOptions.Device && isKeyboard)) {
            canvasGroup.alpha = 0f;
        } else if (canvasGroup.alpha == 0f) {
            canvasGroup.alpha = 1f;
        }
    }
    private string Label() {
        return string.IsNullOrEmpty(localeID) ? label : LocaleManager.Value("controls", localeID, false);
    }
    public void SetAvailable(bool available) {
        canvasGroup.alpha = available ? 1f : 0.25f;
    }
}
