/*
 * Shows a large message that zooms in from triple scale and fades in, while two copies of the text
 * slide from opposite offsets onto the main label. After the screen time it fades out, kills its
 * tweens and destroys its own GameObject, so each instance serves a single Show call.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

using DG.Tweening;

public class BigMessage : MonoBehaviour {

  public Text messageLabel;
  public Text messageLabelL;
  public Text messageLabelR;
  public CanvasGroup canvasGroup;
  public Rumble rumble;
  public AudioEvent appearAudio;
  float screenTime = 1f;
  public float animationTime = 0.1f;

  public Vector3 offsetVector = new Vector3(16f, 8f, 0f);


  #region Methods
  public void Show (string newText, float newScreenTime = 1f) {
    screenTime = newScreenTime;
    messageLabel.text = newText;
    messageLabelL.text = newText;
    messageLabelR.text = newText;

    StartCoroutine("AnimateCoroutine");
  }
  #endregion


  #region Coroutines
  IEnumerator AnimateCoroutine () {
    yield return new WaitForEndOfFrame();

    canvasGroup.alpha = 0;
    transform.localScale = Vector3.one * 3f;
    messageLabelL.transform.localPosition = messageLabel.transform.localPosition - offsetVector;
    messageLabelR.transform.localPosition = messageLabel.transform.localPosition + offsetVector;

    AudioManager.Play(appearAudio);

    messageLabelL.transform.DOLocalMove(messageLabel.transform.localPosition, animationTime * 2).SetRelative(false).SetEase(Ease.OutCubic);
    messageLabelR.transform.DOLocalMove(messageLabel.transform.localPosition, animationTime * 2).SetRelative(false).SetEase(Ease.OutCubic);
    // The rumble fires when the zoom lands at normal scale.
    transform.DOScale(1, animationTime).SetRelative(false).SetEase(Ease.InSine).OnComplete(() => {
      rumble.StartRumble();
    });
    canvasGroup.DOFade(1, animationTime).SetEase(Ease.InSine);

    // The hold excludes both fades. With screenTime 1 and animationTime 0.1 it lasts 0.8 s, and
    // the object is destroyed about 0.9 s after the tweens start.
    yield return new WaitForSeconds(screenTime - animationTime - animationTime);

    canvasGroup.DOFade(0, animationTime).SetEase(Ease.InSine);

    yield return new WaitForSeconds(animationTime);

    StopAllCoroutines();
    DOTween.Kill(canvasGroup);
    DOTween.Kill(transform);
    DOTween.Kill(messageLabelL.transform);
    DOTween.Kill(messageLabelR.transform);

    canvasGroup.alpha = 0;
    transform.localScale = Vector3.one;

    Destroy(gameObject);
  }
  #endregion
}
