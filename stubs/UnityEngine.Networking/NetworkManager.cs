// Stand-in for UNet's NetworkManager with Photon Thunder's PhotonNetworkManager on top (headless, one process).
// StartHost starts NetworkServer and the host's own client here and fires the callbacks in Unity's order:
// OnStartServer, OnServerConnect (local connection), then OnClientConnect at the next frame. A client to an address
// or match that no server of this process answers times out (OnClientDisconnect). The matchmaker is the in-process
// NetworkMatch.
using System;
using System.Collections.Generic;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.PhotonRegions;
using UnityEngine.Networking.Types;
using UnityEngine.StandIn;

namespace UnityEngine.Networking {
    public enum QosType {
        UnreliableSequenced = 2,
        ReliableStateUpdate = 7
    }

    public enum ConnectionType {
        Direct,
        Relay,
        PunchThrough
    }

    public class ConnectionConfig {
        readonly List<QosType> channels = new List<QosType>();

        public byte NetworkDropThreshold { get; set; } = 5;

        public byte AddChannel(QosType value) {
            channels.Add(value);
            return (byte)(channels.Count - 1);
        }
    }

    public class NetworkManager : MonoBehaviour {
        public static ConnectionType currentConnectionType;

        public int networkPort = 7777;
        public string networkAddress = "localhost";
        public bool useSimulator;
        public bool customConfig;
        [NonSerialized] public bool isNetworkActive;
        [NonSerialized] public NetworkClient client;
        [NonSerialized] public MatchInfo matchInfo;
        [NonSerialized] public List<MatchInfoSnapshot> matches;
        [NonSerialized] public NetworkMatch matchMaker;
        readonly ConnectionConfig config = new ConnectionConfig();

        static NetworkManager() {
            Engine.Resetting += () => currentConnectionType = ConnectionType.Direct;
        }

        public ConnectionConfig connectionConfig {
            get { return config; }
        }

        public NetworkClient StartHost() {
            OnStartServer();
            if (NetworkServer.active) {
                Debug.LogError("StartServer listen failed.");
                return null;
            }
            NetworkServer.Listen(this, matchInfo == null ? NetworkID.Invalid : matchInfo.networkId);
            isNetworkActive = true;
            NetworkServer.SpawnObjects();
            client = new NetworkClient(this);
            client.ConnectLocal();
            return client;
        }

        public NetworkClient StartHost(MatchInfo info) {
            matchInfo = info;
            return StartHost();
        }

        public NetworkClient StartClient() {
            return Connect(null, ConnectionType.Direct);
        }

        public NetworkClient StartClient(MatchInfo info) {
            matchInfo = info;
            return Connect(info, ConnectionType.Relay);
        }

        internal NetworkClient Connect(MatchInfo info, ConnectionType type) {
            currentConnectionType = type;
            isNetworkActive = true;
            client = new NetworkClient(this);
            client.Connect(info == null ? networkAddress : info.address, info == null ? NetworkID.Invalid : info.networkId);
            return client;
        }

        public void StopHost() {
            if (NetworkServer.active) {
                OnStopServer();
                isNetworkActive = false;
                NetworkServer.Reset();
                StopMatchMaker();
            }
            StopClient();
        }

        public void StopClient() {
            isNetworkActive = false;
            if (client != null) {
                client.Shutdown();
                client = null;
            }
            StopMatchMaker();
        }

        public void StartMatchMaker() {
            if (matchMaker == null) {
                matchMaker = gameObject.AddComponent<NetworkMatch>();
                matchMaker.Connect();
            }
        }

        public void StopMatchMaker() {
            if (matchMaker != null) {
                if (matchInfo != null) {
                    NetworkMatch.Drop(matchInfo);
                }
                Destroy(matchMaker);
                matchMaker = null;
            }
            matchInfo = null;
            matches = null;
        }

        public virtual void OnStartServer() {
        }

        public virtual void OnStopServer() {
        }

        public virtual void OnServerConnect(NetworkConnection conn) {
        }

        public virtual void OnServerReady(NetworkConnection conn) {
            NetworkServer.SetClientReady(conn);
        }

        /// <summary>
        /// In this stub the default does nothing. UNet's default destroys the player objects of the
        /// connection and logs the connection's error, if it has one.
        /// </summary>
        public virtual void OnServerDisconnect(NetworkConnection conn) {
        }

        public virtual void OnServerError(NetworkConnection conn, int errorCode) {
        }

        /// <summary>
        /// In this stub the default only marks the connection ready. UNet's default also calls
        /// ClientScene.AddPlayer when autoCreatePlayer is set, which it is by default, so no player
        /// object is created here unless an override adds one.
        /// </summary>
        public virtual void OnClientConnect(NetworkConnection conn) {
            ClientScene.Ready(conn);
        }

        public virtual void OnClientDisconnect(NetworkConnection conn) {
            StopClient();
            if (conn.timedOut) {
                Debug.LogError("ClientDisconnected due to error: Timeout");
            }
        }

        public virtual void OnClientError(NetworkConnection conn, int errorCode) {
        }

        public virtual void OnMatchCreate(bool success, string extendedInfo, MatchInfo matchInfo) {
            if (success && matchInfo != null) {
                StartHost(matchInfo);
            }
        }

        public virtual void OnMatchJoined(bool success, string extendedInfo, MatchInfo matchInfo) {
            if (success && matchInfo != null) {
                StartClient(matchInfo);
            }
        }
    }

    public class PhotonNetworkManager : NetworkManager {
        // The address this machine has for the in-process matchmaker.
        public string MatchMakerAddress() {
            return "127.0.0.1";
        }

        public void createPunchThroughClient(MatchInfo info) {
            matchInfo = info;
            Connect(info, ConnectionType.PunchThrough);
        }
    }

    public class PhotonThunderConfig : ScriptableObject {
        public Regions region;
    }
}

namespace UnityEngine.Networking.PhotonRegions {
    public enum Regions {
        BEST,
        Asia,
        Australia,
        CanadaEast,
        EU,
        India,
        Japan,
        Korea,
        SouthAmerica,
        US,
        USW
    }
}
