/*
 * Multiplies the activator's run velocity by runVelocityMultiplier, capped at
 * maxRunVelocityMultiplier.
 */
using UnityEngine;

public class Powerup_RunVelocity : Powerup
{
    public float runVelocityMultiplier = 2f;
    public float maxRunVelocityMultiplier = 2f;

    protected override void OnActivate(PlayerController activator)
    {
        maxedOut = (activator.powerups.runVelocity >= maxRunVelocityMultiplier);

        // With both defaults at 2, a value of 1 doubles to 2. Any later pickup is capped at 2 and
        // shows maxed.
        activator.powerups.runVelocity *= runVelocityMultiplier;
        if (activator.powerups.runVelocity > maxRunVelocityMultiplier) {
            activator.powerups.runVelocity = maxRunVelocityMultiplier;
        }
    }
}
