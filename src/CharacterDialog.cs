/// <summary>
/// Slides a character portrait and speech box in from a hidden position, types a localized insult
/// in the character's voice, and can slide the box back out. Show sets the title, color, mug image
/// and skip prompt. ShowCoroutine then tweens the box into place, waits, types the text, waits
/// timeOnScreen and broadcasts CharacterDialogCompleteEvent at most once per Show. Hide runs the
/// reverse tween and deactivates the object; Hide is ignored until the box has finished arriving
/// and while it is already leaving. Both positions are captured in Awake, so the object must start
/// at its on-screen position.
/// </summary>
public class CharacterDialog : UnityEngine.MonoBehaviour {
    public UnityEngine.UI.Text text;
    public UnityEngine.UI.Text title;
    public UnityEngine.UI.Image mug;
    public AudioEvent appearAudio;
    public AudioEvent defaultTypeAudio;
    public ControllerInputLabel skipLabel;
    public UnityEngine.GameObject skipLabelContainer;
    public UnityEngine.GameObject finishedIndicator;
    private UnityEngine.RectTransform rectTransform;
    private UnityEngine.Vector3 showPosition;
    private UnityEngine.Vector3 hidePosition;
    private CharacterInfo characterInfo;
    private TypedText typedText;
    /// <summary>
    /// Tween started by HideCoroutine. IsHiding checks that it is still active, so a second Hide
    /// cannot start another slide.
    /// </summary>
    private DG.Tweening.Tween hidingTween;
    private UnityEngine.WaitForSeconds transitionTimeWait;
    private UnityEngine.WaitForSeconds timeOnScreenWait;
    /// <summary>
    /// Reset on each Show so that the completion event fires once per appearance.
    /// </summary>
    private bool hasBroadcastFinished;
    public float transitionTime = 0.5f;
    public float timeOnScreen = 2f;
    public UnityEngine.Vector2 transitionDistance = UnityEngine.Vector2.zero;
    public bool isOnscreen {
        get;
        private set;
    }
    private void Awake() {
        rectTransform = base.GetComponent<UnityEngine.RectTransform>();
        typedText = text.GetComponent<TypedText>();
        // The starting position is the on-screen target. The hidden position replaces x and y with
        // transitionDistance, so it is an absolute world position, not an offset.
        showPosition = rectTransform.position;
        hidePosition = showPosition;
        hidePosition.x = transitionDistance.x;
        hidePosition.y = transitionDistance.y;
        // Waits half a second past the tween's length so the slide has settled before isOnscreen
        // changes. The wait objects are cached so every coroutine reuses them.
        transitionTimeWait = new UnityEngine.WaitForSeconds(transitionTime + 0.5f);
        timeOnScreenWait = new UnityEngine.WaitForSeconds(timeOnScreen);
    }
    private void OnDisable() {
        base.StopAllCoroutines();
    }
    public void SetSkippable(bool isSkippable) {
        skipLabelContainer.gameObject.SetActive(isSkippable);
    }
    public void Show(PlayerController playerController) {
        if (playerController == null) {
            // A typed local selects the CharacterInfo overload, since a bare null would match both
            // Show overloads.
            CharacterInfo noCharacter = null;
            Show(noCharacter);
        } else {
            Show(playerController.characterInfo, DataManager.ColorForPlayerIndex(playerController.playerIndex), playerController.playerIndex);
        }
    }
    public void Show(CharacterInfo characterInfo = null) {
        Show(characterInfo, UnityEngine.Color.white, QUAMEBEX.PlayerIndex.Player1);
    }
    public void Show(CharacterInfo characterInfo, UnityEngine.Color characterColor, QUAMEBEX.PlayerIndex playerIndex) {
        hasBroadcastFinished = false;
        SIGPlayer player = GameState.shared.PlayerForIndex(playerIndex);
        this.characterInfo = characterInfo;
        isOnscreen = false;
        base.gameObject.SetActive(true);
        rectTransform.position = hidePosition;
        finishedIndicator.SetActive(false);
        // If the player at this index is not local, the skip prompt shows the first local human
        // player's controls instead.
        skipLabel.SetPlayerIndex(player.type != QUAMEBEX.SIGPlayerType.Local ? GameState.shared.FirstLocalHumanPlayerIndex() : playerIndex, false);
        // With no character, the previous title, mug image and voice stay as they were.
        if (characterInfo != null) {
            title.text = characterInfo.Title().ToUpper();
            title.color = characterColor;
            title.GetComponent<UnityEngine.UI.Shadow>().effectColor = new UnityEngine.Color(characterColor.r, characterColor.g, characterColor.b, Constants.TEXT_SHADOW_ALPHA);
            // mugImages is indexed by player index, so it needs an entry for every index passed
            // in.
            mug.sprite = characterInfo.mugImages[(int)playerIndex];
            typedText.blipSound = characterInfo.voiceSound;
        }
        base.StartCoroutine(ShowCoroutine());
    }
    public bool IsComplete() {
        if (typedText == null) {
            return false;
        }
        return typedText.done;
    }
    public void Hide() {
        if (!isOnscreen || !base.gameObject.activeSelf) {
            return;
        }
        if (IsHiding()) {
            return;
        }
        base.StartCoroutine(HideCoroutine());
    }
    public bool IsHiding() {
        return hidingTween != null && DG.Tweening.TweenExtensions.IsActive(hidingTween);
    }
    public void Finish(bool indicate = false) {
        typedText.Finish();
        if (indicate) {
            base.StartCoroutine("IndicateFinishedCoroutine");
        }
    }
    private System.Collections.IEnumerator IndicateFinishedCoroutine() {
        finishedIndicator.SetActive(true);
        yield return new UnityEngine.WaitForSeconds(0.5f);
        finishedIndicator.SetActive(false);
    }
    private System.Collections.IEnumerator ShowCoroutine() {
        text.text = string.Empty;
        AudioManager.Play(appearAudio, null, 1f);
        DG.Tweening.TweenSettingsExtensions.SetEase<DG.Tweening.Tweener>(DG.Tweening.TweenSettingsExtensions.SetRelative<DG.Tweening.Tweener>(DG.Tweening.ShortcutExtensions.DOMove(rectTransform, showPosition, transitionTime, false), false), DG.Tweening.Ease.OutCubic);
        yield return transitionTimeWait;
        isOnscreen = true;
        TypedText typedText = text.GetComponent<TypedText>();
        // When no character is set, typing uses defaultTypeAudio.
        typedText.Type(LocaleManager.GetInsult(), characterInfo == null ? defaultTypeAudio : characterInfo.voiceSound);
        // Polls each frame until typing is done; Finish can end the typing early.
        while (!typedText.done) {
            yield return null;
        }
        yield return timeOnScreenWait;
        if (!hasBroadcastFinished) {
            EventManager.shared.TriggerEvent(Notifications.CharacterDialogCompleteEvent);
            hasBroadcastFinished = true;
        }
    }
    private System.Collections.IEnumerator HideCoroutine() {
        hidingTween = DG.Tweening.TweenSettingsExtensions.SetEase<DG.Tweening.Tweener>(DG.Tweening.TweenSettingsExtensions.SetRelative<DG.Tweening.Tweener>(DG.Tweening.ShortcutExtensions.DOMove(rectTransform, hidePosition, transitionTime, false), false), DG.Tweening.Ease.InCubic);
        yield return transitionTimeWait;
        isOnscreen = false;
        base.gameObject.SetActive(false);
    }
}
