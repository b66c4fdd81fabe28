/*
 * Shows a message in messageLabel, then after screenTime seconds fades the canvas group out over
 * half a second and destroys this object.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TimeWarning : MonoBehaviour
{
    public Text messageLabel;
    public CanvasGroup canvasGroup;
    public float screenTime = 2f;

    public void Show(string message)
    {
        messageLabel.text = message;
        Invoke("Hide", screenTime);
    }

    void Hide()
    {
        canvasGroup.DOFade(0f, 0.5f).OnComplete(() => {
            Destroy(gameObject);
        });
    }
}
