/*
 * Adds shotHealthBoost to the activator's boost, capped at maxShotHealthBoost.
 */
using UnityEngine;

public class Powerup_PowerShot : Powerup
{
    public int shotHealthBoost = 1;
    public int maxShotHealthBoost = 2;

    protected override void OnActivate(PlayerController activator)
    {
        maxedOut = (activator.powerups.shotHealthBoost >= maxShotHealthBoost);

        // With the defaults 1 and 2, a boost of 0 becomes 1 and then 2. A third pickup stays at 2
        // and shows maxed.
        activator.powerups.shotHealthBoost += shotHealthBoost;
        if (activator.powerups.shotHealthBoost > maxShotHealthBoost) {
            activator.powerups.shotHealthBoost = maxShotHealthBoost;
        }
    }
}
