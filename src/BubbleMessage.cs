/*
 * Shows a bubble message typed out by a child TypedText. After screenTime seconds it fades out
 * with a stepped 10 fps ease and then destroys the bubble.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

public class BubbleMessage : MonoBehaviour {

  public Text messageLabel;
  public CanvasGroup canvasGroup;

  public void Show (string newText, float screenTime) {
    // Clear the label before setting it
    messageLabel.text = string.Empty;
    gameObject.SetActive(true);
    GetComponentInChildren<TypedText>().Type(newText);

    Invoke("Hide", screenTime);
  }

  public void Hide () {
    canvasGroup.DOFade(0, 0.5f).SetEase(EaseFactory.StopMotion(10, Ease.Linear))
      .OnComplete(() => {
        Destroy(gameObject);
      });
  }
}
