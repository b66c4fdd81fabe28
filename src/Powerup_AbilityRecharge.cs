/*
 * Turns on the activator's abilityRecharge flag, counts as maxed if it was already on, and resets
 * the ability's spam counter.
 */
using UnityEngine;

public class Powerup_AbilityRecharge : Powerup
{
    protected override void OnActivate(PlayerController activator)
    {
        const bool value = true;
        maxedOut = (activator.powerups.abilityRecharge == value);
        activator.powerups.abilityRecharge = value;

        activator.ability.ResetSpamCounter();
    }
}
