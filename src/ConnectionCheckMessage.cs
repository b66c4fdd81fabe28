/*
 * Sends a client's GUID, the server version and two status flags as one UNET message, writing and
 * reading them in the same fixed order so both ends agree on the layout.
 */
using UnityEngine.Networking;

// Create a class for your message type.
public class ConnectionCheckMessage : MessageBase
{
	public string clientGUID = string.Empty;
	public int serverVersion = 0;

	public bool serverFull = false;
	public bool matchStarted = false;

	// Optional: Serialize method
	public override void Serialize(NetworkWriter writer)
	{
		writer.WritePackedUInt32((uint)serverVersion);
		writer.Write(clientGUID);
		writer.Write(serverFull);
		writer.Write(matchStarted);
	}

    // Optional: Deserialize method
	public override void Deserialize(NetworkReader reader)
    {
    	// Fields must be read in the exact order Serialize wrote them, because swapping any step
    	// misaligns every later value.
    	serverVersion = (int) reader.ReadPackedUInt32();
		clientGUID = reader.ReadString();
		serverFull = reader.ReadBoolean();
		matchStarted = reader.ReadBoolean();
    }
}
