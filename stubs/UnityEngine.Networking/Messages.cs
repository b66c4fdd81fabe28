// Stand-in for UNet's message layer (headless): MessageBase, NetworkWriter/NetworkReader and NetworkMessage.
// Messages are really written to bytes and read back by the receiver, so a message's Serialize/Deserialize pair
// round-trips as it would on the wire.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking {
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public abstract class MessageBase {
        public virtual void Deserialize(NetworkReader reader) {
        }

        public virtual void Serialize(NetworkWriter writer) {
        }
    }

    public class NetworkWriter {
        readonly List<byte> bytes = new List<byte>();

        public void WritePackedUInt32(uint value) {
            // Seven bits go in each byte, lowest first, and the high bit is set on every byte
            // except the last, so 300 gives 0xAC 0x02; UNet packs integers in another layout, so
            // these bytes do not match its wire format.
            while (value >= 0x80) {
                bytes.Add((byte)(value | 0x80));
                value >>= 7;
            }
            bytes.Add((byte)value);
        }

        public void Write(string value) {
            byte[] text = Encoding.UTF8.GetBytes(value ?? string.Empty);
            WritePackedUInt32((uint)text.Length);
            bytes.AddRange(text);
        }

        public void Write(bool value) {
            bytes.Add(value ? (byte)1 : (byte)0);
        }

        internal static byte[] Pack(MessageBase msg) {
            NetworkWriter writer = new NetworkWriter();
            msg.Serialize(writer);
            return writer.bytes.ToArray();
        }
    }

    public class NetworkReader {
        readonly byte[] bytes;
        int position;

        public NetworkReader(byte[] buffer) {
            bytes = buffer;
        }

        public uint ReadPackedUInt32() {
            uint value = 0;
            for (int shift = 0; ; shift += 7) {
                byte b = ReadByte();
                value |= (uint)(b & 0x7F) << shift;
                if (b < 0x80) {
                    return value;
                }
            }
        }

        public string ReadString() {
            int length = (int)ReadPackedUInt32();
            if (position + length > bytes.Length) {
                throw new IndexOutOfRangeException("ReadString out of range: " + length);
            }
            string value = Encoding.UTF8.GetString(bytes, position, length);
            position += length;
            return value;
        }

        public bool ReadBoolean() {
            return ReadByte() != 0;
        }

        byte ReadByte() {
            if (position >= bytes.Length) {
                throw new IndexOutOfRangeException("NetworkReader:ReadByte out of range: " + position);
            }
            return bytes[position++];
        }
    }

    public class NetworkMessage {
        public NetworkConnection conn;
        internal NetworkReader reader;

        internal NetworkMessage(NetworkConnection conn, byte[] bytes) {
            this.conn = conn;
            reader = new NetworkReader(bytes);
        }

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new() {
            TMsg msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }
    }
}

namespace UnityEngine.Networking.NetworkSystem {
    public class EmptyMessage : MessageBase {
    }
}
