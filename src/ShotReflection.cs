/*
 * Sends projectiles that touch this object back, up to an optional per-map limit. Collisions and
 * triggers both go through HandleReflection. It rejects projectiles already handled in this
 * physics step or failing CanReflect, then calls Projectile.Reflect, plays audio and raises a
 * flag. The next FixedUpdate turns that flag into one count increase and clears the handled list.
 * Losing health also raises the count, and a map reset zeroes it. The indicator object is shown
 * only while reflection is still possible.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using QUAMEBEX;

public class ShotReflection : MonoBehaviour
{
    public int reflectionLimit;
    public float velocityMultiplier = 0.5f;
    public float reflectionTime = 0.25f;
    public AudioEvent reflectAudioEvent;
    public GameObject reflectionIndicator;
    public bool singleCollision;

    [HideInInspector]
    public PlayerController owner;

    /// <summary>
    /// Set by HandleReflection and OnHealthDown and applied once in FixedUpdate, so several hits
    /// within one physics step add only one to the count.
    /// </summary>
    private int reflectionCount;
    private bool increaseReflectionCount;
    private Mortality mortality; 
    private Collider2D _collider2D;
    private List<Projectile> justHandled = new List<Projectile>(); 

    private void Awake()
    {
        _collider2D = GetComponent<Collider2D>();
        mortality = GetComponent<Mortality>();

        if(mortality != null)
        {
            mortality.OnHealthDown += OnHealthDown;
        }

        EventManager.shared.StartListening(this, Notifications.MapResetEvent, MapResetEvent);
    }

    private void OnEnable()
    {
        justHandled.Clear();
    }

    private void OnHealthDown()
    {
        increaseReflectionCount = true;
    }

    public void MapResetEvent(Hashtable data)
    {
        reflectionCount = 0;
        increaseReflectionCount = false;
        UpdateAppearance();
    }

    public void IncreaseReflectionCount()
    {
        reflectionCount++;
        UpdateAppearance();
    }

    void FixedUpdate()
    {
        if(increaseReflectionCount)
        {
            increaseReflectionCount = false;
            IncreaseReflectionCount();
        }

        justHandled.Clear();
    }

    private void UpdateAppearance()
    {
        if(reflectionIndicator != null)
        {
            reflectionIndicator.SetActive(CanReflect());
        }
    }

    public bool CanReflect()
    {
        if(!gameObject.activeSelf || !enabled)
        {
            return false;
        }

        // A limit of zero or less means unlimited. With a limit of 3, counts 0 to 2 can still
        // reflect.
        return (reflectionLimit <= 0 || reflectionCount < reflectionLimit);
    }

    /// <summary>
    /// The call with no arguments resolves to the overload above, so this one runs only when an
    /// argument is written.
    /// </summary>
    public bool CanReflect(Projectile projectile = null)
    {
        if(!gameObject.activeSelf || !enabled)
        {
            return false;
        }

        bool check = (reflectionLimit <= 0 || reflectionCount < reflectionLimit);

        if(projectile != null)
        {
            check = (check && projectile.owner != owner);

            Mortality projectileMortality = projectile.GetComponent<Mortality>();

            if(projectileMortality != null)
            {
                // A projectile with health above 1 that matches or exceeds this object's health
                // passes through; with no Mortality here, any projectile with health above 1 does.
                // For example, health 3 against 2 is not reflected, while health 1 can always be.
                bool stronger = (projectileMortality.health > 1 && (mortality == null || projectileMortality.health >= mortality.health));

                check = (check && !stronger);
            }

            check = (check && projectile.damage != 0);
        }

        return check;
    }

    public bool JustHandled(Projectile projectile)
    {
        return justHandled.Contains(projectile);
    }

    void HandleReflection(Collider2D collider2D)
    {
        if(collider2D.gameObject.CompareTag(Constants.Tag_Projectile))
        {
            Projectile projectile = collider2D.gameObject.GetComponentInParent<Projectile>();

            if(JustHandled(projectile))
            {
                return;
            }

            if(!CanReflect(projectile))
            {
                return;
            }

            justHandled.Add(projectile);
            increaseReflectionCount = true;

            projectile.Reflect(velocityMultiplier, reflectionTime, singleCollision ? null : gameObject, owner != null ? owner.playerIndex : PlayerIndex.None);

            if(projectile.damage > 0 && mortality != null)
            {
                mortality.DecrementHealth(-projectile.damage, projectile.OwnerPlayerIndex());
            }

            AudioManager.Play(reflectAudioEvent, gameObject.transform.position);

            // Passing null instead of this object to Reflect, and ignoring this collider pair
            // afterwards, stops the same projectile from being handled here again.
            if(singleCollision)
            {
                Physics2D.IgnoreCollision(_collider2D, collider2D, true);
            }
        }
    }

    void OnCollisionEnter2D(Collision2D collision2D)
    {
        HandleReflection(collision2D.collider);
    }

    void OnTriggerEnter2D(Collider2D collider2D)
    {
        HandleReflection(collider2D);
    }
}
