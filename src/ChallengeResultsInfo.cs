/// <summary>
/// Shows the outcome of a finished challenge next to the previous best. UpdateUI first blanks the
/// labels, hides the current-run indicators and shows only the old record's complete and perfect
/// marks. It then starts a coroutine that waits animationDelay, types out the difficulty and the
/// success or failure text, and fills in the current and best time and shot values. A perfect run
/// also gets a delayed fade, shrink and shake on its indicator.
/// </summary>
public class ChallengeResultsInfo : UnityEngine.MonoBehaviour {
    public UnityEngine.UI.Text difficultyLabel;
    public UnityEngine.UI.Text resultLabel;
    public UnityEngine.UI.Image completedIndicator_current;
    public UnityEngine.UI.Image perfectIndicator_current;
    public UnityEngine.UI.Text perfectLabel_current;
    public UnityEngine.CanvasGroup perfectIndicator_current_canvasGroup;
    public NameValueLabel timeLabel_current;
    public NameValueLabel shotsLabel_current;
    public UnityEngine.UI.Image completedIndicator_best;
    public UnityEngine.UI.Image perfectIndicator_best;
    public NameValueLabel timeLabel_best;
    public NameValueLabel shotsLabel_best;
    public float animationDelay = 1.5f;
    public void UpdateUI(ChallengeData oldChallengeData, ChallengeData newChallengeData) {
        // Labels are cleared at once so nothing from an earlier result shows during the delay. The
        // best values also stay blank until after the wait.
        difficultyLabel.text = string.Empty;
        resultLabel.text = string.Empty;
        completedIndicator_current.gameObject.SetActive(false);
        perfectIndicator_current.gameObject.SetActive(false);
        perfectLabel_current.gameObject.SetActive(false);
        timeLabel_current.SetNameValue(LocaleManager.Value("ui", "currentTime", false), string.Empty, false);
        shotsLabel_current.SetNameValue(LocaleManager.Value("ui", "currentShots", false), string.Empty, false);
        completedIndicator_best.gameObject.SetActive(oldChallengeData.isComplete);
        perfectIndicator_best.gameObject.SetActive(oldChallengeData.perfect);
        timeLabel_best.SetNameValue(LocaleManager.Value("ui", "fastestTime", false), string.Empty, false);
        shotsLabel_best.SetNameValue(LocaleManager.Value("ui", "fewestShots", false), string.Empty, false);
        // The reveal runs as a coroutine on this component, so deactivating the object before
        // animationDelay elapses leaves the blanked state in place.
        base.StartCoroutine(AnimateCoroutine(oldChallengeData, newChallengeData));
    }
    private System.Collections.IEnumerator AnimateCoroutine(ChallengeData oldChallengeData, ChallengeData newChallengeData) {
        yield return new UnityEngine.WaitForSeconds(animationDelay);
        // The difficulty text uses the bot skill from GameState's current mods, not anything in
        // the challenge data passed in.
        string difficultyString = string.Format(LocaleManager.Value("ui", "challengeDifficulty", false), DataManager.shared.TitleForBotSkill(GameState.shared.mods.botSkill)).ToUpper();
        difficultyLabel.GetComponent<TypedText>().Type(difficultyString, null);
        // Success or failure depends only on whether the new run is complete.
        string resultString = newChallengeData.isComplete ? LocaleManager.Value("ui", "challengeSuccess", false).ToUpper() : LocaleManager.Value("ui", "challengeFailure", false).ToUpper();
        resultLabel.GetComponent<TypedText>().Type(resultString, null);
        completedIndicator_current.gameObject.SetActive(newChallengeData.isComplete);
        if (newChallengeData.isComplete) {
            // An AchievementProgress component is required on the same object; its coroutine is
            // started by name.
            this.GetComponent<AchievementProgress>().StartCoroutine("JustEarnedAnimation");
        }
        if (newChallengeData.perfect) {
            perfectIndicator_current.gameObject.SetActive(true);
            perfectLabel_current.gameObject.SetActive(true);
            AnimatePerfectIndicator();
        }
        timeLabel_current.SetNameValue(LocaleManager.Value("ui", "currentTime", false), newChallengeData.TimeTaken(), true);
        shotsLabel_current.SetNameValue(LocaleManager.Value("ui", "currentShots", false), newChallengeData.ShotsFired(), true);
        // The best column shows the old data, which is the record as it stood before this run.
        timeLabel_best.SetNameValue(LocaleManager.Value("ui", "fastestTime", false), oldChallengeData.TimeTaken(), true);
        shotsLabel_best.SetNameValue(LocaleManager.Value("ui", "fewestShots", false), oldChallengeData.ShotsFired(), true);
    }
    private void AnimatePerfectIndicator() {
        float duration = 0.25f;
        float delay = 2f;
        perfectIndicator_current_canvasGroup.alpha = 0f;
        // Timeline with duration 0.25 and delay 2: the fade up from 0 and the scale from 3 down to
        // 1 run from 2 s to 2.25 s, and the shake starts at 2.25 s, once the indicator has landed.
        // All of these times count from this call, which comes after animationDelay.
        DG.Tweening.TweenSettingsExtensions.SetDelay<DG.Tweening.Tweener>(DG.Tweening.ShortcutExtensions46.DOFade(perfectIndicator_current_canvasGroup, 1f, duration), delay);
        perfectIndicator_current.transform.localScale = UnityEngine.Vector3.one * 3f;
        DG.Tweening.TweenSettingsExtensions.SetDelay<DG.Tweening.Tweener>(DG.Tweening.ShortcutExtensions.DOScale(perfectIndicator_current.transform, UnityEngine.Vector3.one, duration), delay);
        DG.Tweening.TweenSettingsExtensions.SetDelay<DG.Tweening.Tweener>(DG.Tweening.ShortcutExtensions.DOShakePosition(perfectIndicator_current.transform, 1f, 1f, 10, 90f, false, true), delay + duration);
    }
}
