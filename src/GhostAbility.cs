/*
 * Lets a player drop a networked ghost copy of themselves and remove it with a second press. The
 * ability's stage is not stored: it comes from whether a GhostPlayer with the same owner exists in
 * DataManager. Stage 0 spawns a ghost and stage 1 deactivates the ability and removes it.
 * Listeners registered in Awake also remove or kill the ghost when the owner picks up the carrier
 * or is killed, or when the round ends or the map resets. Spawning and removal run only on the
 * server.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class GhostAbility : BaseAbility
{
    #region Properties, Fields, Delegates

    [Header("Specifics")]
    public GameObject ghostPlayerPrefab;
    GhostPlayer ghostPlayer;
    #endregion


    public override void Awake()
    {
        base.Awake();
        EventManager.shared.StartListening(this, Notifications.CarrierPickedUpEvent, CarrierPickedUpEvent);
        EventManager.shared.StartListening(this, Notifications.PlayerKilledEvent, PlayerKilledEvent);
        // Round-over and map-reset share one handler, so a ghost is cleared in both cases.
        EventManager.shared.StartListening(this, Notifications.RoundOverEvent, MapResetEvent);
        EventManager.shared.StartListening(this, Notifications.MapResetEvent, MapResetEvent);
    }

    public override void Start()
    {
        base.Start();
    }

    public override int GetStage()
    {
        // The stage is recomputed from the world on each call, so it follows the ghost's lifetime
        // even when the ghost dies for other reasons.
        return GetGhostPlayer() != null ? 1 : 0;
    }

    protected override bool SpamForStage(int abilityStage)
    {
        // Returns true only for stage 1, when a ghost already exists.
        return abilityStage == 1;
    }

    #region Tools

    public override bool CanActivate(bool needsToBeInactive)
    {
        // Whatever the caller passes, the base check runs with false, so an already active ability
        // is not refused on that ground.
        return base.CanActivate(false);
    }

    protected override bool OnActivate(int abilityStage)
    {
        switch (abilityStage)
        {
            case 0: DropGhostPlayer(); break;
            case 1: Cleanup(); break;
        }

        return true;
    }

    void Cleanup()
    {
        Deactivate();
        RemoveGhostPlayer();
    }

    void CarrierPickedUpEvent(System.Collections.Hashtable data)
    {
        // Only events about this ability's owner remove the ghost.
        if (owner == (PlayerController)data["playerController"])
            RemoveGhostPlayer();
    }

    void PlayerKilledEvent(System.Collections.Hashtable data)
    {
        if (owner == (PlayerController)data["playerController"])
        {
            // Refreshes the cached field from a fresh lookup, since the ghost may have changed
            // since the last call.
            ghostPlayer = GetGhostPlayer();

            if (ghostPlayer != null)
                ghostPlayer.Die(true);
        }
    }

    void MapResetEvent(System.Collections.Hashtable data)
    {
        RemoveGhostPlayer();
    }

    GhostPlayer GetGhostPlayer()
    {
        // Filters all tracked ghosts down to this owner's. If several match, only the first is
        // returned, so each caller handles at most one ghost.
        GhostPlayer[] result = DataManager.shared.ObjectsOfType<GhostPlayer>().Where(gp => gp.owner == owner).ToArray();

        return result.Length == 0 ? null : result[0];
    }

    #endregion


    #region Net

    void DropGhostPlayer()
    {
        if (NetManager.shared.IsServer())
        {
            GameObject ghost = Instantiate(ghostPlayerPrefab,
                                           abilityLocation.Round(),
                                           Quaternion.identity);

            // Owner index and direction are set before NetworkServer.Spawn, so they are in place
            // when the object is spawned on clients.
            ghost.GetComponent<GhostPlayer>().NetInit(owner.playerIndex, abilityDirection);
            NetworkServer.Spawn(ghost);
        }
    }

    void RemoveGhostPlayer()
    {
        if (!NetManager.shared.IsServer())
            return;

        ghostPlayer = GetGhostPlayer();

        if (ghostPlayer != null)
        {
            // If the owner fired within defaultShowTime, the ghost gets Interrupted(false, true).
            // Otherwise it gets Interrupted() only if the owner is visible. Either way it then
            // dies. Example: lastFireTime 9.5, time 10, defaultShowTime 1 gives 0.5 < 1, so the
            // first branch runs.
            if (Time.time - owner.weapon.lastFireTime < owner.defaultShowTime)
                ghostPlayer.Interrupted(false, true);
            else if (owner.Visible(true))
                ghostPlayer.Interrupted();

            ghostPlayer.Die();
        }
    }

    #endregion


    #region Bot

    public override void UpdateBotSettings()
    {
        base.UpdateBotSettings();
    }

    #endregion
}
