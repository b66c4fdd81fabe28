using UnityEngine.Networking;

// A player index with a value and a string: the lobby's join request and the rtt reports.
public class PlayerIndexMessage : MessageBase
{
	public int playerIndex;
	public int intValue;
	public string stringValue = string.Empty;

	public override void Serialize(NetworkWriter writer)
	{
		writer.WritePackedUInt32((uint)playerIndex);
		writer.WritePackedUInt32((uint)intValue);
		writer.Write(stringValue);
	}

	public override void Deserialize(NetworkReader reader)
	{
		playerIndex = (int)reader.ReadPackedUInt32();
		intValue = (int)reader.ReadPackedUInt32();
		stringValue = reader.ReadString();
	}
}
