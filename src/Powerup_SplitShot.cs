/*
 * Turns on the activator's splitShot flag, and counts as maxed when the flag was already on.
 */
using UnityEngine;

public class Powerup_SplitShot : Powerup
{
    protected override void OnActivate(PlayerController activator)
    {
        const bool value = true;
        maxedOut = (activator.powerups.splitShot == value);
        activator.powerups.splitShot = value;
    }
}
