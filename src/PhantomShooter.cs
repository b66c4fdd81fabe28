/*
 * Shows a short-lived copy of a player that fires one shot and then fades away. Initialize must
 * run after Awake: it tints the material with the owner's colors, flips the sprite toward the aim,
 * hands the owner to the weapon and caches the wait. It then starts a coroutine that fires, waits,
 * fades and finally destroys the object through the network manager.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class PhantomShooter : MonoBehaviour {

    [HideInInspector]
    public PlayerController owner;
    public Weapon weapon;
    public GameObject projectile;

    private WaitForSeconds showTimeWait;

    private Animator animator;
    private SpriteRenderer spriteRenderer;
    private EffectSpawner effectSpawner;

    void Awake()
    {
        // The weapon fires whatever projectile this shooter holds, so the prefab reference is
        // handed over before any Fire call.
        weapon.projectile = projectile;
        animator = GetComponent<Animator>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        effectSpawner = GetComponent<EffectSpawner>();
    }

    void OnDisable()
    {
        // Stopping the fade tween and the coroutine keeps a disabled shooter from fading further
        // or destroying itself later.
        spriteRenderer.material.DOKill();
        StopAllCoroutines();
    }

    /// <summary>
    /// Setup values of this phantom shooter
    /// </summary>
    /// <param name="direction">Aimed direction</param>
    public void Initialize(PlayerController newOwner, Vector2 direction) {
        owner = newOwner;
        Color maskColor = DataManager.ColorForPlayerIndex(owner.playerIndex);
		spriteRenderer.material.SetColor("_MaskColor", maskColor);
		spriteRenderer.material.SetColor("_TrimColor", owner.characterInfo.TrimColorForPlayerIndex(owner.playerIndex));
		spriteRenderer.material.SetColor("_TrimColor2", owner.characterInfo.TrimColor2ForPlayerIndex(owner.playerIndex));

		spriteRenderer.flipX = direction.x < 0;
        weapon.owner = owner;
        showTimeWait = new WaitForSeconds(owner.defaultShowTime);
        StartCoroutine("ShootCoroutine", direction);
    }

    IEnumerator ShootCoroutine(Vector2 direction) {
        // fire
        weapon.Fire(direction, transform.position);
        animator.SetFloat("directionX", direction.x);
        animator.SetFloat("directionY", direction.y);
        animator.SetTrigger("fire");
        effectSpawner.Spawn("dust");
        yield return showTimeWait;

        // The fade to full _Invisibility lasts one show time, so it ends during the first of the
        // two waits below. The object lives three show times in all, e.g. 1.5 s for a show time of
        // 0.5 s.
        spriteRenderer.material.DOFloat(1f, "_Invisibility", owner.defaultShowTime);
        yield return showTimeWait;
        yield return showTimeWait;
        NetManager.shared.DestroyGameObject(this.gameObject);
    }
}
