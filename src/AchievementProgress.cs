/*
 * Displays one achievement as a row in a list. SetAchievement fills the labels, icon and progress
 * bar from the completion fraction, and SetRowIndex tints alternating rows and starts a staggered
 * fade-in. JustEarnedAnimation is a separate coroutine that stamps the icon in with sound, rumble
 * and vibration. Awake must run first because it captures the background color that the row tint
 * is based on. OnDisable kills the row's tweens and coroutines.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

public class AchievementProgress : MonoBehaviour {

  [Header("Components")]
  public CanvasGroup canvasGroup;
  public Image background;
  public Text titleLabel;
  public Text descriptionLabel;
  public Slider progressBar;
  public Text percentLabel;
  public Image icon;
  public Image iconOutline;
  public Rumble rumble;
  public AudioEvent revealAudio;

  [Header("Presentation")]
  public float revealSpeed = 0.5f;
  public int revealAudioRowLimit = 5;
  public Sprite defaultIcon;
  public AudioEvent stampStartAudio;
  public AudioEvent stampEndAudio;
  Achievement achievement;
  public bool complete { get; private set; }
  Color backgroundColor;
  WaitForSeconds halfSecondWait;


  void Awake () {
    complete = false;
    backgroundColor = background.color;
    halfSecondWait = new WaitForSeconds(0.5f);
  }

  void OnDisable () {
    DOTween.Kill(canvasGroup);
    DOTween.Kill(icon);
    DOTween.Kill(icon.transform);
    DOTween.Kill(iconOutline);
    DOTween.Kill(iconOutline.transform);
    StopAllCoroutines();
  }

  public void SetAchievement (Achievement achievement) {
    this.achievement = achievement;
    float percentComplete = AchievementsManager.shared.PercentComplete(achievement);
    // A fraction of 1 or more counts as complete, and only then is the icon shown.
    complete = percentComplete >= 1f;

    titleLabel.text = achievement.Title();
    descriptionLabel.text = achievement.Description();
    icon.sprite = achievement.icon;
    icon.enabled = complete;
    progressBar.value = percentComplete;
    percentLabel.text = percentComplete.ToIntPercentage() + "%";
  }

  public IEnumerator JustEarnedAnimation () {
    float scaleSize = 5f;
    icon.sprite = defaultIcon;
    iconOutline.color = Color.clear;
    iconOutline.transform.localScale = Vector3.one;

    icon.enabled = true;
    if (achievement != null) {
      icon.sprite = achievement.icon;
    }

    icon.color = Color.white.SetAlpha(0f);

    yield return halfSecondWait;
    yield return halfSecondWait;

    // The icon starts at five times its size and upside down. It shrinks and rotates to rest over
    // 0.5 s and fades in over the first 0.25 s, which matches the next half-second wait.
    icon.transform.localScale = Vector3.one * scaleSize;
    icon.transform.eulerAngles = new Vector3(0, 0, 180f);

    AudioManager.Play(stampStartAudio);
    icon.transform.DOScale(1, 0.5f).SetRelative(false).SetEase(Ease.InCubic);
    icon.transform.DORotate(Vector3.zero, 0.5f).SetRelative(false).SetEase(Ease.InCubic);
    icon.DOFade(1f, 0.25f).SetRelative(false).SetEase(Ease.InCubic);

    yield return halfSecondWait;

    AudioManager.Play(stampEndAudio);
    rumble.StartRumble();
    ControllerManager.ControllerVibrateLight();
    iconOutline.color = Color.white;
    iconOutline.transform.DOScale(scaleSize / 2f, 0.25f).SetRelative(false).SetEase(Ease.OutCubic);
    iconOutline.DOFade(0f, 0.25f).SetRelative(false).SetEase(Ease.InCubic);

    // These four waits keep the coroutine alive two more seconds, so anything yielding on it
    // pauses that long too.
    yield return halfSecondWait;
    yield return halfSecondWait;
    yield return halfSecondWait;
    yield return halfSecondWait;
  }


  public void SetRowIndex (int rowIndex) {
    // Odd rows are darkened 20% toward black. Even rows keep the color captured in Awake.
    background.color = rowIndex % 2 == 0 ? backgroundColor : Color.Lerp(backgroundColor, Color.black, 0.2f);

    DOTween.Kill(canvasGroup);
    StopAllCoroutines();
    StartCoroutine(Animate(rowIndex));
  }

  IEnumerator Animate (int rowIndex) {
    canvasGroup.alpha = 0f;

    // Each row waits half the reveal time per index, so with revealSpeed 0.5, row 4 starts after 1
    // s.
    yield return new WaitForSeconds(rowIndex * (revealSpeed / 2));

    if (rowIndex <= revealAudioRowLimit) {
      // Volume falls linearly with the index. With a limit of 5, row 0 plays at 1, row 4 at 0.2
      // and row 5 at 0.
      AudioManager.Play(revealAudio, Vector3.zero, 1f - rowIndex / ((float)revealAudioRowLimit));
    }
    canvasGroup.DOFade(1, revealSpeed).SetEase(Ease.OutCubic);
  }
}
