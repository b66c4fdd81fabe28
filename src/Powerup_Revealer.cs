/*
 * Spawns one revealerObject at the pickup for each live player other than the activator, and sets
 * that player as its target.
 */
using UnityEngine;

public class Powerup_Revealer : Powerup
{
    public Revealer revealerObject;

    private PlayerController activator;

    protected override void OnActivate(PlayerController newActivator)
    {
        activator = newActivator;
        // maxedOut is never set in this class, so this pickup always shows its title.
        PlayerController[] players = GameState.shared.LivePlayers(false, false);
        for (int i = 0; i < players.Length; ++i) {
            if (activator == players[i]) { continue; }
            Revealer revealer = Instantiate(revealerObject);
            revealer.transform.position = transform.position;
            revealer.SetTarget(players[i]);
        }
    }
}
