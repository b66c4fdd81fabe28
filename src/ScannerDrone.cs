/*
 * Drives a networked drone that patrols the map, spots players other than its owner within its
 * radii, homes in on them and explodes when it dies. RadiusTest runs on a timer started in
 * OnEnable and keeps targetedPlayers up to date. Update moves the drone on the server, picks one
 * targeted player per frame to reveal and tint, and draws a beam when locked on. ChooseNewTarget
 * plans patrol legs on the server and mirrors them to clients through RpcStartPatrolling and
 * DoStartPatrolling. Being under cover switches mainCollider off, which blanks targeting and the
 * explosion.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QUAMEBEX;

public class ScannerDrone : NetworkBehaviour
{
    public PlayerController owner { get; private set; }

    public float homingSpeed = 1f;
    public float patrolDuration = 5f, maxDistance = 5f;
    public float sightRadius = 3f, lockRadius = 2f;
    public float lifetime;
    public float detonationForce = 10000f;
    public float stunTime = 1f;

    public float radiusTestFrequency = 0.125f;
    public bool colorSightRadius = true;
    public bool sightRadiusReveals = true;
    public SpriteRenderer lockRadiusIndicator, sightRadiusIndicator;

    public AudioEvent seekingAudio;

    public bool stunsPlayers;
    public bool targetDisabledColliders;

    [SyncVar] [HideInInspector]
    public PlayerIndex playerIndex;
    [SyncVar] [HideInInspector]
    public Vector2 patrolDirection = Vector2.zero;
    
    /// <summary>
    /// start, target and startTime describe the current patrol leg: Update eases from start to
    /// target over currentPatrolDuration seconds, counted from startTime.
    /// </summary>
    private Vector3 target = Vector3.zero;
    private Vector3 start = Vector3.zero;
    private float startTime;
    private Collider2D[] colliders;
    /// <summary>
    /// Holds one entry per spotted player: the PlayerController's GameObject when there is one,
    /// otherwise the collider's own object (see GameObjectForTarget).
    /// </summary>
    private List<GameObject> targetedPlayers = new List<GameObject>();
    NetTransform netTransform;
    private Color ownerColor;
    private LineRenderer lineRenderer;

    int playersLayerMask;
    Mortality mortality;
    
    private float mapWidth, mapHeight;
    private float xRightEdge, xLeftEdge, yTopEdge, yBottomEdge;

    private float currentPatrolDuration;

    Collider2D mainCollider;
    /// <summary>
    /// Set while homing, so the first frame after the lock is lost can restart patrolling from the
    /// current spot.
    /// </summary>
    bool wasTargeting;

    GameObject currentTargetedPlayer;
    PlayerController currentTargetedPlayerController;
    GhostPlayer currentTargetedGhostPlayer;


    #region Monobehaviour methods

    void Awake ()
    {
        lineRenderer = GetComponent<LineRenderer>();
        mortality = GetComponent<Mortality>();
        mainCollider = GetComponent<Collider2D>();
        netTransform = GetComponent<NetTransform>();

        // RadiusTest scans only these three layers.
        playersLayerMask = LayerMask.GetMask("Players", "GhostPlayers", "StunnedPlayers");
	}

    void Start ()
    {
        // A lifetime of zero or less leaves the drone alive until something else calls Die.
        if (lifetime > 0)
            Invoke("Die", lifetime);

        EventManager.shared.StartListening(this, Notifications.PlayerKilledEvent, PlayerKilledEvent);
        EventManager.shared.StartListening(this, Notifications.PlayerRemovedEvent, PlayerRemovedEvent);
    }

    void Initialize()
    {
        wasTargeting = false;
        target = start = transform.position;
        startTime = Time.time;
        mapWidth = CommonSceneController.shared.mapInformation.mapInfo.width;
        mapHeight = CommonSceneController.shared.mapInformation.mapInfo.height;
        // The edges are the map half-extents inset by one unit; a map 20 wide gives xRightEdge 9
        // and xLeftEdge -9.
        xRightEdge = mapWidth / 2f - 1f;
        xLeftEdge = -mapWidth / 2f + 1f;
        yTopEdge = mapHeight / 2f - 1f;
        yBottomEdge = -mapHeight / 2f + 1f;
        // ChooseNewTarget flips patrolDirection again before the server uses it, so this pre-flip
        // makes the first leg follow the synced direction.
        patrolDirection = -patrolDirection;
    }

    void OnEnable()
    {
        InvokeRepeating("RadiusTest", 0f, radiusTestFrequency);
        Tools.EnabledEvent(this, true);
    }

    void OnDisable()
    {
        CancelInvoke("RadiusTest");
        StopTargetingAllPlayers();
        Tools.DisabledEvent(this, true);
    }

    #endregion

    public override void OnStartClient()
    {
        base.OnStartClient();

        // initialize
        Initialize();

        // owner
        SetOwner(GameState.shared.PlayerForIndex(playerIndex).playerController);
        ControllerManager.ControllerVibrateLight(owner.inputs.rewiredPlayer);

        // setup movement
        ChooseNewTarget();
        netTransform.DoSyncPosition(transform.position, false);
    }

    // TARGETING

    private bool IsTargetingPlayers()
    {
        // Under cover the collider is off, and the drone then counts as targeting nobody even if
        // the list still holds entries.
        if(!mainCollider.enabled)
        {
            return false;
        }

        return targetedPlayers.Count > 0;
    }

    private bool IsLockedOnAnyPlayer()
    {
        if (!mainCollider.enabled)
        {
            return false;
        }   

        for (int i = 0; i < targetedPlayers.Count; i++)
        {
            if (IsLockedOnPlayer(targetedPlayers[i]))
            {
                return true;
            }
        }
        return false;
    }

    private bool IsLockedOnPlayer(GameObject targetedPlayer)
    {
        return Vector3.Distance(targetedPlayer.transform.position, transform.position) <= lockRadius;
    }

    private void FlushInvalidTargets()
    {
        // removed any references to destroyed ghost player objects
        for (int i = targetedPlayers.Count - 1; i >= 0; i--)
        {
            // This null check is also true for destroyed Unity objects, so entries for players
            // that left the scene are dropped. Walking backwards keeps the indices valid while
            // removing.
            if(targetedPlayers[i] == null)
            {
                targetedPlayers.RemoveAt(i);
            }
        }
    }

    void Update ()
    {
        FlushInvalidTargets();

        // move slowly to target
        if (NetManager.shared.IsServer() && CommonSceneController.shared.mapInformation.InsideMap(target))
        {
            // This branch runs only on the server and only while target lies inside the map. A
            // lock makes the drone home in; otherwise it eases along the patrol leg.
            if (IsLockedOnAnyPlayer())
            {
                // Each frame the Lerp closes the fraction Time.deltaTime * homingSpeed of the
                // remaining gap. With homingSpeed 1 at 60 fps that is about 1/60 of the way, so
                // the approach slows as the drone nears the player.
                transform.position = Vector3.Lerp(transform.position, target, Time.deltaTime * homingSpeed);
                wasTargeting = true;
            }
            else
            {
                if (wasTargeting)
                {
                    wasTargeting = false;
                    startTime = Time.time;
                    start = transform.position;
                    target = transform.position;
                    // With start and target both set to the current position and a 0.1 s duration,
                    // the drone stands still, so the distance check below picks a fresh leg at
                    // once.
                    currentPatrolDuration = 0.1f;
                }

                // determine how close it is to its original position
                float distCovered = (Time.time - startTime) / currentPatrolDuration;
                transform.position = Vector3.Lerp(start, target, Mathf.SmoothStep(0f, 1f, distCovered));
            }
        }

        // The beam is cleared every frame and redrawn below only when the drone is locked onto the
        // chosen player.
        lineRenderer.numPositions = 0;
        if (!IsTargetingPlayers())
        {
            sightRadiusIndicator.color = ownerColor;
        }
        else
        {
            // One targeted player is picked at random every frame for revealing and tinting, so
            // with several targets the reveal and the color can switch between them.
            currentTargetedPlayer = targetedPlayers[UnityEngine.Random.Range(0, targetedPlayers.Count)];
            currentTargetedPlayerController = currentTargetedPlayer.GetComponentInParent<PlayerController>();
            if(currentTargetedPlayerController != null)
            {
                // The player stays revealed while within lockRadius, or within the larger of the
                // two radii when sightRadiusReveals is set.
                currentTargetedPlayerController.visibleMasterOverride = Vector3.Distance(transform.position, currentTargetedPlayerController.transform.position) <= ((sightRadiusReveals) ? Mathf.Max(sightRadius, lockRadius) : lockRadius);
                sightRadiusIndicator.color = (colorSightRadius) ? DataManager.ColorForPlayerIndex(currentTargetedPlayerController.playerIndex) : ownerColor;
            }

            currentTargetedGhostPlayer = currentTargetedPlayer.GetComponentInParent<GhostPlayer>();
            if (currentTargetedGhostPlayer != null)
            {
                currentTargetedGhostPlayer.forceVisible = Vector3.Distance(transform.position, currentTargetedGhostPlayer.transform.position) <= ((sightRadiusReveals) ? Mathf.Max(sightRadius, lockRadius) : lockRadius);
                // A ghost is tinted with the color of the player who owns it.
                sightRadiusIndicator.color = (colorSightRadius) ? DataManager.ColorForPlayerIndex(currentTargetedGhostPlayer.owner.playerIndex) : ownerColor;
            }
        }
        
        if (!IsLockedOnAnyPlayer())
        {
            // if at target, change target
            if (Vector3.Distance(transform.position, target) < 0.1f)
            {
                ChooseNewTarget();
            }        
        }
        else if (IsLockedOnPlayer(currentTargetedPlayer))
        {
            // A lock implies a non-empty list and an enabled collider, so currentTargetedPlayer
            // was set earlier in this frame. The beam and homing follow it only when that random
            // pick is itself inside lockRadius. The beam starts 0.35 units above the drone, and
            // moving target onto the player makes the next Update chase them.
            lineRenderer.numPositions = 2;
            lineRenderer.SetPosition(0, transform.position + Vector3.up * 0.35f);
            lineRenderer.SetPosition(1, currentTargetedPlayer.transform.position);
            target = currentTargetedPlayer.transform.position;
        }
    }

    public void ChooseNewTarget()
    {
        // A dead drone, or a scene without map information, keeps its current leg.
        if (mortality.dead)
            return;

        if (CommonSceneController.shared == null || CommonSceneController.shared.mapInformation == null)
            return;

        // Server and clients alike first reset to an empty leg at the current position; clients
        // stop there and wait for the server's RPC.
        target = start = transform.position;
        startTime = Time.time;
        currentPatrolDuration = patrolDuration;

        // distance is the fraction of the map span used to scale the leg duration; it stays 1 when
        // no axis is picked.
        float distance = 1f;

        if (!NetManager.shared.IsServer())
        {
            return;
        }

        // choose target based on direction
        if (patrolDirection != Vector2.zero)
        {
            // Each new leg reverses the direction, so a drone with a fixed direction shuttles
            // between opposite map edges.
            patrolDirection = -patrolDirection;
            target = transform.position.Round();
            if (patrolDirection.x > 0.25f)
            {
                target.x = xRightEdge;
                // The leg's length over the full inner width scales the duration. On a 20-wide map
                // (xRightEdge 9), a leg from x 0 to 9 gives 9/18 = 0.5, so it takes half of
                // patrolDuration.
                distance = Vector3.Distance(start, target) / (xRightEdge * 2f);
            }
            else if (patrolDirection.x < -0.25f)
            {
                target.x = xLeftEdge;
                distance = Vector3.Distance(start, target) / (xRightEdge * 2f);
            }

            // When both axes are set, the y test runs last, so its ratio replaces the x one.
            if (patrolDirection.y > 0.25f)
            {
                target.y = yTopEdge;
                distance = Vector3.Distance(start, target) / (yTopEdge * 2f);
            }
            else if (patrolDirection.y < -0.25f)
            {
                target.y = yBottomEdge;
                distance = Vector3.Distance(start, target) / (yTopEdge * 2f);
            }

            currentPatrolDuration = patrolDuration * distance;
        }
        // choose random direction
        else
        {
            // find a random point within a circle of a radius of the given maximum distance
            do
            {
                // Normalizing the unit-circle sample puts every candidate exactly maxDistance from
                // start. The loop retries until the point is more than one unit inside each map
                // edge.
                target = start + UnityEngine.Random.insideUnitCircle.ToVector3().normalized * maxDistance;
            }
            while (Mathf.Abs(target.x) >= (CommonSceneController.shared.mapInformation.mapInfo.width / 2 - 1) || Mathf.Abs(target.y) >= (CommonSceneController.shared.mapInformation.mapInfo.height / 2 - 1));
        }

        AudioManager.Play(seekingAudio, transform.position);
        // The server sends the leg to clients and also applies it directly. The RPC handler skips
        // the server, so a host does not apply the leg twice.
        RpcStartPatrolling(start, target, patrolDirection);
        DoStartPatrolling(start, target, patrolDirection);
    }

    [ClientRpc]
    void RpcStartPatrolling(Vector3 start, Vector3 target, Vector2 patrolDirection)
    {
        if (!NetManager.shared.IsServer())
        {
            DoStartPatrolling(start, target, patrolDirection);
        }
    }

    void DoStartPatrolling(Vector3 start, Vector3 target, Vector2 patrolDirection)
    {
        netTransform.DoSyncPosition(start, false);
        this.start = start;
        this.target = target;
        this.patrolDirection = patrolDirection;
        // startTime is each machine's own Time.time, so the easing is timed locally from when the
        // leg arrives.
        startTime = Time.time;
    }

    public void SetOwner(PlayerController newOwner)
    {
        owner = newOwner;
        ownerColor = DataManager.ColorForPlayerIndex(owner.playerIndex);
        // Keeps the indicator's existing transparency while taking the owner's hue.
        ownerColor.a = lockRadiusIndicator.color.a;
        lockRadiusIndicator.color = ownerColor;
        sightRadiusIndicator.color = ownerColor;

        // The beam fades from 75% opacity at the drone to fully transparent at the player.
        lineRenderer.startColor = ownerColor.SetAlpha(0.75f);
        lineRenderer.endColor = ownerColor.SetAlpha(0f);
    }

    public void PlayerKilledEvent(Hashtable data)
    {
        if (owner == (PlayerController)data["playerController"])
            Die();
    }

    private void PlayerRemovedEvent(Hashtable data)
    {
        // Acts on the server only, when the owner is gone or the removed player's index matches
        // this drone's.
        if (owner == null || ((PlayerIndex)data["playerIndex"]) == playerIndex)
        {
            if (NetManager.shared.IsServer())
            {
                Die();
            }
        }
    }

    public void Die()
    {
        if (owner != null)
            ControllerManager.ControllerVibrateLight(owner.inputs.rewiredPlayer);
        // The blast happens only when the drone is not under cover, i.e. while its collider is
        // enabled.
        if(mainCollider.enabled)
        {
            // The stun and the collider search below both use the smaller of the two radii.
            if (stunsPlayers)
                Tools.StunPlayers(transform.position, Mathf.Min(lockRadius, sightRadius), detonationForce, owner, stunTime);

            // hitEnemies keeps an object with several colliders from being handled more than once.
            List<GameObject> hitEnemies = new List<GameObject>();
            Collider2D[] objectColliders = Physics2D.OverlapCircleAll(transform.position, Mathf.Min(lockRadius, sightRadius));
            for (int i = 0; i < objectColliders.Count(); i++)
            {
                // Non-player objects with a Mortality, other than the drone itself, lose health.
                // The branches are exclusive, so such an object is not also pushed or stunned.
                if (!hitEnemies.Contains(objectColliders[i].gameObject) && !objectColliders[i].gameObject.CompareTag(Constants.Tag_Player) && objectColliders[i].gameObject != gameObject && objectColliders[i].gameObject.GetComponentInChildren<Mortality>() != null)
                {
                    hitEnemies.Add(objectColliders[i].gameObject);
                    objectColliders[i].gameObject.GetComponentInChildren<Mortality>().DecrementHealth(-1);
                }
                else if (!objectColliders[i].isTrigger && !hitEnemies.Contains(objectColliders[i].gameObject) && objectColliders[i].gameObject.GetComponentInParent<MineCart>() != null)
                {
                    Vector3 forceDirection = (objectColliders[i].gameObject.transform.position - transform.position).normalized;
                    // Non-trigger colliders of a mine cart get an impulse of strength 3 pointing
                    // away from the drone.
                    objectColliders[i].gameObject.GetComponent<Rigidbody2D>().AddForce((Vector2)forceDirection * 3f, ForceMode2D.Impulse);
                    hitEnemies.Add(objectColliders[i].gameObject);
                }
                else if (!hitEnemies.Contains(objectColliders[i].gameObject) && objectColliders[i].gameObject.GetComponentInParent<Yeti>() != null)
                {
                    objectColliders[i].gameObject.GetComponentInParent<Yeti>().Stun();
                    hitEnemies.Add(objectColliders[i].gameObject);
                }
            }
        }
        EventManager.shared.TriggerEvent(Notifications.ScannerDestroyedEvent, new Hashtable() { { "scannerDrone", this } });
        mortality.Kill();
    }

    public void StopTargetingAllPlayers()
    {
        // Iterates backwards because each call removes an entry. force bypasses the rule that
        // keeps targets whose body collider is off.
        for (int i = targetedPlayers.Count - 1; i >= 0; i--)
        {
            TargetPlayer(targetedPlayers[i], false, true);
        }
    }

    public void TargetPlayer(GameObject targetObject, bool shouldTarget = true, bool force = false)
    {
        // make sure this isn't null first
        if(targetObject == null)
        {
            return;
        }

        PlayerController controller = targetObject.GetComponentInParent<PlayerController>();
        // The drone never targets its own owner.
        if (controller != null && controller == owner)
        {
            return;
        }

        // Mapping to the PlayerController's object makes a player with several colliders count
        // once.
        GameObject target = GameObjectForTarget(targetObject);

        if (shouldTarget && !targetedPlayers.Contains(target))
        {
            // Only the first sighting of a target raises ScannerSpottedPlayerEvent; repeat calls
            // for a listed target do nothing.
            targetedPlayers.Add(target);

            // EVENT
            EventManager.shared.TriggerEvent(Notifications.ScannerSpottedPlayerEvent, new Hashtable() {
                { "scannerDrone", this },
                { "playerController", controller },
                { "owner", owner } 
            });
        }
        else if (!shouldTarget && targetedPlayers.Contains(target))
        {
            // if a target's collider is disabled, don't bother removing it as a target.
            if (!force && targetDisabledColliders && controller != null && !controller.bodyCollider.enabled)
            {
                return;
            }

            targetedPlayers.Remove(target);
            if (controller != null)
            {
                // Clears the reveal that Update may have forced on.
                controller.visibleMasterOverride = false;
            }

            // If the lost player is still in range (for example hidden by cover) or has no
            // PlayerController, the drone drops its current leg and plans a new one from where it
            // is.
            if (controller == null || Vector3.Distance(transform.position, controller.transform.position) <= Mathf.Max(lockRadius, sightRadius))
            {
                start = this.target = transform.position;
                ChooseNewTarget();
            }
        }
    }

    GameObject GameObjectForTarget(GameObject targetObject)
    {
        // Resolves a collider's object to its player's root object when it has a PlayerController,
        // and otherwise returns it unchanged.
        return (targetObject.GetComponentInParent<PlayerController>() != null) ? targetObject.GetComponentInParent<PlayerController>().gameObject : targetObject;
    }

    void RadiusTest()
    {
        // The collider is re-enabled on every tick and switched off only while the drone sits
        // under cover within lockRadius. Every check that reads mainCollider.enabled follows this.
        mainCollider.enabled = true;
        
        // determine if this is in the middle of a wall
        if (CommonSceneController.shared != null && CommonSceneController.shared.mapInformation.IsUnderCover(transform.position, lockRadius))
        {
            mainCollider.enabled = false;
        }

        // Under cover, the empty array makes the loop below drop every target.
        colliders = (mainCollider.enabled) ? Physics2D.OverlapCircleAll(transform.position, Mathf.Max(sightRadius, lockRadius), playersLayerMask) : new Collider2D[0];

        // Walks backwards because TargetPlayer removes entries. A target goes when no overlapping
        // collider maps to it, or when it stands under cover within 1.25 units.
        for (int i = targetedPlayers.Count - 1; i >= 0; i--)
        {
            // check to see if it is no longer in range
            if (!colliders.Select((collider) => GameObjectForTarget(collider.gameObject)).Contains(targetedPlayers[i]))
            {
                TargetPlayer(targetedPlayers[i], false);
            } else if (CommonSceneController.shared.mapInformation.IsUnderCover(GameObjectForTarget(targetedPlayers[i]).transform.position, 1.25f))
            {
                TargetPlayer(targetedPlayers[i], false);
            }
        }

        // Adds every player or ghost in range that is not under cover; TargetPlayer ignores
        // duplicates and the owner.
        for (int i = 0; i < colliders.Length; i++)
        {
            // check to see if the player is visible
            if (colliders[i].gameObject.CompareTag(Constants.Tag_Player) || colliders[i].GetComponentInParent<GhostPlayer>() != null)
            {
                if (!CommonSceneController.shared.mapInformation.IsUnderCover(GameObjectForTarget(colliders[i].gameObject).transform.position, 1.25f))
                {
                    TargetPlayer(colliders[i].gameObject);
                }
            }
        }
    }

    // weaver-generated SyncVar setters (UNet)
    public PlayerIndex NetworkplayerIndex { get { return playerIndex; } set { playerIndex = value; } }
    public Vector2 NetworkpatrolDirection { get { return patrolDirection; } set { patrolDirection = value; } }
} // ScannerDrone class
