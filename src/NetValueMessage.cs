/*
 * Packs an int, a short and two strings into one UNET message. The wire order is int, both
 * strings, then short, and Deserialize reads them back in that order.
 */
using UnityEngine.Networking;

// Create a class for your message type.
public class NetValueMessage : MessageBase
{
	public int intValue;
	public short shortValue;

	public string stringValue = string.Empty;
	public string stringValue2 = string.Empty;

    // Optional: Serialize method
	public override void Serialize(NetworkWriter writer)
    {
		writer.WritePackedUInt32((uint)intValue);
		writer.Write(stringValue);
		writer.Write(stringValue2);
		writer.WritePackedUInt32((uint)shortValue);
    }

    // Optional: Deserialize method
	public override void Deserialize(NetworkReader reader)
    {
		intValue = (int) reader.ReadPackedUInt32();
		stringValue = reader.ReadString();
		stringValue2 = reader.ReadString();
		// The short travels as a packed uint. For example, -1 casts to 4294967295 on write, and
		// casting it back to short restores -1.
		shortValue = (short) reader.ReadPackedUInt32();
    }
}
