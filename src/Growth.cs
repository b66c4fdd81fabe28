/*
 * Grows an object through a series of sprite stages over growthTime seconds, cross-fading each
 * stage into the next on a second renderer. Its collider is enabled once it is half grown. A
 * projectile or player touching it, or a call to Interact, kills it through Mortality, and the
 * death callback restarts growth from zero and revives it. Disabling also restarts growth unless a
 * menu scene change has been announced, and a map reset makes it fully grown. Nav-map build events
 * switch the collider on during the build and off afterwards.
 */
using System.Collections;
using UnityEngine;

public class Growth : MonoBehaviour
{
    public float growthTime = 10f;
    public float pushTime = 0.5f;
    /// <summary>
    /// Growth fraction at which Update turns the collider on.
    /// </summary>
    private float breakingPoint = 0.5f;

    public SpriteRenderer blendSpriteRenderer = null;
    public Sprite[] stages;

    private float startTime;
    private float percentage;
    private float stepPercentage;
    private float stepValue;
    private int spriteIndex;

    private SpriteRenderer spriteRenderer;
    private Mortality mortality;
    private Collider2D boxCollider2D;

    private Color startColor;
    private bool firstStart = true;
    private bool autoEnables = true;

    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        mortality = GetComponent<Mortality>();
        boxCollider2D = GetComponent<Collider2D>();
        startColor = spriteRenderer.color;

        mortality.OnDeath += Initialize;
        EventManager.shared.StartListening(this, Notifications.StartBuildingNavMapEvent, StartBuildingNavMapEvent);
        EventManager.shared.StartListening(this, Notifications.DoneBuildingNavMapEvent, DoneBuildingNavMapEvent);
        EventManager.shared.StartListening(this, Notifications.MapResetEvent, MapResetEvent);
        EventManager.shared.StartListening(this, Notifications.MenuSceneWillChangeEvent, MenuSceneWillChangeEvent);

        // Percent span of one stage step; with 5 stages each step covers 25.
        stepValue = 100f / (stages.Length - 1);
        firstStart = true;
    }

    void OnApplicationQuit()
    {
        firstStart = true;
    }

    void Initialize()
    {
        Initialize(0f);
    }

    void Initialize(float initialPercentage)
    {
        percentage = initialPercentage;
        // Moving startTime back makes Update compute initialPercentage right away; 1 gives full
        // growth.
        startTime = Time.time - (growthTime * initialPercentage);
        stepPercentage = 0f;
        // The first Initialize after Awake skips the revive, and OnApplicationQuit sets firstStart
        // back.
        if (!firstStart)
        {
            mortality.DoRevive();
        }
        firstStart = false;
    }

    public void Interact()
    {
        mortality.Kill();
    }
    
    void MenuSceneWillChangeEvent(System.Collections.Hashtable data)
    {
        autoEnables = false;
    }

    void StartBuildingNavMapEvent(System.Collections.Hashtable data)
    {
        boxCollider2D.enabled = true;
    }

    void DoneBuildingNavMapEvent(System.Collections.Hashtable data)
    {
        boxCollider2D.enabled = false;
    }

    void MapResetEvent(System.Collections.Hashtable data)
    {
        Initialize(1f);
    }

    void OnDisable()
    {
        if (autoEnables)
        {
            Initialize();
        }
    }

    void Update()
    {
        // For example, 4 s into a 10 s growth gives 0.4.
        percentage = (Time.time - startTime) / growthTime;
        percentage = Mathf.Clamp(percentage, 0f, 1f);

        // With 5 stages and 0.4, the index is (int)1.6 = 1.
        spriteIndex = (int) (percentage * (stages.Length - 1));
        spriteRenderer.sprite = stages[spriteIndex];

        if (spriteIndex < stages.Length - 1)
        {
            // Progress within the current step: 40 % 25 = 15, and 15 / 25 = 0.6, so the next stage
            // shows at alpha 0.6 and the current one at 0.65.
            stepPercentage = percentage * 100f % stepValue / stepValue;

            blendSpriteRenderer.sprite = stages[spriteIndex + 1];
            blendSpriteRenderer.color = startColor.SetAlpha(stepPercentage);
            spriteRenderer.color = startColor.SetAlpha(1.25f - stepPercentage);
        }
        else
        {
            blendSpriteRenderer.color = startColor.SetAlpha(0f);
            spriteRenderer.color = startColor.SetAlpha(1f);
        }

        // Set on every frame, so while Update runs it replaces whatever the nav-map handlers set.
        boxCollider2D.enabled = percentage >= breakingPoint;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag(Constants.Tag_Projectile) || other.CompareTag(Constants.Tag_Player))
        {
            // Kill raises OnDeath, which calls Initialize; Update later recomputes percentage from
            // startTime.
            mortality.Kill();
            percentage = 0f;
        }
    }
}
