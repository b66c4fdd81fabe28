/*
 * Networked wanderer that repeatedly waits a random time, picks a new target and tweens there,
 * switching the animator between its idle and moving triggers. Targets come from the map's closest
 * open location or from a free neighbouring grid cell. Only the server chooses moves: it sends
 * each one to clients by RPC and runs it locally. target and moveTime are synced, so a client that
 * starts late begins with the latest move. Touching anything other than a projectile stuns nearby
 * players and can kill this object.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.Linq;

using DG;
using DG.Tweening;
using MEC;
using Coroutine = MEC.Timing;


public class Wandering : NetworkBehaviour
{

	[Header("Animation")]
	public string idleTrigger = "idle";
	public string movingTrigger = "moving";
	public int moveDistance = 1;
	public Ease moveEase = Ease.Linear;
	
	public Vector2 moveTimeRange = Vector2.one;
	public Vector2 waitTimeRange = Vector2.one;
	
	public float animationSpeed = 1f;
	
	public bool allowDiagonal = false;
	
	[SyncVar] public Vector3 target = Vector3.zero;
	[SyncVar] public float moveTime = 1f;
	private float waitTime = 1f;
	public bool mapBased = true;
	public bool noCollisionOnSpawn = true;

	public Collider2D mainCollider;
	
	[Header("Collision")]
	public bool destroyOnCollision = true;
	public float stunForce = 500f;
	public float stunTime = 1f;
	
	private Animator animator;
	private Mortality mortality;
	
	private void Awake()
	{
		animator = GetComponent<Animator>();
		mortality = GetComponent<Mortality>();
	}
	
	public override void OnStartClient()
	{
		base.OnStartClient();
		
		Idle();
		// Replays the synced move on start; the collider stays off during it when
		// noCollisionOnSpawn is set.
		DoMove(target, moveTime, !noCollisionOnSpawn);
		// The loop runs on every client, but Move only acts on the server.
		StartCoroutine(nameof(MoveCoroutine));
	}
	
	private IEnumerator MoveCoroutine()
	{
		while(true)
		{
			waitTime = UnityEngine.Random.Range(waitTimeRange.x, waitTimeRange.y);
			yield return new WaitForSeconds(waitTime);
			
			MoveRandom();
            // Waiting moveTime keeps the next wait from starting before the tween ends.
            yield return new WaitForSeconds(moveTime);
		}
	}
	
	private void Idle()
	{
		animator.speed = animationSpeed;
		animator.SetTrigger(idleTrigger);
		
		if (mainCollider != null) mainCollider.enabled = true;
	}
	
	private void MoveRandom()
	{
		if (mapBased)
		{
			target = CommonSceneController.shared.mapInformation.ClosestOpenLocation(transform.position.Round());
		}
		else
		{
			target = RandomTarget();
		}
		
		moveTime = UnityEngine.Random.Range(moveTimeRange.x, moveTimeRange.y);
		
		Move(target, moveTime);
	}
	
	private Vector3 RandomTarget()
	{
		var startPosition = transform.position.Round();
		var directions = new Vector3[] {Vector3.up, Vector3.right, Vector3.down, Vector3.left};
		
		var foundNewTarget = false;
		// When all four neighbours are occupied, the rounded current position is returned, which
		// keeps the loop below from running forever.
		if (directions.All(direction => Tools.CollidersAtPosition(startPosition + direction).Length > 0)) return startPosition;
		while(!foundNewTarget)
		{
			startPosition = transform.position.Round() + directions[UnityEngine.Random.Range(0, directions.Length)];
			if (Tools.CollidersAtPosition(startPosition).Length == 0)
			{
				foundNewTarget = true;
			}
		}
		
		return startPosition;
	}
	
	private void Move(Vector3 newTarget, float moveTime, bool collision = true)
	{
		if (NetManager.shared.IsServer())
		{
			// The server runs the move itself, and RpcMove skips the server, so a host does not
			// start it twice.
			RpcMove(newTarget, moveTime, collision);
			DoMove(newTarget, moveTime, collision);
		}
	}
	
	[ClientRpc]
	private void RpcMove(Vector3 newTarget, float moveTime, bool collision)
	{
		if (!NetManager.shared.IsServer())
		{
			DoMove(newTarget, moveTime, collision);
		}
	}

	private void DoMove(Vector3 newTarget, float moveTime, bool collision)
	{
		if (mainCollider != null) mainCollider.enabled = collision;
		
		// Scales the walk animation to the duration: with animationSpeed 1 and moveTime 0.5 it
		// plays at 2x, and Idle restores animationSpeed.
		animator.speed = animationSpeed * (1f / moveTime);
		animator.SetTrigger(movingTrigger);
		
		// Kills any unfinished tween so that the new move replaces it.
		DOTween.Kill(this.transform);
		transform.DOMove(newTarget, moveTime).SetEase(moveEase).OnComplete(() => 
		{ 
			Idle(); 
		});	
	}
	
	private void OnCollisionEnter2D(Collision2D collision2D)
	{
		if (collision2D.gameObject.CompareTag(Constants.Tag_Projectile)) return;
		
		if (stunTime > 0f) Tools.StunPlayers(transform.position, 0.25f, stunForce, null, stunTime);
		
		if (destroyOnCollision) mortality.Kill();
	}



} /* Wandering */
