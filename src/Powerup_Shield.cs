/*
 * Adds shieldBonus health unless that would pass initial health plus maxShieldBonus.
 */
using UnityEngine;

public class Powerup_Shield : Powerup
{
    public int shieldBonus = 1;
    public int maxShieldBonus = 1;

    protected override void OnActivate(PlayerController activator)
    {
        Mortality mortality = activator.mortality;
        if (mortality == null) { return; }

        maxedOut = false;

        // With both bonuses at 1 and an initial health of 3, health 3 rises to 4. At 4, the sum 5
        // exceeds 4, so the pickup counts as maxed.
        if (mortality.health + shieldBonus <= mortality.initialHealth + maxShieldBonus) {
            mortality.ModifyHealth(shieldBonus);
        } else {
            maxedOut = true;
        }
    }
}
