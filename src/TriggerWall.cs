/*
 * Raises and lowers a wall in response to named trigger events and map resets. SetState switches
 * the collider, the sorting layer and the animation. Raising enables the collider after a short
 * delay and then pushes players and one nearby carrier off the spot. On contact the wall pushes
 * players, kills ghost players and stuns their owners to an open spot, clears teleport markers,
 * and kills objects carrying a Mortality component that enter its triggers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Rewired;
using Rewired.UI;


public class TriggerWall : MonoBehaviour {

	[Header("Trigger Wall Settings")]
	public string trigger = "triggerWall";
	public float pushTime = .5f;
	public Collider2D coll2D;
	public TriggerWallState initialState;

	public string upSortingLayerName = "Characters";
	public int upSortingOrder = -1;

	public string downSortingLayerName = "Under";
	public int downSortingOrder = 0;

	float colliderDelay = 0.1f;
	WaitForSeconds colliderDelayWait;

	Animator animator;
	SpriteRenderer spriteRenderer;

	TriggerWallState state = TriggerWallState.None;

	YSorting ySorting;

	void Awake()
	{
		animator = GetComponent<Animator>();
		spriteRenderer = GetComponent<SpriteRenderer>();

		ySorting = GetComponent<YSorting>();

		// The animator starts off so the initial state applied below shows without playing an Up
		// or Down animation.
		animator.enabled = false;

		colliderDelayWait = new WaitForSeconds(colliderDelay);

		SetState(initialState, false);

		EventManager.shared.StartListening(this, Notifications.TriggerEvent, (data) =>
		{
		 	TriggerEvent(data);
		});
		
		EventManager.shared.StartListening(this, Notifications.MapResetEvent, (data) =>
		{
			MapResetEvent(data);
		});
	}

	void OnEnable()
	{
		Tools.EnabledEvent(this);
	}

	void OnDisable()
	{
		Tools.DisabledEvent(this);	
	}

	void SetState(TriggerWallState newState, bool animate)
	{
		// Because state starts as None, the first call applies initialState unless that is None
		// too.
		if (state == newState)
		{
			return;
		}

		state = newState;

		switch (newState)
		{
			case TriggerWallState.Down:
			{
				if (animate)
				{
					animator.enabled = true;
					animator.SetTrigger("Down");
				}

				// Cancels a pending delayed enable from an earlier Up so the collider cannot
				// switch back on after lowering.
				StopCoroutine("ToggleColliderCoroutine");
				coll2D.enabled = false;

				spriteRenderer.sortingLayerName = downSortingLayerName;
				spriteRenderer.sortingOrder = downSortingOrder;

				ySorting.YSort();
				
				break;
			}
			case TriggerWallState.Up:
			{
				if (animate)
				{
					animator.enabled = true;
					animator.SetTrigger("Up");
				}

				EnableCollider();

				spriteRenderer.sortingLayerName = upSortingLayerName;
				spriteRenderer.sortingOrder = upSortingOrder;

				ySorting.YSort();

				break;
			}
		}
	}

	void EnableCollider()
	{
		ToggleCollider(true);
	}

	void DisableCollider()
	{
		ToggleCollider(false);
	}

	void ToggleCollider(bool isOn)
	{
		StartCoroutine("ToggleColliderCoroutine", isOn);
	}

	IEnumerator ToggleColliderCoroutine(bool isOn)
	{
		// The collider comes on colliderDelay (0.1 s) after raising, and the push then waits until
		// the end of that frame.
		yield return colliderDelayWait;

		coll2D.enabled = isOn;

		yield return new WaitForEndOfFrame();

		if (isOn)
		{
			Tools.PushPlayersAway(transform.position, pushTime, 0.5f);

			PushCarriersAway();
		}
	}

	void PushCarriersAway()
	{
		List<Carrier> carriers = DataManager.shared.ObjectsOfType<Carrier>();
		
		for (int i = 0; i < carriers.Count; i++) {
			// Only the first carrier within 0.5 units is dropped.
			if (Vector3.Distance(transform.position, carriers[i].transform.position) < 0.5f) {
				carriers[i].Drop(true);
				break;
			}
		}
	}

	void OnCollisionEnter2D(Collision2D collision)
	{
		if (collision.gameObject.CompareTag(Constants.Tag_Player))
		{
			Tools.PushPlayersAway(transform.position, pushTime, 0.1f);
		} else
		{
			GhostPlayer ghostPlayer = collision.gameObject.GetComponentInParent<GhostPlayer>();
			
			if (ghostPlayer != null)
			{
				PlayerController pc = ghostPlayer.owner;

				ghostPlayer.Die();
				
				// The owner is read before Die so it can still be stunned toward the open location
				// nearest its position.
				pc.StunToPosition(CommonSceneController.shared.mapInformation.ClosestOpenLocation(pc.transform.position), pushTime);
			}
		}
	}

	void OnTriggerEnter2D(Collider2D collider)
	{
		if (collider.gameObject.GetComponent<TeleportTarget>() != null)
		{
			collider.gameObject.GetComponent<TeleportTarget>().Clear();
			return;
		}

		if (collider.gameObject.GetComponent<Mortality>() != null)
		{
			collider.gameObject.GetComponent<Mortality>().Kill();
		}
	}

	public void TriggerEvent(Hashtable data)
	{
		if ((string)data["trigger"] != trigger)
		{
			return;
		}

		// A matching trigger toggles the wall, and from None it goes Down.
		SetState(state == TriggerWallState.Down ? TriggerWallState.Up : TriggerWallState.Down, true);
	}

	public void MapResetEvent(Hashtable data)
	{
		// Returns to initialState with animation; nothing happens if the wall is already there.
		SetState(initialState, true);
	}
}
