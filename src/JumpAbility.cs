/*
 * Performs tile-based jumps and lets up to concurrentJumps of them chain while airborne.
 * OnActivate picks a landing spot by checking blockingLayers two direction steps ahead, then one,
 * then in place, and restarts the Jump coroutine. Jump moves the owner and a pooled shadow along a
 * straight line and tweens the sprite's yOffset up and down for the arc. It also turns off the
 * body collider for invincibilityTime, then waits out landingTime and calls Land. Land also runs
 * on deactivation and disable; it stops tweens, resets the counter and offset, updates the tile
 * surface, crushes a builder block under the player and restores Y-sorting. currentJump serves as
 * the stage and the chaining gate, and only Land resets it.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class JumpAbility : BaseAbility
{
    #region Properties, Fields, Delegates

    [Header("Specifics")]
    public float jumpHeight = 1f;
    public float landingTime = 0.5f;
    public float invincibilityTime = 0.5f;
    public int concurrentJumps = 2;
    public GameObject shadow;
    Vector3 jumpDirection;
    WaitForSeconds airTimeWaitHalf;
    WaitForSeconds landingTimeWait;
    Vector3 jumpStart = Vector3.zero;
    Vector3 jumpEnd = Vector3.zero;
    Vector3 initialJumpEnd = Vector3.zero;
    GameObject shadowInstance;
    YSorting ySorting;
    bool initialYSortingContinuous;
    Transform initialYSortingTransform;
    int currentJump;
    float airTime;
    /// <summary>
    /// Layer names that make a landing position count as blocked.
    /// </summary>
    string[] blockingLayers = new string[]{"Props", "Tiles",
                                           "Holes", "Players",
                                           "StunnedPlayers", "GhostPlayers",
                                           "Enemies", "JumpBlocking"};
    /// <summary>
    /// Holds the inspector value captured in Start, because jumpHeight is overwritten on each jump
    /// when the player is under cover.
    /// </summary>
    float defaultJumpHeight = 1f;

    /// <summary>
    /// Writes straight into owner.spriteOffset.y, so tweening it raises the drawn sprite without
    /// moving the transform.
    /// </summary>
    public float yOffset
    {
        get { return owner.spriteOffset.y; }
        set { owner.spriteOffset.y = value; }
    }

    #endregion

    public override void Start()
    {
        base.Start();

        ySorting = owner.bodySprite.GetComponent<YSorting>();
        initialYSortingContinuous = ySorting.continuous;
        initialYSortingTransform = ySorting.sortingTransform;

        yOffset = 0f;
        // Example: abilityTime 1 and landingTime 0.5 give airTime 0.5, so each half-wait is 0.25.
        // abilityTime must exceed landingTime for a positive air time.
        airTime = abilityTime - landingTime;
        airTimeWaitHalf = new WaitForSeconds(airTime / 2f);
        landingTimeWait = new WaitForSeconds(landingTime);
        defaultJumpHeight = jumpHeight;
    }

    #region Tools

    public override bool CanActivate(bool needsToBeInactive)
    {
        // During a jump, more jumps skip the base check until concurrentJumps have started.
        // Example with 2: after the first jump currentJump is 1, so the second press passes. After
        // the second, currentJump is 2 and the base check decides, with needsToBeInactive true.
        if (currentJump > 0 && currentJump < concurrentJumps)
            return true;

        return base.CanActivate(true);
    }

    public override int GetStage()
    {
        return currentJump;
    }

    public override bool SurfaceEffectsForStage(int abilityStage)
    {
        // Surface effects apply to the first jump only, not to chained ones.
        return abilityStage == 0;
    }

    protected override bool OnActivate(int abilityStage)
    {
        owner.SnapToNearestTarget();

        // Only the first jump freezes the owner. Land freezes again on landing.
        if (abilityStage == 0)
            owner.Freeze(true);

        // The landing spot defaults to the start, so without a CommonSceneController the jump
        // lands in place.
        jumpStart = jumpEnd = abilityLocation.Round();
        jumpDirection = abilityDirection;

        if (CommonSceneController.shared != null)
        {
            jumpEnd = jumpStart + jumpDirection * 2f;

            if (Tools.CollidersAtPosition(jumpEnd, blockingLayers).Length > 0)
                jumpEnd = jumpStart + jumpDirection;

            if (Tools.CollidersAtPosition(jumpEnd, blockingLayers).Length > 0)
                jumpEnd = jumpStart;

            // The first jump's landing spot is kept. If a chained jump's fallback spot is still
            // blocked, it lands on that first spot instead.
            if (currentJump == 0)
                initialJumpEnd = jumpEnd;
            else if (Tools.CollidersAtPosition(jumpEnd, blockingLayers).Length > 0)
                jumpEnd = initialJumpEnd;
        }
            
        // Stopping before restarting means a chained jump replaces the running coroutine rather
        // than running alongside it.
        StopCoroutine("Jump");
        StartCoroutine("Jump");

        return true;
    }

    protected override void OnDeactivate()
    {
        Land();
    }

    void OnDisable()
    {
        Land();
    }

    void ToggleCollider(bool on)
    {
        if (owner.bodyCollider == null)
            return;

        owner.bodyCollider.enabled = on;
    }

    void InvincibleOn()
    {
        ToggleCollider(false);
    }

    void InvincibleOff()
    {
        ToggleCollider(true);
    }

    IEnumerator Jump()
    {
        // The counter rises when the coroutine starts, not in OnActivate.
        currentJump++;

        owner.SnapToNearestTarget();
        InvincibleOn();
        // Cancelling first means each chained jump restarts the full invincibility window.
        CancelInvoke("InvincibleOff");
        Invoke("InvincibleOff", invincibilityTime);
        EventManager.shared.TriggerEvent(Notifications.PlayerJumpedEvent, new Hashtable() { { "playerController", owner } });

        jumpHeight = defaultJumpHeight;
        if (CommonSceneController.shared != null)
        {
            // Under cover within 3.5 units, the arc height drops to 1.
            if (CommonSceneController.shared.mapInformation.IsUnderCover(transform.position, 3.5f))
                jumpHeight = 1;
        }

        AudioManager.Play(activationAudio, jumpStart);

        // Launch effects and the movement-target change happen once per landing cycle, on the
        // first jump.
        if (currentJump == 1)
        {
            effectSpawner.Spawn("launch");
            effectSpawner.Spawn("dust");

            // Since player has already left tile, changed movement target to tile she is currently on
            owner.ChangeMovementTarget(jumpStart);
            owner.PlaySurfaceTypeEffects();
        }

        ySorting.YSort();
        // When start and end differ in y, sorting runs continuously from the owner's transform.
        // Otherwise the initial sorting transform is kept.
        ySorting.SetContinuous(jumpStart.y != jumpEnd.y);
        ySorting.offsetLocked = jumpStart.y != jumpEnd.y;
        ySorting.sortingTransform = jumpStart.y != jumpEnd.y ? owner.transform : initialYSortingTransform;

        owner.transform.DOMove(jumpEnd, airTime).SetRelative(false).SetEase(Ease.Linear);

        if (shadow != null)
        {
            // The shadow is taken from the pool once and reused across chained jumps. Land
            // deactivates it and clears the reference.
            if (shadowInstance == null)
                shadowInstance = ObjectPool.shared.GetPooledObject(shadow);

            shadowInstance.transform.position = jumpStart;
            shadowInstance.GetComponent<SpriteRenderer>().color = new Color(0f, 0f, 0f, 0.5f);
            shadowInstance.SetActive(true);
            shadowInstance.transform.localScale = new Vector3(1f, 0.5f, 1f);
            shadowInstance.transform.DOMove(jumpEnd, airTime).SetRelative(false).SetEase(Ease.Linear);
        }

        // Both yOffset tweens use this as their target, so this kills any rise or fall left over
        // from an earlier chained jump.
        DOTween.Kill(this, false);
        // Rises to jumpHeight over the first half of airTime, then the tween below falls back to
        // 0. Example: airTime 0.5 peaks at 0.25 seconds.
        DOTween.To(() => yOffset, x => yOffset = x, jumpHeight, airTime / 2).SetTarget(this).SetEase(Ease.OutSine);

        yield return airTimeWaitHalf;

        DOTween.To(() => yOffset, x => yOffset = x, 0f, airTime / 2).SetTarget(this).SetRelative(false).SetEase(Ease.InSine);

        yield return airTimeWaitHalf;
        yield return landingTimeWait;

        Land();
    }

    void Land()
    {
        // Land can be reached from outside the coroutine, so it stops any jump still running.
        StopCoroutine("Jump");
        CancelInvoke("InvincibleOff");

        if (shadowInstance != null)
        {
            shadowInstance.transform.DOKill(false);
            shadowInstance.SetActive(false);
            shadowInstance = null;
        }

        owner.transform.DOKill(false);
        DOTween.Kill(this, false);

        currentJump = 0;
        yOffset = 0f;
        // The offset is reset and the owner snapped before tiles and blocks are checked at the
        // landing position.
        owner.SnapToNearestTarget();
        owner.Freeze(true);
        InvincibleOff();

        // Tile handling
        Collider2D[] triggers = Tools.TriggersAtPosition(jumpEnd, -1, -1);

        // Every Tile trigger at jumpEnd updates the owner's surface.
        for (int i = 0; i < triggers.Length; i++)
        {
            Tile tile = triggers[i].gameObject.GetComponent<Tile>();

            if (tile)
                tile.UpdatePlayerSurface(owner);
        }

        // If a builder block is at player's feet when she lands, kill it and stun the player
        var blocks = DataManager.shared.ObjectsOfType<BuilderBlock>();

        // Only the first builder block within 0.25 units is destroyed, and the owner is stunned
        // once.
        for (int i = 0; i < blocks.Count; i++)
        {
            if (Vector3.Distance(blocks[i].transform.position, owner.transform.position) < .25f)
            {
                blocks[i].GetComponent<Mortality>().Kill();
                owner.StunToPosition(owner.transform.position, .25f);

                break;
            }
        }

        effectSpawner.Spawn("dust");

        // After landed, resume normal tile behaviour
        owner.ChangeMovementTarget(jumpEnd);
        // Movement resumes from jumpEnd, as the first jump did with jumpStart.
        owner.PlaySurfaceTypeEffects();
        ControllerManager.ControllerVibrateLight(owner.inputs.rewiredPlayer);

        // Land can run from OnDisable before Start has set ySorting, hence the check.
        if (ySorting != null)
        {
            ySorting.SetContinuous(initialYSortingContinuous);
            ySorting.sortingTransform = initialYSortingTransform;
            ySorting.offsetLocked = false;
        }
    }

    #endregion


    #region Bot

    public override void UpdateBotSettings()
    {
        base.UpdateBotSettings();

        // A bot jumps when danger is detected, or when the node one step ahead is blocked and the
        // node two steps ahead is free.
        if (botSettings.dangerVector != Vector2.zero)
            botSettings.shouldActivateAbility = true;
        else if (CommonSceneController.shared != null && CommonSceneController.shared.mapInformation != null)
        {
            if (CommonSceneController.shared.mapInformation.NodeBlocked((owner.transform.position + owner.IntendedActionDirection(false).ToVector3() * 1f).Round()) &&
                !CommonSceneController.shared.mapInformation.NodeBlocked((owner.transform.position + owner.IntendedActionDirection(false).ToVector3() * 2f).Round()))
                botSettings.shouldActivateAbility = true;
        }
    }

    #endregion
}
