/*
 * Multiplies the activator's shot velocity by velocityMultiplier, capped at maxVelocityMultiplier.
 */
using UnityEngine;

public class Powerup_ShotVelocity : Powerup
{
    public float velocityMultiplier = 2f;
    public float maxVelocityMultiplier = 4f;

    protected override void OnActivate(PlayerController activator)
    {
        maxedOut = (activator.powerups.shotVelocity >= maxVelocityMultiplier);

        // With the defaults 2 and 4, a value of 1 becomes 2 and then 4. Any further pickup stays
        // at 4 and counts as maxed.
        activator.powerups.shotVelocity *= velocityMultiplier;
        if (activator.powerups.shotVelocity > maxVelocityMultiplier) {
            activator.powerups.shotVelocity = maxVelocityMultiplier;
        }
    }
}
