/*
 * Melee ability that keeps one networked Slash object per owner, created on the server and spawned
 * deactivated, then moved, aimed and shown for slashHitboxTime on each activation. Notifications
 * link the Slash to its owner, reset its power on respawn, lower it for each projectile the owner
 * fires and, with slashAgainOnPlayer, queue one follow-up slash after a hit on a player. A charged
 * Slash can leave a networked trail and adds one to ShotHealthBoost.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;

public class SlashAbility : BaseAbility
{
    [Header("Specifics")]
    public Slash slash;
    public float slashHitboxTime = 0.35f;
    public float slashAgainTime = 0.1f;
    public GameObject trailObject;
    public bool createsTrail;
    public bool slashAgainOnPlayer;
    private Slash slashInstance;
    private bool slashingAgain;
    private WaitForSeconds slashAgainWait;
    private WaitForSeconds slashAgainDeactivateWait;
    private float baseAbilityTime;

    public override void Awake()
    {
        base.Awake();

        baseAbilityTime = abilityTime;

        // The waits are built once from the current times, so changing slashAgainTime or
        // slashHitboxTime after Awake does not affect them.
        slashAgainWait = new WaitForSeconds(slashAgainTime);
        slashAgainDeactivateWait = new WaitForSeconds(slashHitboxTime);
        EventManager.shared.StartListening(this, Notifications.SlashCreatedEvent, SlashCreatedEvent);
        EventManager.shared.StartListening(this, Notifications.SlashCompleteEvent, SlashCompleteEvent);
        EventManager.shared.StartListening(this, Notifications.RoundCountdownStartedEvent, RoundCountdownStartedEvent);
        EventManager.shared.StartListening(this, Notifications.PlayerSpawnedEvent, PlayerSpawnedEvent);
        EventManager.shared.StartListening(this, Notifications.ProjectileCreatedEvent, ProjectileCreatedEvent);
    }

    void RoundCountdownStartedEvent(Hashtable data)
    {
        CreateSlashIfNeeded();
    }

    void PlayerSpawnedEvent(Hashtable data)
    {
        if((PlayerController)data["playerController"] == owner && slashInstance != null)
        {
            slashInstance.SetPower(0);
        }
    }

    void ProjectileCreatedEvent(Hashtable data)
    {
        if(((Projectile)data["projectile"]).owner == owner && slashInstance != null)
        {
            slashInstance.SetPower(slashInstance.powerLevel - 1, true);
        }
    }

    void SlashCreatedEvent(Hashtable data)
    {
        Slash slash = (Slash)data["slash"];

        if(slash.owner == owner)
        {
            slashInstance = slash;
        }
    }

    void SlashCompleteEvent(Hashtable data)
    {
        Slash slash = (Slash)data["slash"];

        if(slash.owner == owner && slashAgainOnPlayer)
        {
            // slashingAgain is true while the latest activation had a stage above 0, so a repeat
            // slash that hits a player takes the else branch instead of chaining another.
            if(slash.didHitPlayer && !slashingAgain)
            {
                StartCoroutine("SlashAgainCoroutine");
            }
            else
            {
                // Restores abilityTime to the value read in Awake.
                abilityTime = baseAbilityTime;
            }
        }
    }

    IEnumerator SlashAgainCoroutine()
    {
        yield return slashAgainWait;

        Deactivate();

        yield return null;

        // If the ability cannot activate at this point the follow-up is dropped.
        if(CanActivate(true))
        {
            owner.DoActivateAbility(abilityDirection, abilityLocation, 1);

            yield return slashAgainDeactivateWait;

            Deactivate();
        }
    }

    void CreateSlashIfNeeded()
    {
        // Only the server creates the Slash; other instances pick up their reference through
        // SlashCreatedEvent when the owner matches.
        if(!NetManager.shared.IsServer() || slashInstance != null)
        {
            return;
        }

        slashInstance = Instantiate(slash).GetComponent<Slash>();
        slashInstance.NetworkplayerIndex = owner.playerIndex;
        slashInstance.NetworkstartDeactivated = true;

        NetworkServer.Spawn(slashInstance.gameObject);
    }

    void CreateTrail()
    {
        SlashTrail trail = Instantiate(trailObject, abilityLocation + abilityDirection, Quaternion.identity).GetComponent<SlashTrail>();
        trail.NetworkplayerIndex = owner.playerIndex;
        trail.Networkdirection = abilityDirection;

        NetworkServer.Spawn(trail.gameObject);
    }

    public override int ShotHealthBoost()
    {
        // One extra health for shots while the Slash holds any power, otherwise none.
        if(slashInstance == null || slashInstance.powerLevel == 0)
        {
            return 0;
        }
        else
        {
            return 1;
        }
    }

    public override int GetStage()
    {
        // Creating here covers a stage query that comes before any round countdown event.
        CreateSlashIfNeeded();

        return base.GetStage();
    }

    protected override bool OnActivate(int abilityStage)
    {
        slashingAgain = abilityStage > 0;
        owner.SnapToNearestTarget();
        owner.Freeze(true);
        
        effectSpawner.Spawn("dust");
        AudioManager.Play(activationAudio, abilityLocation);

        // A charged Slash spends all its power on a trail placed one direction step ahead of the
        // ability location.
        if(createsTrail && slashInstance.powerLevel > 0)
        {
            CreateTrail();
            slashInstance.SetPower(0);
        }

        slashInstance.SetDirection(abilityDirection, slashingAgain);
        slashInstance.transform.position = abilityLocation;
        slashInstance.slashTime = slashHitboxTime;
        slashInstance.gameObject.SetActive(true);

        // The hitbox is switched off slashHitboxTime seconds later, by method name through Invoke.
        Invoke("DeactivateSlash", slashHitboxTime);

        return true;
    }

    void DeactivateSlash()
    {
        slashInstance.gameObject.SetActive(false);
    }

    public override void UpdateBotSettings()
    {
        base.UpdateBotSettings();

        if(botSettings.dangerVector != Vector2.zero)
        {
            botSettings.updateDirection = true;
            // The bot aims from its own position toward the threatening projectile and slashes at
            // it.
            botSettings.direction = botSettings.dangerProjectilePosition - owner.transform.position;
            botSettings.direction.Normalize();
            botSettings.shouldActivateAbility = true;
        }
    }
}
