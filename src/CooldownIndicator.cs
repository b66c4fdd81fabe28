using UnityEngine;
using QUAMEBEX;

/// <summary>
/// Displays the ability recharge remaining as a progress bar.
/// </summary>
public class CooldownIndicator : MonoBehaviour {
    // Cached references.
    public GameObject progressBar;
    public SpriteRenderer barBG;
    public SpriteRenderer bar;
    public SpriteRenderer icon;
    private PlayerController owner;

    // State properties.
    private float percentage;
    private Color barColor;
    private Color invisibleBarColor;
    private Vector3 scale;
    public float hiddenTimeThreshold = 0.5f;

    /// <summary>
    /// Unity Method.
    /// </summary>
    private void Start() {
        this.percentage = 0;
        this.scale = Vector3.one;

        this.SetOwner(this.gameObject.GetComponentInParent<PlayerController>());
    }

    /// <summary>
    /// Sets the owner of this indicator bar.
    /// </summary>
    /// <param name="newOwner">The new owner.</param>
    public void SetOwner(PlayerController newOwner) {
        this.owner = newOwner;

        // Without an owner there is nothing to show.
        if (this.owner == null) {
            this.gameObject.SetActive(false);
            return;
        }

        this.barColor = DataManager.ColorForPlayerIndex(owner.playerIndex);
        // Zero alpha keeps the player's hue, so the fade in Update changes only transparency and
        // the color never shifts toward black or white.
        this.invisibleBarColor = barColor.SetAlpha(0);
        this.bar.color = this.barColor;

        // If we don't have an owner or an ability, disable.
        if (this.owner == null || this.owner.ability == null || this.owner.ability.spamTime < 0) {
            this.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unity Method.
    /// </summary>
    private void Update() {
        // If we don't have an owner or an ability, do nothing.
        if (this.owner == null || this.owner.ability == null) {
            return;
        }

        // Grab the ability percentage.
        this.percentage = this.owner.ability.RechargePercentage();
        // Hidden when SpamMultiplier() times spamAdditionTime is at most hiddenTimeThreshold, e.g.
        // 2 × 0.2 = 0.4 ≤ 0.5 keeps the bar hidden.
        bool isHidden = this.owner.ability.SpamMultiplier() * this.owner.ability.spamAdditionTime <= hiddenTimeThreshold; // The ability hasn't been ready for the 'hiddenTimeThreshold'.
        // Clamped so the bar never draws wider than full or flips negative, whatever
        // RechargePercentage returns.
        this.scale.x = Mathf.Clamp(this.percentage, 0, 1);

        // Update the progress display (show white if ready to use).
        this.progressBar.transform.localScale = this.scale;

        // Shown solid only while strictly between 0 and 1 and not hidden. Otherwise it eases
        // toward clear at fadeSpeed per second, so it fades out gradually.
        this.barBG.color = this.percentage < 1 && this.percentage > 0 && !isHidden? Color.white : Color.Lerp(this.barBG.color, Color.clear, this.owner.fadeSpeed * Time.deltaTime);
        // Must follow the barBG assignment so the icon fades in step with the background.
        this.icon.color = this.barBG.color;
        this.bar.color = this.percentage < 1 && this.percentage > 0 && !isHidden? barColor : Color.Lerp(this.bar.color, this.invisibleBarColor, this.owner.fadeSpeed * Time.deltaTime);
    }
}
