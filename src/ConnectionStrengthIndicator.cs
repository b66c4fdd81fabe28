public class ConnectionStrengthIndicator : UnityEngine.MonoBehaviour {
    public UnityEngine.Sprite[] connectionSprites;
    public UnityEngine.Color[] connectionColors;
    public UnityEngine.Sprite errorSprite;
    private UnityEngine.UI.Image image;
    public UnityEngine.UI.Text rttLabel;
    private int rtt;
    private int worstRtt = 400;
    public ConnectionStrengthIndicator() {
    }
    private void Awake() {
        image = base.GetComponentInChildren<UnityEngine.UI.Image>();
        base.gameObject.SetActive(NetManager.shared.IsOnline());
    }
    public void SetRtt(int newRtt) {
        DebugManager.LOG_NET("rtt: {0}", new object[]{newRtt});
        if (newRtt < 0) {
            if ((UnityEngine.Object)image != (UnityEngine.Object)null) {
                image.sprite = errorSprite;
                ((UnityEngine.UI.Graphic)image).color = UnityEngine.Color.white;
            }
            if ((UnityEngine.Object)rttLabel != (UnityEngine.Object)null) {
                rttLabel.text = string.Empty;
            }
            return;
        }
        rtt = UnityEngine.Mathf.Clamp(newRtt, 0, newRtt);
        float quality = 1f - (float)rtt / (float)worstRtt;
        int index = UnityEngine.Mathf.Clamp(UnityEngine.Mathf.RoundToInt((connectionSprites.Length - 1) * quality), 0, connectionSprites.Length - 1);
        if ((UnityEngine.Object)image != (UnityEngine.Object)null) {
            image.sprite = connectionSprites[index];
            ((UnityEngine.UI.Graphic)image).color = connectionColors[index];
        }
        if ((UnityEngine.Object)rttLabel != (UnityEngine.Object)null) {
            rttLabel.text = rtt.ToString();
            ((UnityEngine.UI.Graphic)rttLabel).color = connectionColors[index];
        }
    }
}
