/*
 * Turns on the activator's silentSteps flag, and counts as maxed when the flag was already on.
 */
using UnityEngine;

public class Powerup_SilentSteps : Powerup
{
    protected override void OnActivate(PlayerController activator)
    {
        const bool value = true;
        maxedOut = (activator.powerups.silentSteps == value);
        activator.powerups.silentSteps = value;
    }
}
