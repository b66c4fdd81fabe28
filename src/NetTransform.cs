/*
 * Keeps a position in step from server to clients. The server broadcasts x and y through an RPC
 * once more than `syncFrequency` seconds have passed. Each client eases toward the last received
 * point in `LateUpdate`, and jumps there when it is more than `snapDistance` away. Only x and y
 * are stored, so `netPosition.z` keeps its initial 0 and both the easing and the immediate snap
 * use it.
 */
using UnityEngine;
using UnityEngine.Networking;

public class NetTransform : NetworkBehaviour 
{
	public Rigidbody2D rbody2D;

	public float syncFrequency = 0.1f;
	public float lerpSpeed = 0.1f;
	public float snapDistance = 0.5f;

	private float lastSyncTime = 0f;
	private Vector3 netPosition = Vector3.zero;

	private void OnEnable()
	{
		DoSyncPosition (transform.position, true);
	}

	private void FixedUpdate()
	{
		if (!NetManager.shared.IsServer())
		{
			return;
		}

		// Throttle: at the default 0.1 the position goes out about ten times a second.
		if (Time.time - lastSyncTime > syncFrequency) 
		{
			SyncPosition ();
		}
	}

	private void LateUpdate()
	{
		if (NetManager.shared.IsServer()) 
		{
			return;
		}

		if (rbody2D != null) 
		{
			// Marks the body kinematic while the transform is written, then restores it.
			rbody2D.isKinematic = true;
		}
		// The easing step is `lerpSpeed` × deltaTime. With 0.1 and 0.016 s, each frame closes
		// about 0.16% of the gap. A factor of 1 applies the full gap in one step.
		transform.position = Vector3.Lerp(transform.position, netPosition, (Vector3.Distance(transform.position, netPosition) > snapDistance) ? 1f : lerpSpeed * Time.deltaTime);
		if (rbody2D != null) 
		{
			rbody2D.isKinematic = false;
		}
	}

	private void SyncPosition(bool immediate = false)
	{
		SyncPosition (transform.position, immediate);
	}

	public void SyncPosition(Vector3 newPosition, bool immediate = false)
	{
		lastSyncTime = Time.time;
		// Sends the RPC to clients and also updates the server's own copy, so both hold the same
		// target.
		RpcSyncPosition (newPosition.x, newPosition.y, immediate);

		DoSyncPosition (newPosition.x, newPosition.y, immediate);
	}

	[ClientRpc]
	private void RpcSyncPosition(float x, float y, bool immediate)
	{
		// A host runs both sides and already applied the value locally.
		if (NetManager.shared.IsServer()) 
		{
			return;
		}

		DoSyncPosition (x, y, immediate);
	}

	public void DoSyncPosition(Vector3 newPosition, bool immediate)
	{
		DoSyncPosition (newPosition.x, newPosition.y, immediate);
	}

	private void DoSyncPosition(float x, float y, bool immediate)
	{
		netPosition.x = x;
		netPosition.y = y;

		if (immediate) 
		{
			transform.position = netPosition;
		}
	}
}
