/*
 * Runs a creature that living players tame by standing in its trigger; when taming is complete,
 * the server replaces it with a networked reward object. OnTriggerStay2D raises a taming flag that
 * Update consumes and clears every frame. Progress therefore grows only while a living player
 * keeps overlapping, and decays otherwise. Update also drives the progress display, throttled
 * rumble audio, shaking and particles from that progress.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PitBeast : NetworkBehaviour
{
    public GameObject rewardObject;

    public float timeToTame = 5f;
    public float regressionRate = 1f;
    public ProgressSprites progressSprites;

    public GameObject mainSprite;
    public float shakeDistance = 0.1f;

    public AudioEvent rubbleAudio;
    public float audioLoopTime = 0.1f;

    float timeTamed;
    bool taming;
    float progress;

    private Vector3 mainSpriteHomePosition;
    private float lastAudioTime;
    private float startTime;

    private EffectSpawner effectSpawner;
    private Animator animator;
    private ParticleSystem particles;
    private ParticleSystem.EmissionModule emitter;

    PlayerController tamer;

    #region Monobehaviour methods

    void Awake ()
    {
        // initial position of the little sprite
        mainSpriteHomePosition = mainSprite.transform.localPosition;

        // set initial times
        lastAudioTime = Time.time;
        startTime = Time.time;

        // store components
        effectSpawner = GetComponent<EffectSpawner>();
        animator = GetComponentInChildren<Animator>();
        particles = GetComponentInChildren<ParticleSystem>();
        emitter = particles.emission;
    }

    void OnEnable()
    {
        Tools.EnabledEvent(this, true);
    }

    void OnDisable()
    {
        Tools.DisabledEvent(this, true);
        effectSpawner.Spawn("open");
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        effectSpawner.Spawn("appear");
    }

    #endregion

    float Progress()
    {
        return Mathf.Clamp(timeTamed / timeToTame, 0f, 1f);
    }

    void Update ()
    {
        // advance progress
        timeTamed += taming ? Time.deltaTime : -Time.deltaTime * regressionRate;
        // Example with timeToTame 5 and regressionRate 1: two seconds of taming give timeTamed 2
        // (progress 0.4), and one second away drops it to 1 (0.2). The clamp keeps it within
        // 0..timeToTame.
        timeTamed = Mathf.Clamp(timeTamed, 0f, timeToTame);
        // Cleared every frame, so taming stops as soon as no trigger callback sets it again.
        taming = false;
        progress = Progress();
        
        if (progress > 0)
        {
            // update progress sprites
            progressSprites.percentage = progress;

            // loop audio, with an interval
            if (Time.time - lastAudioTime > audioLoopTime)
            {
                AudioManager.Play(rubbleAudio, transform.position);
                lastAudioTime = Time.time;
            }
        }

        // intro animation if not tamed yet
        animator.enabled = (progress <= 0);
        // Particles also run for the first second after Awake, regardless of taming.
        emitter.enabled = (progress > 0) || (Time.time - startTime < 1f);
        // While progress is above zero, x is picked at random in ±shakeDistance every frame, and y
        // and z keep their home values. At zero progress the sprite sits at home.
        mainSprite.transform.localPosition = (progress <= 0) ? mainSpriteHomePosition : new Vector3(Random.Range(-shakeDistance, shakeDistance), mainSpriteHomePosition.y, mainSpriteHomePosition.z);

        // spawn new transmogrifier
        if (NetManager.shared.IsServer() && progress >= 1)
        {
            // Only the server spawns the reward and removes the beast; NetworkServer.Spawn makes
            // the reward appear on clients too.
            GameObject transmogrifier = Instantiate(rewardObject, transform.position, Quaternion.identity);
            NetworkServer.Spawn(transmogrifier);
            Destroy(gameObject);
        }
	}

    void OnTriggerStay2D (Collider2D other)
    {
        if (other.CompareTag(Constants.Tag_Player))
        {
            tamer = other.GetComponentInParent<PlayerController>();

            // A dead player's overlap does not count, so progress keeps decaying.
            if (tamer.mortality.dead)
            {
                return;
            }

            taming = true;
        }
    }
}
