using UnityEngine;

public class Powerup_ShotVelocity : Powerup
{
    public float velocityMultiplier = 0.5f;
    public float maxVelocityMultiplier = 0.25f;

    protected override void OnActivate(PlayerController activator)
    {
        maxedOut = (activator.powerups.shotVelocity >= maxVelocityMultiplier);

        activator.powerups.shotVelocity *= velocityMultiplier;
        if (activator.powerups.shotVelocity > maxVelocityMultiplier) {
            activator.powerups.shotVelocity = maxVelocityMultiplier;
        }
    }
}
