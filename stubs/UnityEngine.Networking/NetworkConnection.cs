// Stand-in for UNet's NetworkConnection (headless, one process): one object is the link between a server and a
// client of this process, seen from both ends. What a real link delivers later (connects, disconnects, messages to
// a client) arrives at the next frame's update, through NetQueue.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.Networking {
    public class NetworkConnection {
        public int connectionId;
        public string address;
        public bool isReady;
        internal readonly NetworkClient client;
        internal readonly bool local;
        internal bool timedOut;

        internal NetworkConnection(int connectionId, string address, NetworkClient client, bool local) {
            this.connectionId = connectionId;
            this.address = address;
            this.client = client;
            this.local = local;
        }

        public void Disconnect() {
            isReady = false;
            NetworkServer.Drop(this, false);
            NetQueue.Later(() => client.Lost(this));
        }

        internal void SendToClient(short msgType, MessageBase msg) {
            byte[] bytes = NetworkWriter.Pack(msg);
            NetQueue.Later(() => client.Receive(this, msgType, bytes));
        }

        public override string ToString() {
            return string.Format("connectionId: {0} address: {1} isReady: {2}", connectionId, address, isReady);
        }
    }

    internal static class NetQueue {
        static readonly List<Action> pending = new List<Action>();

        static NetQueue() {
            Engine.Updated += Run;
            Engine.Resetting += pending.Clear;
        }

        internal static void Later(Action work) {
            pending.Add(work);
        }

        static void Run() {
            Action[] now = pending.ToArray();
            pending.Clear();
            foreach (Action work in now) {
                try {
                    work();
                } catch (Exception e) {
                    Engine.LogException(e);
                }
            }
        }
    }
}
