/*
 * Runs a wind-up area attack. Activation starts PoundCoroutine, which shows owner-coloured focus
 * particles and a fading-in glow, damages projectiles in impactRadius straight away, waits
 * abilityTime, then ends the wind-up and calls PoundLocation. PoundLocation stuns nearby players,
 * damages non-player objects with Mortality by distance, pushes mine carts and stuns yetis. It
 * then spawns effects and sound, shakes the camera and vibrates the controller. Deactivation or
 * the owner's death hides the wind-up visuals, and death also stops the coroutine so the pound
 * never lands.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System;

public class GroundPoundAbility : BaseAbility
{
    #region Properties, Fields, Delegates

    [Header("Specifics")]
    public float impactRadius = 3f;
    public float impactForce = 10000f;
    public float cameraShakeFactor = 1f;
    public float stunTime = 2f;
    public int closeDamage = 2;
    public int farDamage = 1;
    public bool inverseForce;
    public GameObject focusParticlesObject;
    public GameObject glowObject;
    public AudioEvent poundAudio;
    WaitForSeconds abilityWait;
    DestructionEffects destructionEffects;
    ParticleSystem focusParticles;
    SpriteRenderer glowRenderer;
    Color ownerColor;
    /// <summary>
    /// GameObjects already handled in the current pound, so an object with several colliders in
    /// range is hit only once.
    /// </summary>
    List<GameObject> alreadyImpacted;

    #endregion
    public override void Awake()
    {
        base.Awake();
        alreadyImpacted = new List<GameObject>();
        // Built once from abilityTime and reused for every pound, so later changes to abilityTime
        // on this instance do not change the wind-up length.
        abilityWait = new WaitForSeconds(abilityTime);
        destructionEffects = GetComponent<DestructionEffects>();
        EventManager.shared.StartListening(this, Notifications.PlayerKilledEvent, PlayerKilledEvent);
    }

    public override void Start()
    {
        base.Start();

        ownerColor = DataManager.ColorForPlayerIndex(owner.playerIndex);

        if (focusParticlesObject != null)
        {
            // Particles and glow are instantiated as children at local zero so they stay on the
            // ability's position, and both take the owner's colour.
            focusParticles = Instantiate(focusParticlesObject).GetComponent<ParticleSystem>();
            focusParticles.transform.SetParent(transform);
            focusParticles.transform.localPosition = Vector3.zero;
            var main = focusParticles.main;
            main.startColor = ownerColor;
        }

        if (glowObject != null)
        {
            glowRenderer = Instantiate(glowObject).GetComponent<SpriteRenderer>();
            glowRenderer.transform.SetParent(transform);
            glowRenderer.transform.localPosition = Vector3.zero;
            glowRenderer.color = ownerColor;
            // Scale grows with the square of the radius: impactRadius 3 gives a scale of 9 on each
            // axis.
            glowRenderer.transform.localScale = Vector3.one * impactRadius * impactRadius;
            // Stays hidden until PoundCoroutine turns it on.
            glowRenderer.enabled = false;
        }
    }

    protected override bool OnActivate(int abilityStage)
    {
        owner.Freeze(false);
        // Started by name. PlayerKilledEvent and the dead-or-stunned check in PoundLocation end it
        // with StopAllCoroutines.
        StartCoroutine("PoundCoroutine");
        return true;
    }

    protected override void OnDeactivate()
    {
        FinishWindup();
    }

    void PlayerKilledEvent(Hashtable data)
    {
        if ((PlayerController)data["playerController"] == owner)
        {
            FinishWindup();
            // Stopping the coroutine here means PoundLocation is never reached for a killed owner.
            StopAllCoroutines();
        }
    }

    IEnumerator PoundCoroutine()
    {
        AudioManager.Play(activationAudio, transform.position);
        // This step expects both focusParticlesObject and glowObject to have been assigned in
        // Start; FinishWindup checks them for null.
        focusParticles.Play();
        glowRenderer.enabled = true;
        glowRenderer.color = ownerColor.SetAlpha(0f);
        // The glow fades from alpha 0 to 0.25 over abilityTime, the same length as the wait below.
        glowRenderer.DOColor(ownerColor.SetAlpha(.25f), abilityTime);

        Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, impactRadius);

        for (int i = 0; i < colliders.Length; i++)
        {
            // Projectile hit
            if (colliders[i].gameObject.CompareTag(Constants.Tag_Projectile))
            {
                // Projectiles in range are hit at the start of the wind-up with farDamage, passed
                // negated as in PoundLocation, with no player as the source.
                if (colliders[i].gameObject.GetComponentInChildren<Mortality>() != null)
                    colliders[i].gameObject.GetComponentInChildren<Mortality>().DecrementHealth(-farDamage, QUAMEBEX.PlayerIndex.None);
            }
        }

        yield return abilityWait;

        // Wind-up visuals are turned off before the pound's own effects spawn.
        FinishWindup();
        PoundLocation();
    }

    void FinishWindup()
    {
        if (focusParticles != null)
            focusParticles.Stop();
        if (glowRenderer != null)
            glowRenderer.enabled = false;
    }


    void PoundLocation()
    {
        // A dead or stunned owner cancels the pound entirely: no stun, damage or effects.
        if (owner.mortality.dead || owner.isStunned)
        {
            StopAllCoroutines();
            return;
        }

        owner.Freeze(true);

        // Stuns
        Tools.StunPlayers(transform.position, impactRadius, impactForce, owner, stunTime, true, 1, inverseForce);

        // Hit
        alreadyImpacted.Clear();

        // A fresh overlap query catches what is in range at impact, not what was there when the
        // wind-up began.
        Collider2D[] result = Physics2D.OverlapCircleAll(transform.position, impactRadius);

        int impactDamage = 0;

        // Branch order matters: any non-player object with Mortality takes the damage branch. A
        // mine cart or yeti that also has Mortality is damaged and not pushed or stunned.
        for (int i = 0; i < result.Length; i++)
        {
            if (!alreadyImpacted.Contains(result[i].gameObject) && !result[i].gameObject.CompareTag(Constants.Tag_Player)
                && result[i].gameObject.GetComponentInChildren<Mortality>() != null)
            {
                // Make close objects take more damage than far away ones
                impactDamage = Vector3.Distance(transform.position, result[i].gameObject.transform.position) <= impactRadius / 2f ? closeDamage : farDamage;
                // Distance is measured between transform positions. Example: impactRadius 3 gives
                // closeDamage 2 within 1.5 units and farDamage 1 beyond that.
                result[i].gameObject.GetComponentInChildren<Mortality>().DecrementHealth(-impactDamage, QUAMEBEX.PlayerIndex.None);

                alreadyImpacted.Add(result[i].gameObject);
            }
            else if (!result[i].isTrigger && !alreadyImpacted.Contains(result[i].gameObject)
                     && result[i].gameObject.GetComponentInParent<MineCart>() != null)
            {
                // Pushes away from the owner with an impulse of the owner's velocity times 2. Only
                // non-trigger colliders count, and the Rigidbody2D must be on the collider's own
                // GameObject.
                Vector3 shockwaveVector = (result[i].gameObject.transform.position - owner.transform.position).normalized;
                result[i].gameObject.GetComponent<Rigidbody2D>().AddForce(shockwaveVector * owner.velocity * 2f, ForceMode2D.Impulse);

                alreadyImpacted.Add(result[i].gameObject);
            }
            else if (!alreadyImpacted.Contains(result[i].gameObject) && result[i].gameObject.GetComponentInParent<Yeti>() != null)
            {
                // The yeti is found through the parent, so any of its colliders triggers the stun,
                // but alreadyImpacted is keyed on the collider's GameObject.
                result[i].gameObject.GetComponentInParent<Yeti>().Stun();
                alreadyImpacted.Add(result[i].gameObject);
            }
        }

        // Effects, sound, shake and vibration play on every pound, even when nothing was hit.
        effectSpawner.Spawn("puff");
        effectSpawner.Spawn("aoe", DataManager.ColorForPlayerIndex(owner.playerIndex));
        effectSpawner.Spawn("wave");
        effectSpawner.Spawn("cracks");
        AudioManager.Play(poundAudio, transform.position);
        destructionEffects.SpawnEffects(transform.position);
        Tools.CameraShake(cameraShakeFactor);
        ControllerManager.ControllerVibrateMedium(owner.inputs.rewiredPlayer);
    }

    #region Bot

    public override void UpdateBotSettings()
    {
        base.UpdateBotSettings();
    }

    #endregion
}
