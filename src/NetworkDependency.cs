/*
 * On `Awake`, deactivates its object on a server when `disableOnHost` is set, or on a remote
 * client when `disableOnClient` is set.
 */
using UnityEngine;

public class NetworkDependency : MonoBehaviour 
{
	public bool disableOnClient = false;
	public bool disableOnHost = false;

	private void Awake()
	{
		if (NetManager.shared.IsServer () && disableOnHost) 
		{
			gameObject.SetActive (false);
		}

		if (NetManager.shared.IsRemoteClient() && disableOnClient) 
		{
			gameObject.SetActive (false);
		}
	}
}
