/*
 * Turns on the activator's diagonal flag, and counts as maxed when the flag was already on.
 */
using UnityEngine;

public class Powerup_Diagonal : Powerup
{
    protected override void OnActivate(PlayerController activator)
    {
        const bool value = true;
        maxedOut = (activator.powerups.diagonal == value);
        activator.powerups.diagonal = value;
    }
}
