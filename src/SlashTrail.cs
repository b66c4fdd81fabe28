/*
 * Moves a networked particle trail in a straight line and ends it on its first qualifying hit.
 * Clients resolve the owner and tint the particles from the synced player index when the object
 * starts, and every peer then translates the trail locally each frame. A hit detected on any peer
 * can show the local post-impact effect, but only the server ends the trail, sending an RPC so
 * each client runs the same shutdown once.
 */
using UnityEngine;
using DG.Tweening;
using Rewired;
using Rewired.UI;
using UnityEngine.Networking;
using UnityEngine.UI;
using QUAMEBEX;

public class SlashTrail : NetworkBehaviour
{
	public GameObject trailImpactEffect;
	public GameObject trailPostImpactEffect;

	public AudioEvent trailAudio;
	public AudioEvent trailDoneAudio;

	[SyncVar]
	public PlayerIndex playerIndex;

	[SyncVar]
	public Vector3 direction;

	[SyncVar]
	public float speed = 1.0f;

	/// <summary>
	/// Looked up from playerIndex in Initialize and used to ignore the shooter's own colliders.
	/// </summary>
	PlayerController owner;

	bool dead = false;

	ParticleSystem particles;

	void Awake()
	{
		particles = GetComponent<ParticleSystem>();
		trailCollider = GetComponent<Collider2D>();
	}

	public override void OnStartClient ()
	{
		Initialize();
	}

	void Initialize()
	{
		owner = GameState.shared.PlayerControllerForIndex(playerIndex);

		ParticleSystem.MainModule main = particles.main;
		main.startColor = DataManager.ColorForPlayerIndex(playerIndex);

		AudioManager.Play(trailAudio, transform.position);
	}

	void Update ()
	{
		if (dead)
		{
			return;
		}

		// Moves in local space by direction times speed, so direction (1,0,0) with speed 2
		// advances 2 units per second; movement stops once dead is set.
		transform.Translate(direction * speed * Time.deltaTime);
	}

	void Die()
	{
		if (NetManager.shared.IsServer())
		{
			RpcDie();
			DoDie();

			// The three-second delay lets the stopped particle system finish before the networked
			// object is removed.
			Destroy(gameObject, 3.0f);
		}
	}

	[ClientRpc]
	void RpcDie()
	{
		// The host already ran DoDie inside Die, so it skips the RPC copy and avoids a second
		// sound and impact effect.
		if (!NetManager.shared.IsServer())
		{
			DoDie();
		}
	}

	void DoDie()
	{
		dead = true;
		particles.Stop();
		trailCollider.enabled = false;

		AudioManager.Play(trailDoneAudio, transform.position);

		GameObject newHitFX = ObjectPool.shared.GetPooledObject(trailImpactEffect);
		newHitFX.transform.position = transform.position;
		newHitFX.SetActive(true);
	}

	Collider2D trailCollider;

	void OnTriggerEnter2D (Collider2D other)
	{
		if (dead)
		{
			return;
		}

		if (other.isTrigger)
		{
			return;
		}

		if (other.gameObject.CompareTag(Constants.Tag_Projectile))
		{
			return;
		}
		
		if (other.gameObject.CompareTag(Constants.Tag_Player) && other.GetComponentInParent<PlayerController>() == owner)
		{
			return;
		}

		if (other.gameObject.CompareTag(Constants.Tag_Player) && other.GetComponentInParent<PlayerController>() != owner && trailPostImpactEffect != null)
		{
			GameObject newPostImpactFX = ObjectPool.shared.GetPooledObject(trailPostImpactEffect);
			newPostImpactFX.GetComponent<PositionFollower>().parent = other.gameObject;
			newPostImpactFX.GetComponent<ParticleSystem>().Play();
			newPostImpactFX.SetActive(true);
		}

		Die();
	}

	// weaver-generated SyncVar setters (UNet)
	public PlayerIndex NetworkplayerIndex { get { return playerIndex; } set { playerIndex = value; } }
	public Vector3 Networkdirection { get { return direction; } set { direction = value; } }
}
