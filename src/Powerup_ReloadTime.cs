/*
 * Multiplies the activator's reload time by reloadTimeMultiplier, never going below the minimum.
 */
using UnityEngine;

public class Powerup_ReloadTime : Powerup
{
    public float reloadTimeMultiplier = 0.5f;
    public float minReloadTimeMultiplier = 0.25f;

    protected override void OnActivate(PlayerController activator)
    {
        maxedOut = (activator.powerups.reloadTime <= minReloadTimeMultiplier);

        // With the defaults 0.5 and 0.25, a value of 1 becomes 0.5 and then 0.25. Later pickups
        // stay at 0.25 and count as maxed.
        activator.powerups.reloadTime *= reloadTimeMultiplier;
        if (activator.powerups.reloadTime < minReloadTimeMultiplier) {
            activator.powerups.reloadTime = minReloadTimeMultiplier;
        }
    }
}
