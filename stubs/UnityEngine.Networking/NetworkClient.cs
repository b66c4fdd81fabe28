// Stand-in for UNet's NetworkClient and ClientScene (headless, one process). A host's own client is connected at
// once; a client to another address or match connects only to a server of this process that answers there, else
// it times out at the next frame (OnClientDisconnect). No socket is opened.
using System.Collections.Generic;
using UnityEngine.Networking.Types;
using UnityEngine.StandIn;

namespace UnityEngine.Networking {
    public class NetworkClient {
        static readonly List<NetworkClient> clients = new List<NetworkClient>();
        readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        readonly NetworkManager manager;
        bool connected;

        static NetworkClient() {
            Engine.Resetting += clients.Clear;
        }

        internal NetworkClient(NetworkManager manager) {
            this.manager = manager;
            clients.Add(this);
        }

        public static bool active {
            get { return clients.Count > 0; }
        }

        public NetworkConnection connection { get; private set; }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) {
            handlers[msgType] = handler;
        }

        public bool Send(short msgType, MessageBase msg) {
            if (!connected) {
                Debug.LogError("NetworkClient Send when not connected to a server");
                return false;
            }
            // The message is packed to bytes and handed at once to NetworkServer.Receive in this
            // process, where UNet would send it through its transport.
            NetworkServer.Receive(connection, msgType, NetworkWriter.Pack(msg));
            return true;
        }

        internal void ConnectLocal() {
            NetworkConnection conn = new NetworkConnection(0, "localClient", this, true);
            connection = conn;
            connected = true;
            NetworkServer.AddLocalClient(conn);
            NetQueue.Later(() => {
                if (connection == conn) {
                    manager.OnClientConnect(conn);
                }
            });
        }

        internal void Connect(string address, NetworkID match) {
            NetworkConnection conn = new NetworkConnection(0, address, this, false);
            connection = conn;
            NetQueue.Later(() => {
                if (connection != conn) {
                    return;
                }
                if (NetworkServer.Accept(conn, match)) {
                    connected = true;
                    manager.OnClientConnect(conn);
                } else {
                    conn.timedOut = true;
                    Lost(conn);
                }
            });
        }

        internal void Lost(NetworkConnection conn) {
            if (connection == conn && clients.Contains(this)) {
                connected = false;
                manager.OnClientDisconnect(conn);
            }
        }

        internal void Receive(NetworkConnection conn, short msgType, byte[] bytes) {
            NetworkMessageDelegate handler;
            if (!connected || connection != conn) {
                return;
            }
            if (handlers.TryGetValue(msgType, out handler)) {
                handler(new NetworkMessage(conn, bytes));
            } else if (!conn.local) {
                Debug.LogError("Unknown message ID " + msgType + " connId:" + conn.connectionId);
            }
        }

        internal void Shutdown() {
            clients.Remove(this);
            NetworkConnection conn = connection;
            if (conn == null) {
                return;
            }
            ClientScene.NotReady(conn);
            if (conn.local || !connected) {
                NetworkServer.Drop(conn, false);
            } else {
                NetQueue.Later(() => NetworkServer.Drop(conn, true));
            }
            connected = false;
            connection = null;
        }
    }

    public static class ClientScene {
        static NetworkConnection readyConnection;

        static ClientScene() {
            Engine.Resetting += () => readyConnection = null;
        }

        public static bool ready {
            get { return readyConnection != null; }
        }

        public static bool Ready(NetworkConnection conn) {
            if (readyConnection != null) {
                Debug.LogError("A connection has already been set as ready. There can only be one.");
                return false;
            }
            if (conn == null) {
                Debug.LogError("Ready() called with invalid connection object: conn=null");
                return false;
            }
            readyConnection = conn;
            conn.isReady = true;
            NetworkServer.ClientReady(conn);
            return true;
        }

        internal static void NotReady(NetworkConnection conn) {
            if (readyConnection == conn) {
                readyConnection = null;
            }
        }
    }
}
