/*
 * Three-stage teleport ability built around one networked TeleportTarget per owner, which the
 * server creates, spawns deactivated and shows or hides by RPC. GetStage picks the action: with no
 * active target the next activation places one a step ahead; with an active target and a live shot
 * of the owner's it sends the shot to the target; otherwise it sends the owner there. With
 * shotsMoveTarget, and after the owner's own teleport, the target is then placed where the shot or
 * owner started, swapping the two positions.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TeleportAbility : BaseAbility
{
    public TeleportTarget target;
    public bool keepDroppingTeleporter;
    public bool shotsMoveTarget;
    [Header("Specifics")]
    public float delayTime = 0.5f;
    public float teleportationTime = 1.0f;
    public float projectileVelocityMultiplier = 0.5f;
    private WaitForSeconds delayTimeWait;
    private WaitForSeconds teleportationTimeWait;
    private WaitForSeconds delayAndTeleportWait;
    private TeleportTarget targetInstance;

    /// <summary>
    /// Layer names whose colliders at a spot make it unusable for a target or an arrival.
    /// </summary>
    string[] blockingLayers =
    {
        "Props",
        "Tiles",
        "Holes",
        "Players"
    };

    public override void Awake()
    {
        base.Awake();

        delayTimeWait = new WaitForSeconds(delayTime);
        teleportationTimeWait = new WaitForSeconds(teleportationTime);
        // Cached once from the current times; with the defaults 0.5 and 1.0 this wait is 1.5 s,
        // the same duration handed to the projectile's Teleport.
        delayAndTeleportWait = new WaitForSeconds(delayTime + teleportationTime);
        EventManager.shared.StartListening(this, Notifications.CarrierPickedUpEvent, CarrierPickedUpEvent);
        EventManager.shared.StartListening(this, Notifications.PlayerKilledEvent, PlayerKilledEvent);
        EventManager.shared.StartListening(this, Notifications.TeleportTargetCreatedEvent, TeleportTargetCreatedEvent);
        EventManager.shared.StartListening(this, Notifications.RoundCountdownStartedEvent, RoundCountdownStartedEvent);
    }

    void CreatePortalIfNeeded()
    {
        if(!NetManager.shared.IsServer() || targetInstance != null)
        {
            return;
        }

        targetInstance = Instantiate(target).GetComponent<TeleportTarget>();
        targetInstance.NetworkplayerIndex = owner.playerIndex;
        targetInstance.NetworkstartDeactivated = true;

        NetManager.shared.SpawnGameObject(targetInstance.gameObject);
    }

    void OnDestroy()
    {
        StopAllCoroutines();

        if(targetInstance != null)
        {
            effectSpawner.Spawn("dust", targetInstance.transform.position);
            NetManager.shared.DestroyGameObject(targetInstance.gameObject);
        }
    }
 
    void RoundCountdownStartedEvent(Hashtable data)
    {
        CreatePortalIfNeeded();
    }

    void TeleportTargetCreatedEvent(Hashtable data)
    {
        TeleportTarget target = (TeleportTarget)data["teleportTarget"];

        if(target.owner == owner)
        {
            targetInstance = target;
        }
    }

    void CarrierPickedUpEvent(Hashtable data)
    {
        if(owner == (PlayerController)data["playerController"])
        {
            DisableTarget();
        }
    }

    public void PlayerKilledEvent(Hashtable data)
    {
        if(owner == (PlayerController)data["playerController"])
        {
            // Stopping coroutines cancels any teleport still waiting, so a dead owner is not moved
            // or given a new target.
            StopAllCoroutines();
            DisableTarget();
        }
    }

    Projectile ActiveProjectile()
    {
        Projectile projectile = null;

        // find projectiles owned by us
        Projectile[] activeProjectiles = Tools.ProjectilesForPlayer(owner).Where(p => !p.wasTeleported).ToArray();

        // Only the first untouched projectile is tried; if it is outside the map the result is
        // null even when another one is inside.
        if(activeProjectiles.Length > 0 && CommonSceneController.shared.mapInformation.InsideMap(activeProjectiles.First().transform.position))
        {
            projectile = activeProjectiles.First();
        }

        return projectile;
    }

    public override int GetStage()
    {
        CreatePortalIfNeeded();

        if(targetInstance == null || !targetInstance.gameObject.activeSelf)
        {
            return 0;
        }
        else if(ActiveProjectile() != null)
        {
            return 1;
        }
        else
        {
            return 2;
        }
    }

    protected override bool OnActivate(int abilityStage)
    {
        owner.Freeze(true);

        switch(abilityStage)
        {
            case 0: MarkTargetLocation(abilityLocation.Round() + abilityDirection); break;
            case 1:
                Projectile activeProjectile = ActiveProjectile();

                // Each teleport stage cancels a running one first, so only the latest request
                // completes.
                StopAllCoroutines();
                StartCoroutine("TeleportProjectile", activeProjectile);
                break;
            case 2:
                StopAllCoroutines();
                StartCoroutine("TeleportToTarget");
                break;
        }

        return true;
    }

    bool Blocked(Vector3 location, bool checkPortals = false)
    {
        bool blocked = false;

        // Any collider on a blocking layer, or a spot the map keeps clear, blocks; portals and
        // powerups block within half a unit.
        if(Tools.CollidersAtPosition(location, blockingLayers).Length > 0 ||
            CommonSceneController.shared.mapInformation.KeepClear(location))
        {
            blocked = true;
        }

        // Portals and teleporter tiles are checked only when placing a target, so a new target
        // never lands on top of another.
        if(checkPortals)
        {
            List<Component> potentialBlockers = new List<Component>(DataManager.shared.ObjectsOfType<TeleportTarget>().Cast<Component>());
            potentialBlockers.AddRange(DataManager.shared.ObjectsOfType<Tile_Teleporter>().ToList().Cast<Component>());

            for(int i = 0; i < potentialBlockers.Count; i++)
            {
                if(Vector3.Distance(potentialBlockers[i].gameObject.transform.position, location) < 0.5f)
                {
                    blocked = true;
                    break;
                }
            }
        }

        List<Powerup> powerups = DataManager.shared.ObjectsOfType<Powerup>();

        for(int i = 0; i < powerups.Count; i++)
        {
            if(Vector3.Distance(powerups[i].gameObject.transform.position, location) < 0.5f)
            {
                blocked = true;
                break;
            }
        }

        return blocked;
    }

    void MarkTargetLocation(Vector3 targetLocation)
    {
        if(Blocked(targetLocation, true))
        {
            DropErrorMarker(targetLocation, DataManager.ColorForPlayerIndex(owner.playerIndex));
            return;
        }

        // Unless keepDroppingTeleporter is set, the old target is hidden with a dust puff before
        // the new one appears.
        if(!keepDroppingTeleporter)
        {
            DisableTarget();
        }

        if(NetManager.shared.IsServer())
        {
            targetInstance.CallRpcSetActive(true, targetLocation);
        }

        effectSpawner.Spawn("dust");
        AudioManager.Play(activationAudio, targetLocation);
    }

    IEnumerator TeleportProjectile(Projectile projectile)
    {
        Vector3 projectileLocation = projectile.transform.position;
        projectile.Teleport(targetInstance.transform.position, (teleportationTime + delayTime), projectileVelocityMultiplier);

        // Without shotsMoveTarget the target stays put after the shot passes through.
        if(!shotsMoveTarget)
        {
            yield break;
        }

        yield return delayAndTeleportWait;

        effectSpawner.Spawn("puff", targetInstance.transform.position);
        // After the shot's whole trip the target moves to where the shot was when this stage
        // started; a blocked spot leaves only an error marker.
        MarkTargetLocation(projectileLocation);
    }

    IEnumerator TeleportToTarget()
    {
        // Portals are not checked here, as the target itself stands on the very spot being tested.
        if(Blocked(targetInstance.transform.position))
        {
            DropErrorMarker(targetInstance.transform.position, DataManager.ColorForPlayerIndex(owner.playerIndex));

            yield break;
        }

        // The owner's starting spot is saved before the delay so the target can be placed there
        // after arrival.
        Vector3 currentLocation = abilityLocation.Round();

        yield return delayTimeWait;

        // The owner moves only after delayTime and the follow-up waits the full teleportationTime,
        // so with defaults the target reappears 1.5 s after activation.
        owner.Teleport(targetInstance.transform.position, teleportationTime, false, false, false);

        yield return teleportationTimeWait;

        effectSpawner.Spawn("puff", targetInstance.transform.position);
        MarkTargetLocation(currentLocation);
    }

    void DisableTarget()
    {
        if(targetInstance == null)
        {
            return;
        }

        // The dust shows only when a visible target is hidden; the RPC keeps the target's current
        // position.
        if(targetInstance.gameObject.activeSelf)
        {
            effectSpawner.Spawn("dust", targetInstance.transform.position);
        }

        if(NetManager.shared.IsServer())
        {
            targetInstance.CallRpcSetActive(false, targetInstance.transform.position);
        }
    }

    protected override void OnDeactivate()
    {
    }

    public override void UpdateBotSettings()
    {
        base.UpdateBotSettings();

        if(botSettings.dangerVector != Vector2.zero)
        {
            botSettings.shouldActivateAbility = true;
        }
        else if(botSettings.friendlyProjectileActive && Random.value < 0.5f)
        {
            botSettings.shouldActivateAbility = true;
        }
    }
}
