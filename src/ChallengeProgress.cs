/// <summary>
/// Fills one row of a challenge list for a single map and fades that row in. SetMap walks each bot
/// skill level from 1 to Constants.MAX_BOT_SKILL, asks DataManager whether the level is locked and
/// what its saved challenge data holds, and then drives that level's indicators, labels, button and
/// container alpha. SetRowIndex applies alternating row shading and restarts a staggered reveal
/// coroutine, so rows indexed in sequence appear one after another. Awake captures the background's
/// original color, which SetRowIndex uses as the base for its shading, so Awake has to run before
/// SetRowIndex.
/// </summary>
public class ChallengeProgress : UnityEngine.MonoBehaviour {
    public AudioEvent revealAudio;
    public UnityEngine.CanvasGroup canvasGroup;
    public UnityEngine.UI.Image background;
    public UnityEngine.UI.Text mapNameLabel;
    public UnityEngine.UI.Image mapImage;
    public bool hideCompleteIfPerfect;
    public UnityEngine.UI.Image[] completedIndicators;
    public UnityEngine.UI.Image[] perfectIndicators;
    public NameValueLabel[] times;
    public NameValueLabel[] shots;
    public NameValueLabel[] attempts;
    public UnityEngine.UI.Text[] timesValues;
    public UnityEngine.UI.Text[] shotsValues;
    public UnityEngine.UI.Text[] attemptsValues;
    public UnityEngine.CanvasGroup[] skillContainers;
    public UnityEngine.UI.Image[] lockedIndicators;
    public UnityEngine.UI.Button[] difficultyButtons;
    public ContainerPanel difficultyContainer;
    /// <summary>
    /// Original background color captured in Awake; odd rows use this color blended 20% toward
    /// black.
    /// </summary>
    private UnityEngine.Color backgroundColor;
    public float animationTime = 0.25f;
    public float revealSpeed = 0.5f;
    public int revealAudioRowLimit = 5;
    private void Awake() {
        if (background != null) {
            backgroundColor = background.color;
        }
        // When the previous match settings are reused, the difficulty button for the stored bot
        // skill has its AudioPlayer skip its first play. Button index i stands for skill i + 1.
        if (GameState.shared.useLastMatchSettings) {
            {
                AudioPlayer audioPlayer;
                int i = 0;
                for (; i < difficultyButtons.Length; i++) {
                    audioPlayer = difficultyButtons[i].gameObject.GetComponent<AudioPlayer>();
                    if (audioPlayer != null && GameState.shared.mods.botSkill == i + 1) {
                        audioPlayer.skipFirstPlay = true;
                    }
                }
            }
        }
    }
    public void SetMap(MapInfo mapInfo) {
        if (mapNameLabel != null) {
            mapNameLabel.text = mapInfo.title;
        }
        if (mapImage != null) {
            mapImage.sprite = DataManager.SpriteForMap(mapInfo, true);
        }
        ChallengeData challengeData;
        string timeTaken, shotsFired, attemptsString;
        bool isLocked;
        bool hasFirstSelected = false;
        // Level index i maps to bot skill i + 1. The optional arrays are guarded by length checks,
        // but completedIndicators and perfectIndicators are indexed directly, so each needs at
        // least MAX_BOT_SKILL entries.
        for (int i = 0; i < Constants.MAX_BOT_SKILL; i++) {
            isLocked = DataManager.shared.ChallengeLockedForMap(i + 1, mapInfo);
            if (lockedIndicators.Length > i) {
                lockedIndicators[i].gameObject.SetActive(isLocked);
            }
            if (difficultyButtons.Length > i) {
                difficultyButtons[i].interactable = !isLocked;
                // The first unlocked level's button becomes the container's first selection. If
                // every level is locked, firstSelected keeps its previous value.
                if (difficultyContainer != null && !isLocked && !hasFirstSelected) {
                    difficultyContainer.firstSelected = difficultyButtons[i].gameObject;
                    hasFirstSelected = true;
                }
            }
            challengeData = DataManager.shared.ChallengeDataForMap(mapInfo, i + 1);
            // The completed mark shows only for unlocked, completed levels. When
            // hideCompleteIfPerfect is set, it is suppressed for perfect runs so the perfect mark
            // shows alone.
            completedIndicators[i].gameObject.SetActive(!isLocked && challengeData.isComplete && (!hideCompleteIfPerfect || !challengeData.perfect));
            perfectIndicators[i].gameObject.SetActive(!isLocked && challengeData.perfect);
            // Any running tween on the indicator is killed before it is reset to clear, so
            // repeated SetMap calls restart the fade to white instead of stacking tweens.
            DG.Tweening.DOTween.Kill(completedIndicators[i], false);
            completedIndicators[i].color = UnityEngine.Color.clear;
            DG.Tweening.ShortcutExtensions46.DOColor(completedIndicators[i], UnityEngine.Color.white, animationTime);
            timeTaken = challengeData.TimeTaken();
            if (times.Length > i) {
                times[i].SetNameValue(LocaleManager.Value("ui", "fastestTime", false), timeTaken, false);
            }
            if (timesValues.Length > i) {
                timesValues[i].text = timeTaken;
            }
            shotsFired = challengeData.ShotsFired();
            if (shots.Length > i) {
                shots[i].SetNameValue(LocaleManager.Value("ui", "fewestShots", false), shotsFired, false);
            }
            if (shotsValues.Length > i) {
                shotsValues[i].text = shotsFired;
            }
            attemptsString = challengeData.AttemptsString();
            if (attempts.Length > i) {
                attempts[i].SetNameValue(LocaleManager.Value("ui", "attempts", false), attemptsString, false);
            }
            if (attemptsValues.Length > i) {
                attemptsValues[i].text = attemptsString;
            }
            if (skillContainers.Length > i) {
                // Levels that are locked or not yet completed are dimmed to quarter opacity.
                skillContainers[i].alpha = !isLocked && challengeData.isComplete ? 1f : 0.25f;
            }
        }
    }
    public void SetRowIndex(int rowIndex) {
        // Rows 0, 2 and 4 keep the original color; rows 1 and 3 use it blended 20% toward black.
        background.color = rowIndex % 2 == 0 ? backgroundColor : UnityEngine.Color.Lerp(backgroundColor, UnityEngine.Color.black, 0.2f);
        DG.Tweening.DOTween.Kill(canvasGroup, false);
        // Stopping the earlier coroutine and canvas fade lets a row be re-indexed without an older
        // reveal finishing late.
        base.StopAllCoroutines();
        base.StartCoroutine(Animate(rowIndex));
    }
    private System.Collections.IEnumerator Animate(int rowIndex) {
        canvasGroup.alpha = 0f;
        // The delay grows linearly with the row: with revealSpeed 0.5, row 3 waits 3 × 0.25 = 0.75
        // s before fading in over 0.5 s.
        yield return new UnityEngine.WaitForSeconds(rowIndex * (revealSpeed / 2f));
        // Only the first rows play the reveal sound, and each row is quieter than the one before.
        // With a limit of 5, row 0 plays at volume 1, row 4 at 0.2 and row 5 at 0, and later rows
        // play nothing.
        if (rowIndex <= revealAudioRowLimit) {
            AudioManager.Play(revealAudio, UnityEngine.Vector3.zero, 1f - rowIndex / (float)revealAudioRowLimit);
        }
        DG.Tweening.TweenSettingsExtensions.SetEase<DG.Tweening.Tweener>(DG.Tweening.ShortcutExtensions46.DOFade(canvasGroup, 1f, revealSpeed), DG.Tweening.Ease.OutCubic);
    }
}
