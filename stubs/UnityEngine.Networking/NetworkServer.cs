// Stand-in for UNet's NetworkServer (headless, one process): the server a NetworkManager starts. Spawn runs the
// object's OnStartServer, then OnStartClient when the host's own client is connected; messages from clients reach
// the handlers registered here; SendToClient reaches the client's handlers at the next frame. No socket is opened:
// a remote client can only be another NetworkClient of this process.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine.Networking.Types;
using UnityEngine.StandIn;

namespace UnityEngine.Networking {
    public static class NetworkServer {
        static readonly List<NetworkConnection> all = new List<NetworkConnection>();
        static readonly ReadOnlyCollection<NetworkConnection> readOnly = all.AsReadOnly();
        static readonly List<NetworkConnection> locals = new List<NetworkConnection>();
        static readonly Dictionary<short, NetworkMessageDelegate> handlers = new Dictionary<short, NetworkMessageDelegate>();
        static readonly List<NetworkIdentity> objects = new List<NetworkIdentity>();
        static NetworkManager manager;
        static NetworkID match = NetworkID.Invalid;

        static NetworkServer() {
            Engine.Resetting += () => {
                Reset();
                dontListen = false;
            };
        }

        public static bool active { get; private set; }
        public static bool localClientActive { get; private set; }
        public static bool dontListen { get; set; }

        public static ReadOnlyCollection<NetworkConnection> connections {
            get { return readOnly; }
        }

        public static List<NetworkConnection> localConnections {
            get { return locals; }
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) {
            handlers[msgType] = handler;
        }

        public static void SendToClient(int connectionId, short msgType, MessageBase msg) {
            NetworkConnection conn = connectionId >= 0 && connectionId < all.Count ? all[connectionId] : null;
            if (conn == null) {
                Debug.LogError("Failed to send message to connection ID '" + connectionId + ", not found in connection list");
                return;
            }
            conn.SendToClient(msgType, msg);
        }

        public static void Spawn(GameObject obj) {
            Spawn(obj, null);
        }

        public static bool SpawnWithClientAuthority(GameObject obj, NetworkConnection conn) {
            if (conn == null || !conn.isReady) {
                Debug.LogError("SpawnWithClientAuthority NetworkConnection is not ready!");
                return false;
            }
            return Spawn(obj, conn) != null;
        }

        // Activates the scene's network objects that are not spawned yet (a scene is loaded with them inactive), then
        // spawns them.
        public static bool SpawnObjects() {
            if (active) {
                var waiting = new List<NetworkIdentity>();
                foreach (GameObject go in Engine.objects.ToArray()) {
                    NetworkIdentity id = go.GetComponent<NetworkIdentity>();
                    if (id != null && id.sceneObject && !id.isServer) {
                        waiting.Add(id);
                    }
                }
                foreach (NetworkIdentity id in waiting) {
                    id.gameObject.SetActive(true);
                }
                foreach (NetworkIdentity id in waiting) {
                    Spawn(id.gameObject, null);
                }
            }
            return true;
        }

        public static void UnSpawn(GameObject obj) {
            NetworkIdentity id = Identity(obj);
            if (id != null) {
                Forget(id);
            }
        }

        public static void Destroy(GameObject obj) {
            NetworkIdentity id = Identity(obj);
            if (id != null) {
                Forget(id);
                Object.Destroy(obj);
            }
        }

        public static void SetClientNotReady(NetworkConnection conn) {
            if (conn.isReady) {
                conn.isReady = false;
                ClientScene.NotReady(conn);
            }
        }

        public static void SetAllClientsNotReady() {
            foreach (NetworkConnection conn in all.ToArray()) {
                if (conn != null) {
                    SetClientNotReady(conn);
                }
            }
        }

        public static void Reset() {
            foreach (NetworkIdentity id in objects) {
                if (id != null) {
                    id.Clear();
                }
            }
            objects.Clear();
            all.Clear();
            locals.Clear();
            handlers.Clear();
            active = false;
            localClientActive = false;
            manager = null;
            match = NetworkID.Invalid;
        }

        internal static void Listen(NetworkManager owner, NetworkID servedMatch) {
            active = true;
            manager = owner;
            match = servedMatch;
        }

        internal static void AddLocalClient(NetworkConnection conn) {
            Put(conn);
            locals.Clear();
            locals.Add(conn);
            localClientActive = true;
            manager.OnServerConnect(conn);
        }

        // A client of this process reaches this server by a loopback address, or by the match it serves.
        internal static bool Accept(NetworkConnection conn, NetworkID toMatch) {
            string host = conn.address == null ? "" : conn.address.Replace("::ffff:", "");
            bool reached = toMatch != NetworkID.Invalid ? toMatch == match : !dontListen && (host == "localhost" || host == "127.0.0.1");
            if (!active || !reached) {
                return false;
            }
            conn.connectionId = System.Math.Max(1, all.Count);
            Put(conn);
            manager.OnServerConnect(conn);
            return true;
        }

        // The clients connected to the match this server serves.
        internal static int Clients(NetworkID servedMatch) {
            return servedMatch == match ? all.FindAll(c => c != null && !c.local).Count : 0;
        }

        internal static void Drop(NetworkConnection conn, bool notify) {
            int index = all.IndexOf(conn);
            if (index < 0) {
                return;
            }
            all[index] = null;
            if (locals.Remove(conn)) {
                localClientActive = false;
            }
            if (notify) {
                manager.OnServerDisconnect(conn);
            }
        }

        internal static void Receive(NetworkConnection conn, short msgType, byte[] bytes) {
            NetworkMessageDelegate handler;
            if (!all.Contains(conn) || !handlers.TryGetValue(msgType, out handler)) {
                Debug.LogError("Unknown message ID " + msgType + " connId:" + conn.connectionId);
                return;
            }
            handler(new NetworkMessage(conn, bytes));
        }

        internal static void ClientReady(NetworkConnection conn) {
            if (all.Contains(conn)) {
                manager.OnServerReady(conn);
            }
        }

        internal static void SetClientReady(NetworkConnection conn) {
            conn.isReady = true;
            // Only the host's own connection gets client starts here, for spawned objects that
            // have no client side yet. A remote connection is only marked ready. UNet also sends
            // it a spawn message for each spawned object, which never happens in this stub.
            if (conn.local) {
                foreach (NetworkIdentity id in objects.ToArray()) {
                    if (id != null && id.isServer && !id.isClient) {
                        id.StartClient();
                    }
                }
            }
        }

        internal static void Forget(NetworkIdentity id) {
            objects.Remove(id);
            if (localClientActive) {
                id.NetworkDestroy();
            }
            id.Clear();
        }

        static NetworkIdentity Spawn(GameObject obj, NetworkConnection owner) {
            if (!active) {
                Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server.");
                return null;
            }
            NetworkIdentity id = Identity(obj);
            if (id == null) {
                return null;
            }
            if (owner != null) {
                id.owner = owner;
            }
            // A spawn here reaches only the server side and the host's own client. UNet also sends
            // a spawn message to each ready remote connection; in this stub such clients receive
            // nothing.
            if (!id.isServer) {
                objects.Add(id);
                id.StartServer();
                if (localClientActive) {
                    id.StartClient();
                }
            }
            return id;
        }

        static NetworkIdentity Identity(GameObject obj) {
            NetworkIdentity id = obj == null ? null : obj.GetComponent<NetworkIdentity>();
            if (id == null) {
                Debug.LogError("NetworkServer: " + obj + " has no NetworkIdentity");
            }
            return id;
        }

        static void Put(NetworkConnection conn) {
            while (all.Count <= conn.connectionId) {
                all.Add(null);
            }
            all[conn.connectionId] = conn;
        }
    }
}
