/*
 * Turns a fire request into projectiles. Timing checks scale reload and recoil by the owner's
 * power-up multiplier, and Fire spreads projectileCount directions around the aim.
 * CreateProjectile takes each projectile from the object pool, initializes it over the network and
 * spawns it. Projectiles are made only on the server, while the muzzle flash spawns on every
 * caller, and owner must be set before use.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Networking;

#pragma warning disable 0618 // Obsolete warnings

public class Weapon : MonoBehaviour {

	public string 	title					= "Weapon";

  public GameObject  projectile;
  public GameObject  ghostProjectile;

  [HideInInspector]
  public PlayerController   owner;

  public float      spread;
  public bool       uniformSpread;

  public int        projectileCount;

  public float      reloadTime      = 2;
  public float      recoilTime      = 0.25f;
  public float      velocity        = 10;

  public float      recoilForce     = 250;

  [HideInInspector]
  public float      lastFireTime;

  public float verticalOffset;

  EffectSpawner effectSpawner;

  // Use this for initialization
  void Awake () {
    owner = null;
    effectSpawner = GetComponent<EffectSpawner>();
  }

  public bool Recoiling(float time) {
    // Example: recoilTime 0.25 with a multiplier of 0.5 means recoil lasts 0.125 seconds after
    // lastFireTime.
    return time - lastFireTime < recoilTime * owner.powerups.reloadTime;
  }

  public bool CanFire(float time) {
    // With reloadTime 2 and a multiplier of 0.5, firing is allowed again one second after
    // lastFireTime.
    return time - lastFireTime >= reloadTime * owner.powerups.reloadTime;
  }

  public void Fire(Vector2 direction, Vector3 location) {
    for (int i = 0; i < projectileCount; i++) {
      // Random spread gives each axis its own offset in [-spread/2, spread/2].
      float xSpread = (uniformSpread ? 1 : Random.value) * spread - spread / 2;
      float ySpread = (uniformSpread ? 1 : Random.value) * spread - spread / 2;

      if (uniformSpread) {
        // Evenly spaced instead: spread 1 with three projectiles gives -0.5, 0 and 0.5, the same
        // on both axes; a single projectile gets 0.
        xSpread = ySpread = projectileCount > 1 ? spread / (projectileCount - 1) * i - spread / 2 : 0;
      }

      Vector2 newDirection = new Vector2(direction.x + xSpread, direction.y + ySpread);
      newDirection.Normalize();

      if (NetManager.shared.IsServer()) {
        CreateProjectile(location, newDirection, healthBoost: owner.ShotHealthBoost());
      }
    }
    effectSpawner.Spawn("flash", location + direction.ToVector3());
  }

  public Projectile CreateProjectile(Vector3 location, Vector2 direction, float newVelocity = -1, int healthBoost = 0, QUAMEBEX.PlayerIndex overridePlayerIndex = QUAMEBEX.PlayerIndex.None) {
    // Any negative velocity means the weapon's own velocity is used.
    newVelocity = (newVelocity < 0) ? velocity : newVelocity;

    var projectileRotation = Quaternion.FromToRotation(Vector3.right, direction.ToVector3());
    var projectileObject = ObjectPool.shared.GetPooledObject(owner.isGhost ? ghostProjectile : this.projectile);
    projectileObject.transform.position = location;
    projectileObject.transform.rotation = projectileRotation;

    var projectile = projectileObject.GetComponent<Projectile>();
    if (overridePlayerIndex != QUAMEBEX.PlayerIndex.None) {
      // An override index also skips the owner's shot velocity multiplier.
      projectile.NetInit(overridePlayerIndex, direction.x, direction.y, newVelocity, healthBoost);
    }
    else {
      projectile.NetInit(owner.playerIndex, direction.x, direction.y, newVelocity * owner.powerups.shotVelocity, healthBoost);
    }

    // The projectile is activated, then spawned for clients; Spawn needs a running server.
    projectileObject.SetActive(true);
    NetworkServer.Spawn(projectileObject);
    return projectile;
  }
}
