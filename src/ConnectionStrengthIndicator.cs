/// <summary>
/// Shows network round-trip time as a sprite, a color and a number, and hides itself when the game
/// is not online. SetRtt maps latency linearly onto the sprite list: 0 gives the last entry and 400
/// or more gives the first. Negative values show the error sprite and clear the label.
/// </summary>
public class ConnectionStrengthIndicator : UnityEngine.MonoBehaviour {
    public UnityEngine.Sprite[] connectionSprites;
    public UnityEngine.Color[] connectionColors;
    public UnityEngine.Sprite errorSprite;
    private UnityEngine.UI.Image image;
    public UnityEngine.UI.Text rttLabel;
    private int rtt;
    private int worstRtt = 400;
    private void Awake() {
        image = base.GetComponentInChildren<UnityEngine.UI.Image>();
        base.gameObject.SetActive(NetManager.shared.IsOnline());
    }
    public void SetRtt(int newRtt) {
        DebugManager.LOG_NET("rtt: {0}", newRtt);
        if (newRtt < 0) {
            if (image != null) {
                image.sprite = errorSprite;
                image.color = UnityEngine.Color.white;
            }
            if (rttLabel != null) {
                rttLabel.text = string.Empty;
            }
            return;
        }
        // With 5 sprites, an rtt of 100 gives quality 0.75 and index round(4 × 0.75) = 3. An rtt
        // of 600 gives quality -0.5, which is clamped to index 0. connectionColors needs at least
        // as many entries as there are sprites.
        rtt = UnityEngine.Mathf.Clamp(newRtt, 0, newRtt);
        float quality = 1f - (float)rtt / (float)worstRtt;
        int index = UnityEngine.Mathf.Clamp(UnityEngine.Mathf.RoundToInt((connectionSprites.Length - 1) * quality), 0, connectionSprites.Length - 1);
        if (image != null) {
            image.sprite = connectionSprites[index];
            image.color = connectionColors[index];
        }
        if (rttLabel != null) {
            rttLabel.text = rtt.ToString();
            rttLabel.color = connectionColors[index];
        }
    }
}
