/*
 * A networked switch that a player fires by touching it, or that fires itself on a random timer
 * during a round. Each firing broadcasts TriggerEvent once per trigger name. Interact needs a full
 * reload and acts only on the server, which calls the RPC so that clients also run DoInteract.
 * TriggerEvent is this component's handler for that same notification; it restarts the reload and
 * plays audio. Update turns reload progress into a reload sprite, the animator's ready flag, and a
 * sound when reload completes.
 */
using UnityEngine;
using System.Collections;

using UNet = UnityEngine.Networking;

public class TriggerSwitch : UNet.NetworkBehaviour
{
    public AudioEvent triggerAudio;
    public bool customAudioPosition;
    public AudioEvent readyAudio;
    public string[] triggers;
    public Animator animator;
    public EffectSpawner effectSpawner;

    public SpriteRenderer reloadSpriteTarget;
    public Sprite[] reloadSprites;

    public float reloadTime = 3f;
    public bool autoTrigger;
    public Vector2 autoTriggerTime = Vector2.one;
    public float autoTriggerDelay;
    public Vector3 audioPosition = Vector3.zero;

    float reloadStartTime;
    float reloadPercentage;
    float lastReloadPercentage;
    WaitForSeconds autoTriggerDelayWait;

    void Awake()
    {
        reloadStartTime = Time.time;

        if(autoTrigger)
        {
            // Switches that fire automatically are hidden.
            GetComponent<SpriteRenderer>().enabled = false;
        }

        autoTriggerDelayWait = new WaitForSeconds(autoTriggerDelay);

        EventManager.shared.StartListening(this, Notifications.TriggerEvent, TriggerEvent);
        // Automatic firing runs only from round start until round over, match over or map reset.
        EventManager.shared.StartListening(this, Notifications.RoundStartedEvent, StartAuto);
        EventManager.shared.StartListening(this, Notifications.RoundOverEvent, StopAuto);
        EventManager.shared.StartListening(this, Notifications.MatchOverEvent, StopAuto);
        EventManager.shared.StartListening(this, Notifications.MapResetEvent, StopAuto);
    }

    void OnEnable()
    {
        Tools.EnabledEvent(this);
    }

    void OnDisable()
    {
        Tools.DisabledEvent(this);
    }

    void StartAuto(Hashtable data)
    {
        if(autoTrigger)
        {
            StartCoroutine("AutoTriggerCoroutine");
        }
    }

    void StopAuto(Hashtable data)
    {
        StopCoroutine("AutoTriggerCoroutine");
    }

    IEnumerator AutoTriggerCoroutine()
    {
        yield return autoTriggerDelayWait;

        while(true)
        {
            // Forcing a full reload lets Interact pass its check no matter how long ago the last
            // trigger was.
            reloadPercentage = 1f;
            Interact();

            yield return new WaitForSeconds(Random.Range(autoTriggerTime.x, autoTriggerTime.y));
        }
    }

    void Update()
    {
        UpdateReloadPercentage();

        if(reloadSpriteTarget != null)
        {
            // Picks a sprite in proportion to progress: with 5 sprites at half reload, the index
            // is RoundToInt(0.5 × 4) = 2.
            reloadSpriteTarget.sprite = reloadSprites[Mathf.RoundToInt(reloadPercentage * (reloadSprites.Length - 1))];
        }

        animator.SetBool("ready", reloadPercentage >= 1f);

        // readyAudio plays only on the frame the reload goes from below 1 to 1, not on every frame
        // while ready.
        if(lastReloadPercentage < 1f && reloadPercentage >= 1f)
        {
            AudioManager.Play(readyAudio, customAudioPosition ? audioPosition : transform.position);
        }
    }

    void UpdateReloadPercentage()
    {
        lastReloadPercentage = reloadPercentage;

        // The fraction of reloadTime since the last trigger, clamped to 0–1; for example, 1.5 s
        // into a 3 s reload gives 0.5.
        reloadPercentage = Mathf.Clamp((Time.time - reloadStartTime) / reloadTime, 0f, 1f);
    }

    public void Interact()
    {
        if(reloadPercentage < 1f)
        {
            return;
        }

        // Only the server acts. The check in RpcInteract keeps a host from running DoInteract
        // twice.
        if(NetManager.shared.IsServer())
        {
            RpcInteract();
            DoInteract();
        }
    }

    [UNet.ClientRpc]
    void RpcInteract()
    {
        if(!NetManager.shared.IsServer())
        {
            DoInteract();
        }
    }

    void DoInteract()
    {
        for(int i=0; i<triggers.Length; i++)
        {
            EventManager.shared.TriggerEvent(Notifications.TriggerEvent, new Hashtable()
            {
                {"trigger", triggers[i]}
            });
        }
    }

    public void TriggerEvent(Hashtable data)
    {
        reloadStartTime = Time.time;

        // Recomputing here drops reloadPercentage back near zero, so another Interact in the same
        // frame is rejected.
        UpdateReloadPercentage();

        AudioManager.Play(triggerAudio, customAudioPosition ? audioPosition : transform.position);

        // The press effect is shown only for switches that players trigger.
        if(effectSpawner && !autoTrigger)
        {
            effectSpawner.Spawn("press");
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        PlayerController player = other.gameObject.GetComponentInParent<PlayerController>();

        if(player != null)
        {
            Interact();
        }
    }
}
