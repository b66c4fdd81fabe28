/*
 * Runs the game's networking as one shared manager on top of a Photon-backed network manager. It
 * hosts, lists, creates and joins matches, discovers LAN games and joins by IP address. Listing,
 * creating and joining go through ResetMatchMaker, whose coroutine connects to the region stored
 * in preferences and then calls back with success, so each operation continues in nested
 * callbacks. Join codes carry the region index, so a joining client can switch to the host's
 * region before the matchmaker starts. On the server each connection is given a GUID in
 * connectionMap, which is sent to the client in a delayed connection check that the client uses to
 * accept or abort the join.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using UnityEngine.Networking;
using UnityEngine.Networking.Types;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.PhotonRegions;

using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using System;
using System.Linq;
using Hashtable = System.Collections.Hashtable;

public class NetManager : PhotonNetworkManager {
    /// <summary>
    /// Set by the first instance to run OnEnable, and every method reaches the manager through it;
    /// later instances leave it unchanged and skip all setup.
    /// </summary>
    public static NetManager shared;

    /// <summary>
    /// Empty until GenerateJoinCode runs during match creation; PackedMatchName embeds it in the
    /// room name for private servers.
    /// </summary>
    public string joinCode { get; private set; }
    public NetManagerStatus status { get; private set; }
    public NetDiscovery discovery { get; private set; }
    /// <summary>
    /// Port captured from networkPort in OnEnable; StartupHost writes it back before every host
    /// start.
    /// </summary>
    public int directPort { get; private set; }

    /// <summary>
    /// remoteSlots sets the match size passed to CreateMatch and must be above zero for
    /// ToggleMatchListed to act; freeSlots at zero or below makes OnServerConnect report the server
    /// as full.
    /// </summary>
    public int remoteSlots;
    public int localSlots;
    public int freeSlots;

    /// <summary>
    /// This instance's own GUID. The host keeps it and assigns it to connection 0, while a client
    /// replaces it with the GUID the server sends in ConnectionCheck.
    /// </summary>
    private System.Guid guid = System.Guid.NewGuid();
    /// <summary>
    /// Server-side map from connection id to assigned GUID, filled in OnServerConnect and cleared
    /// in OnStopServer; nicknameMap is keyed by those same GUIDs.
    /// </summary>
    public Dictionary<int, string> connectionMap { get; private set; }
    public Dictionary<string, string> nicknameMap { get; private set; }

    public AudioEvent connectAudio;
    public AudioEvent disconnectAudio;

    public PhotonThunderConfig photonConfig;
    
	void OnEnable() {
        // Only the first enabled instance initializes, and the maps are created only here, so map
        // lookups before this has run on some instance fail.
        if (shared == null) {
            shared = this;
            joinCode = string.Empty;

            connectionMap = new Dictionary<int, string>();
            connectionMap.Clear();
            nicknameMap = new Dictionary<string, string>();
            nicknameMap.Clear();

            remoteSlots = 0;
            freeSlots = 0;
            localSlots = 1;
            spawnTimeWait = new WaitForSeconds(0.25f);
            // Network simulation is kept only in the editor and forced off in builds.
            useSimulator = Application.isEditor ? useSimulator : false;
            directPort = networkPort;
            // customConfig makes the connection settings below apply; the two channels are
            // appended after any channels already configured.
            customConfig = true;
            connectionConfig.NetworkDropThreshold = 80;
            connectionConfig.AddChannel(QosType.UnreliableSequenced);
            connectionConfig.AddChannel(QosType.ReliableStateUpdate);

            // Discovery lives on its own object that is kept across scene loads, and it broadcasts
            // the game version number.
            GameObject discoveryGameObject = new GameObject("Network Discovery");
            discovery = discoveryGameObject.AddComponent<NetDiscovery>();
            discovery.broadcastVersion = Version.Number();
            discovery.showGUI = false;
            discovery.useNetworkManager = false;
            discovery.Initialize();
            DontDestroyOnLoad(discoveryGameObject);

            // The LAN stop event is what moves status from FetchingAll to FetchedAllLAN; HandleLog
            // receives every log message but acts only on errors.
            EventManager.shared.StartListening(this, Notifications.NetStoppedLANBroadcastListeningEvent, NetStoppedLANBroadcastListeningEvent);
            Application.logMessageReceived += HandleLog;

            SetStatus(NetManagerStatus.None);
        }
    }

    /// <summary>
    /// Connects a fresh client to the Photon name server and logs its state every frame until it is
    /// connected and ready; nothing is done with the client afterwards.
    /// </summary>
    IEnumerator UpdatePhotonRegions() {
        var lbc = new LoadBalancingClient(ExitGames.Client.Photon.ConnectionProtocol.Udp);
        lbc.ConnectToNameServer();
        while (!lbc.IsConnectedAndReady) {
            Debug.Log(lbc.State);
            yield return null;
        }
	}

    public static string publicRoomName = "IH Public";
    public static int joinCodeLength = 9;
    public static int joinCodePartLength = 3;

    /// <summary>
    /// Builds a nine-digit code: the digit count of the region index, a padding zero when that
    /// count is one, the index itself, then random digits. EU at index 4 gives 1, 0, 4 and then six
    /// random digits, for example 104381920; USW at index 10 gives 2, 10 and then six digits.
    /// JoinMatch reads this prefix back to pick the region.
    /// </summary>
    string GenerateJoinCode() {
        string hostRegionCode = CurrentRegionIndex().ToString();
        joinCode = hostRegionCode.Length.ToString();
        joinCode += hostRegionCode.Length == 1 ? "0" : string.Empty;
        joinCode += hostRegionCode;
        for (int i = joinCode.Length; i < joinCodeLength; i++) {
            joinCode += UnityEngine.Random.Range(0,9).ToString();
        }
        return joinCode;
    }

    public string FormattedJoinCode() {
        return FormatJoinCode(joinCode);
    }

    /// <summary>
    /// Inserts a dash before every third character, so 104381920 becomes 104-381-920; an empty code
    /// returns an empty string.
    /// </summary>
    public string FormatJoinCode(string inCode) {
        string formatted = string.Empty;
        for (int i = 0; i < inCode.Length; i++) {
            if (i > 0 && i%joinCodePartLength == 0) {
                formatted += "-";
            }
            formatted += inCode[i];
        }
        return formatted;
    }

    public void SetStatus(NetManagerStatus newStatus) {
        status = newStatus;
    }

    /// <summary>
    /// Maps status to localized text. Both fetched states format the same template with a count,
    /// taken from the online match list or from LAN discovery. A status with no case yields an
    /// empty string.
    /// </summary>
    public string StatusString() {
        string statusString = string.Empty;
        switch (status) {
            case NetManagerStatus.None:
                statusString = LocaleManager.Value("net", "statusNone");
                break;
            case NetManagerStatus.FetchingAll:
                statusString = LocaleManager.Value("net", "statusFetchingAll");
                break;
            case NetManagerStatus.FetchedAll:
                statusString = string.Format(LocaleManager.Value("net", "statusFetchedAll"), matches.Count);
                break;
            case NetManagerStatus.FetchedAllLAN:
                statusString = string.Format(LocaleManager.Value("net", "statusFetchedAll"), discovery.MatchCount());
                break;
            case NetManagerStatus.FetchingOne:
                statusString = LocaleManager.Value("net", "statusFetchingOne");
                break;
            case NetManagerStatus.NotFound:
                statusString = LocaleManager.Value("net", "statusNotFound");
                break;
            case NetManagerStatus.Joining:
                statusString = LocaleManager.Value("net", "statusJoining");
                break;
            case NetManagerStatus.Connected:
                statusString = LocaleManager.Value("net", "statusConnected");
                break;
            case NetManagerStatus.Disconnected:
                statusString = LocaleManager.Value("net", "statusDisconnected");
                break;
            case NetManagerStatus.Failed:
                statusString = LocaleManager.Value("net", "statusFailed");
                break;
            case NetManagerStatus.Canceled:
                statusString = LocaleManager.Value("net", "statusCanceled");
                break;
        }
        return statusString;
    }

    /// <summary>
    /// Status stays FetchingAll until discovery raises the stopped-listening notification handled
    /// just below.
    /// </summary>
    public void DiscoverLANMatches(float discoveryTime = 3f) {
        SetStatus(NetManagerStatus.FetchingAll);
        discovery.StartListening(discoveryTime);
    }

    void NetStoppedLANBroadcastListeningEvent(Hashtable data) {
        SetStatus(NetManagerStatus.FetchedAllLAN);
    }

    public string GUID() {
        return guid.ToString();
    }

    /// <summary>
    /// Linear search of connectionMap by value; returns the server connection at the matching id,
    /// or null when no connection has that GUID.
    /// </summary>
    public NetworkConnection ConnectionForGUID(string connectionGUID) {
        foreach (KeyValuePair<int, string> entry in connectionMap) {
            if (entry.Value == connectionGUID) {
                return NetworkServer.connections[entry.Key];
            }
        }
        return null;
    }

    /// <summary>
    /// Same search, but returns the id, or -1 when the GUID is unknown.
    /// </summary>
    public int ConnectionIDForGUID(string connectionGUID) {
        foreach (KeyValuePair<int, string> entry in connectionMap) {
            if (entry.Value == connectionGUID) {
                return entry.Key;
            }
        }
        return -1;
    }
    
    /// <summary>
    /// Uses the dictionary indexer, so an id with no assigned GUID throws KeyNotFoundException
    /// rather than returning null.
    /// </summary>
    public string GUIDForConnection(int connectionID) {
        return connectionMap[connectionID];
    }

    /// <summary>
    /// Connection 0 is the host's local connection, which OnServerConnect maps to the host's own
    /// GUID.
    /// </summary>
    public string GUIDForLocalConnection() {
        return GUIDForConnection(0);
    }

    public void SetNicknameForGUID(string connectionGUID, string nickname) {
        nicknameMap[connectionGUID] = nickname;
    }

    public string NicknameForGUID(string connectionGUID) {
        // Unknown GUIDs give an empty nickname instead of throwing.
        return !nicknameMap.ContainsKey(connectionGUID) ? string.Empty : nicknameMap[connectionGUID];
    }

    /// <summary>
    /// The message id is also stored in shortValue, and the sender's GUID goes in stringValue so
    /// the server can check it in ClientDisconnectMessage.
    /// </summary>
    public void SendSignal(QUAMEBEX.NetMessages messageType) {
        NetValueMessage valueMessage = new NetValueMessage();
        valueMessage.stringValue = shared.GUID();
        valueMessage.shortValue = (short)messageType;
        client.Send((short)messageType, valueMessage);
    }

    public string FRAMEWORK() {
        string netFramework = "UNET";
        netFramework = "PHOTON";
        return netFramework;
    }

    /// <summary>
    /// Error-level lines are split on ':' and the first part is compared with known network error
    /// texts. The two disconnect texts route into OnServerDisconnect, with either a parsed
    /// connection id or null when the text carries none. The connect and data errors are matched
    /// but do nothing.
    /// </summary>
    void HandleLog(string logString, string stackTrace, LogType type) {
        // catch errors before they break functionality
        if (type != LogType.Error) {
            return;
        }
        string[] components = logString.Split(':');
        switch (components[0]) {
            case "OnConnectError error":
            break;
            case "OnDataError error":
            break;
            case "Server client disconnect error, connectionId":
            OnServerDisconnect(NetworkServer.connections[int.Parse(components[1])]);
            break;
            case "OnDisconnectError error":
            OnServerDisconnect(null);
            break;
        }
    }

    // NETWORKING

    public string FilteredIPAddress(string prefixedIPAddress) {
        return prefixedIPAddress.Replace("::ffff:", string.Empty);
    }

    /// <summary>
    /// Every matchmaker call in this class passes the version number as its domain.
    /// </summary>
    public int RequestDomain() {
        return Version.Number();
    }

    public string NetworkAddress() {
        return  FilteredIPAddress(networkAddress);
    }

    /// <summary>
    /// Checks shape only: four dot-separated groups of one to three digits. Hostnames and IPv6 text
    /// fail.
    /// </summary>
    public bool ValidIPAddress(string ipAddress) {
        Match match = Regex.Match(ipAddress,
            @"^[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}$");
        return match.Success;
    }

    public void AllowConnections(bool allow) {
        NetworkServer.dontListen = !allow;
    }

    public bool IsServer() {
        return NetworkServer.active;
    }

    public bool IsClient() {
        return NetworkClient.active;
    }

    /// <summary>
    /// Local means the client shares the process with an active server, that is, this instance is
    /// hosting.
    /// </summary>
    public bool IsLocalClient() {
        return NetworkClient.active && NetworkServer.localClientActive;
    }

    public bool IsRemoteClient() {
        return NetworkClient.active && !NetworkServer.localClientActive;
    }

    public bool IsHosting() {
        return IsServer() && IsLocalClient();
    }

    /// <summary>
    /// True for a client of another host, or for a host with at least one remote connection; a host
    /// playing alone counts as offline.
    /// </summary>
    public bool IsOnline() {
        return IsRemoteClient() || RemoteConnections().Count() > 0;
    }

    public List<NetworkConnection> ActiveConnections() {
        // NetworkServer.connections can hold null slots, so they are filtered out.
        return NetworkServer.connections.Where(c => c != null).ToList();
    }

    public List<NetworkConnection> RemoteConnections() {
        // Local connections are removed first, then null slots, leaving only connections from
        // other machines.
        return NetworkServer.connections.Except(NetworkServer.localConnections).Where(c => c != null).ToList();
    }

    public void DisconnectRemoteConnections() {
        List<NetworkConnection> remoteConnections = RemoteConnections();
        // Works on a snapshot list, so each disconnect does not change the list being iterated.
        for (int i = remoteConnections.Count - 1; i >= 0; i--) {
            remoteConnections[i].Disconnect();
        }
    }

    /// <summary>
    /// Returns true when there are no connections at all.
    /// </summary>
    public bool AllClientsReady() {
        List<NetworkConnection> connections = ActiveConnections();
        for (int i = 0; i < connections.Count; i++) {
            if (!connections[i].isReady) {
                return false;
            }
        }
        return true;
    }

    public void SpawnObjects() {
        NetworkServer.SpawnObjects();
    }

    WaitForSeconds spawnTimeWait;
    /// <summary>
    /// StartCoroutine by name takes a single argument, so the object and the GUID travel together
    /// in a Hashtable. A coroutine started this way is also cancelled by the StopAllCoroutines in
    /// ResetHost.
    /// </summary>
    public void SpawnWithClientAuthority(GameObject objectToSpawn, string connectionGUID) {
        Hashtable data = new Hashtable();
        data.Add("gameObject",objectToSpawn);
        data.Add("connectionGUID",connectionGUID);
        StartCoroutine("SpawnWithClientAuthorityCoroutine",data);
    }
    /// <summary>
    /// Polls every quarter second (spawnTimeWait from OnEnable) until the target connection is
    /// ready, then spawns with that connection holding authority.
    /// </summary>
    IEnumerator SpawnWithClientAuthorityCoroutine(Hashtable data) {
        GameObject objectToSpawn = (GameObject)data["gameObject"];
        NetworkConnection connection = ConnectionForGUID((string)data["connectionGUID"]);
        while(!connection.isReady) {
            yield return spawnTimeWait;
        }
        NetworkServer.SpawnWithClientAuthority(objectToSpawn, connection);
    }

    /// <summary>
    /// Starts a host first when nothing is running, so a local session works without an explicit
    /// hosting call; the client scene is readied only once.
    /// </summary>
    public void Ready() {
        if (!isNetworkActive) {
            StartupHost();
        }
        if (!ClientScene.ready) {
            ClientScene.Ready(client.connection);
        }
        DebugManager.LOG_NET("Client ready: {0}", client.connection);
    }

    public void Unready() {
        NetworkServer.SetClientNotReady(client.connection);
    }

    public void UnreadyAllClients() {
        NetworkServer.SetAllClientsNotReady();
    }

    public void StartupHost() {
        StartupHost(null);
    }
    /// <summary>
    /// Restores directPort before starting. The handler for client disconnection signals is
    /// registered after StartHost, once the server is running.
    /// </summary>
    public void StartupHost(UnityEngine.Networking.Match.MatchInfo newMatchInfo) {
        DebugManager.LOG_NET("Starting host...");
        networkPort = directPort;
        if (newMatchInfo!=null) {
            client = StartHost(newMatchInfo);
        } else {
            client = StartHost();
        }
        RegisterAdditionalServerCallbacks();
    }

    /// <summary>
    /// StopAllCoroutines cancels any running matchmaker preparation, pending spawn or earlier reset
    /// before this reset begins.
    /// </summary>
    public void ResetHost(Hashtable data = null) {
        data = data == null ? new Hashtable() : data;
        StopAllCoroutines();
	    StartCoroutine("ResetHostCoroutine",data);
    }

    /// <summary>
    /// Without matchInfo, the match, host and server state are torn down. With it, CreateMatch has
    /// already stopped the host, so the restart uses the new match directly. Two end-of-frame waits
    /// separate the shutdown from StartupHost.
    /// </summary>
    private IEnumerator ResetHostCoroutine(Hashtable data) {
        UnreadyAllClients();
        bool hasMatchInfo = data != null && data.ContainsKey("matchInfo");
        if (!hasMatchInfo) {
            DestroyMatch(false);
            StopHost();
            NetworkServer.Reset();
        }
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        if (hasMatchInfo) {
            matchInfo = (UnityEngine.Networking.Match.MatchInfo)data["matchInfo"];
            StartupHost(matchInfo);
        } else {
            StartupHost();
        }
        // Listeners hear about the host reset only once client is set. The match-created event
        // follows with the same data, which carries matchInfo.
        while (client == null) {
            yield return new WaitForEndOfFrame();
        }
        EventManager.shared.TriggerEvent(Notifications.NetHostResetEvent);
		if (hasMatchInfo) {
			EventManager.shared.TriggerEvent(Notifications.NetMatchCreatedEvent,data);
		}
    }

    /// <summary>
    /// Only the server spawns; on a client this does nothing.
    /// </summary>
    public void SpawnGameObject(GameObject objectToSpawn) {
        if (shared.IsServer()) {
            NetworkServer.Spawn(objectToSpawn);
        }
    }

    /// <summary>
    /// Objects with a NetworkIdentity are destroyed across the network, others only locally;
    /// clients do nothing.
    /// </summary>
    public void DestroyGameObject(GameObject objectToDestroy) {
        if (shared.IsServer()) {
            if (objectToDestroy.GetComponent<NetworkIdentity>() != null) {
                NetworkServer.Destroy(objectToDestroy);
            } else {
                Destroy(objectToDestroy);
            }
        }
    }

    /// <summary>
    /// The access token is never printed, only whether one exists.
    /// </summary>
    public void DebugPrintMatchInfo(UnityEngine.Networking.Match.MatchInfo matchInfo) {
        DebugManager.LOG_NET("accessToken: " + (matchInfo.accessToken != null ? "[hidden]" : "null"));
        DebugManager.LOG_NET("address: " + matchInfo.address);
        DebugManager.LOG_NET("domain: " + matchInfo.domain);
        DebugManager.LOG_NET("networkId: " + matchInfo.networkId);
        DebugManager.LOG_NET("nodeId: " + matchInfo.nodeId);
        DebugManager.LOG_NET("port: " + matchInfo.port);
        DebugManager.LOG_NET("usingRelay: " + matchInfo.usingRelay);
    }

    /// <summary>
    /// A remote client tells the server it is leaving and sends its GUID; the host sends nothing.
    /// </summary>
    void OnApplicationQuit() {
        if (IsRemoteClient()) {
            SendSignal(QUAMEBEX.NetMessages.clientDisconnection);
        }
    }

    #region SERVER CALLBACKS
    /// <summary>
    /// Each newly ready client triggers spawning of scene objects, then the per-client event. The
    /// all-ready event fires only once every active connection reports ready.
    /// </summary>
    public override void OnServerReady(NetworkConnection networkConnection) {
        base.OnServerReady(networkConnection);
        DebugManager.LOG_NET("Server readying client: {0}",networkConnection);
        NetManager.shared.SpawnObjects();
        EventManager.shared.TriggerEvent(Notifications.NetServerClientReadyEvent,new Hashtable() { { "networkConnection",networkConnection } });
        if (AllClientsReady()) {
			EventManager.shared.TriggerEvent(Notifications.NetServerAllClientsReadyEvent);
		}
    }

    public override void OnStartServer() {
        base.OnStartServer();
        DebugManager.LOG_NET("Server started.");
        EventManager.shared.TriggerEvent(Notifications.NetServerStartedEvent);
    }

    public override void OnStopServer() {
        base.OnStopServer();
        DebugManager.LOG_NET("Server stopped.");
        // The GUIDs and nicknames belong to the stopped server's connections, so both maps are
        // emptied.
        connectionMap.Clear();
        nicknameMap.Clear();
        EventManager.shared.TriggerEvent(Notifications.NetServerStoppedEvent);
    }

    /// <summary>
    /// Builds the check the client needs before joining: the server version, a full flag, and
    /// whether play has left the setup scene.
    /// </summary>
    public override void OnServerConnect(NetworkConnection networkConnection) {
        base.OnServerConnect(networkConnection);
        DebugManager.LOG_NET("Server: Client connected: {0}", networkConnection);
        ConnectionCheckMessage connectionCheckMessage = new ConnectionCheckMessage();
        connectionCheckMessage.serverVersion = Version.Number();
        connectionCheckMessage.serverFull = freeSlots <= 0;
        // Any active scene other than PlayerSetupScene counts as a started match.
        connectionCheckMessage.matchStarted = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "PlayerSetupScene";

        // Connection 0 is the host's own local client, which keeps the host GUID. Every other
        // connection gets a fresh GUID, stored before the check is sent.
        System.Guid connectionGUID = networkConnection.connectionId == 0 ? guid : System.Guid.NewGuid();
        connectionCheckMessage.clientGUID = connectionGUID.ToString();
        connectionMap[networkConnection.connectionId] = connectionGUID.ToString();

        StartCoroutine(SendConnectionCheck(connectionCheckMessage, networkConnection));

        EventManager.shared.TriggerEvent(Notifications.NetServerClientConnectedEvent,new Hashtable() { { "networkConnection",networkConnection } });
    }
    /// <summary>
    /// Waits one second before sending, which gives the joining client time to run
    /// RegisterAdditionalClientCallbacks after its StartClient call.
    /// </summary>
    IEnumerator SendConnectionCheck(ConnectionCheckMessage connectionCheckMessage, NetworkConnection networkConnection) {
        yield return new WaitForSeconds(1f);
        NetworkServer.SendToClient(networkConnection.connectionId, (short)QUAMEBEX.NetMessages.connectionCheck, connectionCheckMessage);
    }

    /// <summary>
    /// Reads the GUID before the base call. A null connection, as HandleLog passes for a disconnect
    /// error without an id, gives an empty GUID and id -1. A non-null connection with no mapped
    /// GUID throws in GUIDForConnection.
    /// </summary>
    public override void OnServerDisconnect(NetworkConnection networkConnection) {
        DebugManager.LOG_NET("Client disconnected: {0}", networkConnection);
        EventManager.shared.TriggerEvent(Notifications.NetServerClientDisconnectedEvent, new Hashtable() { { "networkConnection", networkConnection },{ "connectionGUID", networkConnection != null ? GUIDForConnection(networkConnection.connectionId) : string.Empty },{ "connectionID", networkConnection != null ? networkConnection.connectionId : -1 } });
        base.OnServerDisconnect(networkConnection);
    }

    /// <summary>
    /// Acts only when the GUID in the message maps to the same connection that sent it; an unknown
    /// GUID or any mismatch is ignored, so a client can report only its own disconnection.
    /// </summary>
    void ClientDisconnectMessage(NetworkMessage networkMessage) {
        NetValueMessage message = networkMessage.ReadMessage<NetValueMessage>();
        string connectionGUID = message.stringValue;
        NetworkConnection connection = ConnectionForGUID(connectionGUID);
        if (connection == null || networkMessage.conn == null || connection.connectionId != networkMessage.conn.connectionId) {
            return;
        }
        OnServerDisconnect(connection);
    }

    /// <summary>
    /// Status becomes Failed before listeners hear the error event, as in OnClientError.
    /// </summary>
    public override void OnServerError(NetworkConnection networkConnection, int errorCode) {
        base.OnServerError(networkConnection, errorCode);
        SetStatus(NetManagerStatus.Failed);
        DebugManager.LOG_NET("Server error: {0}, {1}", networkConnection, errorCode);
        EventManager.shared.TriggerEvent(Notifications.NetServerErrorEvent,new Hashtable() { {"networkConnection",networkConnection},{"errorCode",errorCode} });
    }
    #endregion

    #region CLIENT CALLBACKS
    public override void OnClientConnect(NetworkConnection networkConnection) {
        SetStatus(NetManagerStatus.Connected);
        DebugManager.LOG_NET("Client connected: {0}", networkConnection);
        EventManager.shared.TriggerEvent(Notifications.NetClientConnectedEvent, new Hashtable() { { "networkConnection", networkConnection } });
    }

    public override void OnClientDisconnect(NetworkConnection networkConnection) {
        base.OnClientDisconnect(networkConnection);
        SetStatus(NetManagerStatus.Disconnected);
        DebugManager.LOG_NET("Client disconnected: {0}", networkConnection);
        EventManager.shared.TriggerEvent(Notifications.NetClientDisconnectedEvent, new Hashtable() { { "networkConnection", networkConnection } });
    }

    public override void OnClientError(NetworkConnection networkConnection, int errorCode) {
        base.OnClientError(networkConnection, errorCode);
        SetStatus(NetManagerStatus.Failed);
        DebugManager.LOG_NET("Client error: {0}, {1}", networkConnection, errorCode);
        EventManager.shared.TriggerEvent(Notifications.NetClientErrorEvent, new Hashtable() { { "networkConnection", networkConnection }, { "errorCode", errorCode } });
    }
    #endregion

    /// <summary>
    /// Client side of the check built in OnServerConnect. The client first adopts the GUID the
    /// server assigned. Each failed condition stops the client and shows its own notice, so a full
    /// server whose match has started shows two notices. Listeners get a single event with the
    /// overall result.
    /// </summary>
    void ConnectionCheck(NetworkMessage networkMessage) {
        ConnectionCheckMessage message = networkMessage.ReadMessage<ConnectionCheckMessage>();
        int serverVersion = message.serverVersion;
        bool serverFull = message.serverFull;
		bool matchStarted = message.matchStarted;
        string clientGUID = message.clientGUID;
        guid = new System.Guid(clientGUID);
        DebugManager.LOG_NET("client GUID set: {0}", guid);
        bool readyToConnect = true;

        if (serverFull) {
            readyToConnect = false;
            SetStatus(NetManagerStatus.Disconnected);
            shared.StopClient();
            UIManager.Notice(LocaleManager.Value("notifications", "serverFullTitle"), LocaleManager.Value("notifications", "serverFullMessage"), UIIconType.NetworkError);
        }

        if (matchStarted) {
            readyToConnect = false;
            SetStatus(NetManagerStatus.Disconnected);
            shared.StopClient();
            UIManager.Notice(LocaleManager.Value("notifications", "serverMatchStartedTitle"), LocaleManager.Value("notifications", "serverMatchStartedMessage"), UIIconType.NetworkError);
		}

        if (serverVersion != Version.Number()) {
            readyToConnect = false;
            SetStatus(NetManagerStatus.Disconnected);
            shared.StopClient();
            UIManager.Notice(LocaleManager.Value("notifications", "versionMismatchTitle"), LocaleManager.Value("notifications", "versionMismatchMessage"), UIIconType.NetworkError);
        }

        EventManager.shared.TriggerEvent(Notifications.NetConnectionCheckEvent, new Hashtable() { { "passed", readyToConnect } });
    }
    /// <summary>
    /// Called after each StartClient in this class so the connection check can be received.
    /// </summary>
    void RegisterAdditionalClientCallbacks() {
        client.RegisterHandler((short)QUAMEBEX.NetMessages.connectionCheck, ConnectionCheck);
    }
    /// <summary>
    /// Called from StartupHost, so every host start registers the handler again.
    /// </summary>
    void RegisterAdditionalServerCallbacks() {
        NetworkServer.RegisterHandler((short)QUAMEBEX.NetMessages.clientDisconnection, ClientDisconnectMessage);
    }

    #region SERVER MANAGEMENT

    /// <summary>
    /// List position is the region index that join codes carry and CurrentRegionIndex returns, with
    /// BEST at 0. Reordering or inserting entries changes what existing codes mean. Keys are
    /// compared with the stored region preference.
    /// </summary>
    public static List<KeyValuePair<string, Regions>> REGIONS = new List<KeyValuePair<string, Regions>>() {
        new KeyValuePair<string, Regions>("BEST", Regions.BEST),
        new KeyValuePair<string, Regions>("ASIA", Regions.Asia),
        new KeyValuePair<string, Regions>("AU", Regions.Australia),
        new KeyValuePair<string, Regions>("CAE", Regions.CanadaEast),
        new KeyValuePair<string, Regions>("EU", Regions.EU),
        new KeyValuePair<string, Regions>("IN", Regions.India),
        new KeyValuePair<string, Regions>("JP", Regions.Japan),
        new KeyValuePair<string, Regions>("KR", Regions.Korea),
        new KeyValuePair<string, Regions>("SA", Regions.SouthAmerica),
        new KeyValuePair<string, Regions>("US", Regions.US),
        new KeyValuePair<string, Regions>("USW", Regions.USW)
    };
    /// <summary>
    /// Finds the index whose key equals the stored region preference. When none matches, the
    /// preference is reset to its default and the search runs again.
    /// </summary>
    public int CurrentRegionIndex() {
        int i = 0;
        bool foundSelectedPref = false;
        for (i = 0; i < REGIONS.Count(); i++) {
            if (REGIONS[i].Key == PreferencesManager.GetString(PreferencesManager.netRegion)) {
                foundSelectedPref = true;
                break;
            }
        }
        if (!foundSelectedPref) {
            PreferencesManager.SetString(PreferencesManager.netRegion,PreferencesManager.defaultPrefs[PreferencesManager.netRegion].stringValue);
            for (i = 0; i < REGIONS.Count(); i++) {
                if (REGIONS[i].Key == PreferencesManager.GetString(PreferencesManager.netRegion)) {
                    foundSelectedPref = true;
                    break;
                }
            }
        }
        return i; // 0th index is BEST
    }
    public string CurrentRegionCode() {
        return REGIONS[CurrentRegionIndex()].Key;
    }
    
    /// <summary>
    /// Returns at once when there is no matchmaker; otherwise stops it, destroys the component and
    /// clears the reference.
    /// </summary>
    void DestroyMatchMaker() {
        if (matchMaker == null) {
            return;
        }
        StopMatchMaker();
        Destroy(matchMaker);
        matchMaker = null;
    }

    /// <summary>
    /// Hides the base DestroyMatch. With no matchmaker or no stored create response there is no
    /// match to remove, so only the optional matchmaker teardown runs. Otherwise the match is
    /// unlisted and then destroyed, and OnMatchDestroyed tears down the matchmaker whatever
    /// destroyMatchMaker was.
    /// </summary>
    public new void DestroyMatch(bool destroyMatchMaker = false) {
        if (matchMaker == null || matchMakerResponse == null) {
            if (destroyMatchMaker) {
                DestroyMatchMaker();
            }
            return;
        }
        destroyMatchMakerAfterDestroyMatch = true;
        ToggleMatchListed(false);
        matchMaker.DestroyMatch(matchMakerResponse.networkId, RequestDomain(), OnMatchDestroyed);
    }

    /// <summary>
    /// Acts only when there is a matchmaker, a current match and at least one remote slot; the
    /// result callback is ignored.
    /// </summary>
    public void ToggleMatchListed(bool isListed) {
        if (matchMaker != null && matchInfo != null && shared.remoteSlots > 0) {
            shared.matchMaker.SetMatchAttributes(matchInfo.networkId, isListed, RequestDomain(), (bool success, string extendedInfo) => {
            });
        }
    }

    /// <summary>
    /// Every listing and join starts from a fresh matchmaker. The callback gets true only when
    /// PrepareMatchMakerCoroutine connected and received its listing data.
    /// </summary>
    Coroutine ResetMatchMaker(Action<bool> postMatchMakerAction = null) {
        DestroyMatchMaker();
        return StartCoroutine(PrepareMatchMakerCoroutine(postMatchMakerAction));
    }

    public bool MatchMakerLive() {
        return (matchMaker != null && matchMaker.client != null && ((LoadBalancingClient)matchMaker.client).IsConnectedAndReady);
    }

	/// <summary>
	/// The region comes from the preference, so callers set the preference before this runs, as
	/// JoinMatch does from a join code.
	/// </summary>
	IEnumerator PrepareMatchMakerCoroutine(Action<bool> postMatchMakerAction = null) {
		bool matchMakerReady = true;
		string failCause = string.Empty;

        foreach (KeyValuePair<string, Regions> pair in REGIONS) {
            if (pair.Key == PreferencesManager.GetString(PreferencesManager.netRegion)) {
                photonConfig.region = pair.Value;
                break;
            }
        }
        
        StartMatchMaker();
        // Polls each frame until the client is connected and ready. Any disconnect cause other
        // than None ends the wait as a failure, and its name becomes the logged cause.
        while (!MatchMakerLive()) {
            if (matchMaker != null && matchMaker.client != null && ((LoadBalancingClient)matchMaker.client).DisconnectedCause != DisconnectCause.None) {
                matchMakerReady = false;
                failCause += ((LoadBalancingClient)matchMaker.client).DisconnectedCause;
                break;
            }
            yield return null;
        }
		// For BEST, waits for the cloud region picked during connection and stores it upper-cased,
		// so "eu" becomes "EU". Later CurrentRegionIndex calls and join codes then use the
		// concrete region instead of index 0.
		if (matchMakerReady && photonConfig.region == Regions.BEST) {
            DebugManager.LOG_NET("Choosing best region...");
            while (((LoadBalancingClient)matchMaker.client).CloudRegion == null) yield return null;
            DebugManager.LOG_NET("Best region: {0}", ((LoadBalancingClient)matchMaker.client).CloudRegion);
			PreferencesManager.SetString(PreferencesManager.netRegion, ((LoadBalancingClient)matchMaker.client).CloudRegion.ToUpper());
            EventManager.shared.TriggerEvent(Notifications.NetRegionChangedEvent,new Hashtable() { {"regionCode",CurrentRegionCode()},{ "regionIndex",CurrentRegionIndex() } });
        }

        yield return null;
        
        DebugManager.LOG_NET(matchMakerReady ? "Match Maker is connected and ready." : "Match Maker failed: " + failCause);
        if (matchMakerReady) {
            DebugManager.LOG_NET("Waiting for match maker data listing...");
            // Readiness also waits for either of the two event codes accepted by
            // OnMatchMakerDataReceived. The flag is cleared first so a value left from an earlier
            // run is not reused.
            matchMakerDataReceived = false;
            ((LoadBalancingClient)matchMaker.client).OnEventAction += OnMatchMakerDataReceived;
            while (!matchMakerDataReceived) yield return null;
            DebugManager.LOG_NET("Received match maker data listing.");
        }
        
        // Runs after both success and failure; the flag tells the caller which one happened.
        if (postMatchMakerAction != null) {
		    postMatchMakerAction(matchMakerReady);
        }
	}
    bool matchMakerDataReceived;
    void OnMatchMakerDataReceived(EventData eventData) {
        // Only these two event codes set the flag; all other events are ignored.
        if (eventData.Code == 230 || eventData.Code == 229) {
            matchMakerDataReceived = true;
        }
    }

    /// <summary>
    /// Packs the match settings into the room name, for example
    /// jc=104381920|gm=2|pi=0|mi=3|v=&lt;version&gt;. Public matches carry publicRoomName instead
    /// of the join code, and that first field is what ListMatches and JoinMatch filter on.
    /// </summary>
    public string PackedMatchName(Mods mods) {
        return string.Format("{0}|{1}|{2}|{3}|{4}",
            "jc="+(mods.privateServer ? joinCode : publicRoomName),
            "gm="+mods.selectedGameMode,
            "pi="+mods.selectedPlanetIndex,
            "mi="+mods.selectedMapIndex,
            "v="+Version.Number());
    }

    /// <summary>
    /// Reverses PackedMatchName by position, taking the text after '=' in each of the first five
    /// fields. A name with fewer fields or non-numeric values throws.
    /// </summary>
    public Hashtable UnpackedMatchName(string name) {
        Hashtable unpackedMatchData = new Hashtable();
        string[] modsComponents = name.Split('|');
        unpackedMatchData["joinCode"] = modsComponents[0].Split('=')[1];
        unpackedMatchData["gameMode"] = int.Parse(modsComponents[1].Split('=')[1]);
        unpackedMatchData["planetIndex"] = int.Parse(modsComponents[2].Split('=')[1]);
        unpackedMatchData["mapIndex"] = int.Parse(modsComponents[3].Split('=')[1]);
        unpackedMatchData["version"] = int.Parse(modsComponents[4].Split('=')[1]);
        return unpackedMatchData;
    }

    /// <summary>
    /// The host is stopped before the matchmaker reset, and ResetHostCoroutine restarts it with the
    /// created match. A matchmaker failure is reported through OnMatchCreate with success false, so
    /// the failure event still fires.
    /// </summary>
    public void CreateMatch(Mods mods) {
        base.StopHost();
        ResetMatchMaker((bool matchMakerReady) => {
            if (!matchMakerReady) {
                OnMatchCreate(false, string.Empty, null);
                return;
            }
            // Clearing matchInfo keeps ToggleMatchListed from acting on the old match. The join
            // code is regenerated for the current region before the name is packed.
            matchInfo = null;
            GenerateJoinCode();
            string matchDescriptionString = PackedMatchName(mods);
            bool matchPublic = true;
            string matchPassword = string.Empty;
            // The match is created public with no password, so privacy rests only on the join code
            // in its name.
            matchMaker.CreateMatch(matchDescriptionString,(uint)remoteSlots,matchPublic,matchPassword,publicClientAddress: MatchMakerAddress(), privateClientAddress: NetworkAddress(), eloScoreForClient: 0, domain: RequestDomain(),functionDelegate: OnMatchCreate);
        });
    }

    UnityEngine.Networking.Match.MatchInfo matchMakerResponse;
    /// <summary>
    /// The response is kept so DestroyMatch can remove this match later. An access token is stored
    /// only when none exists yet for that network id. On success the host restarts with matchInfo
    /// in the data; on failure the same data goes to the failure event.
    /// </summary>
    public override void OnMatchCreate(bool success, string extendedInfo, UnityEngine.Networking.Match.MatchInfo matchInfo) {
		DebugManager.LOG_NET("{0}", matchInfo);
        matchMakerResponse = matchInfo;
        Hashtable data = new Hashtable();
		data.Add("matchInfo",matchInfo);
        if (success) {
			NetworkAccessToken accessToken = Utility.GetAccessTokenForNetwork(matchInfo.networkId);
			if (accessToken == null) {
				Utility.SetAccessTokenForNetwork(matchInfo.networkId, new NetworkAccessToken(matchInfo.accessToken.array));
			}
            ResetHost(data);
        } else {
            EventManager.shared.TriggerEvent(Notifications.NetMatchCreationFailedEvent,data);
        }
    }
    bool destroyMatchMakerAfterDestroyMatch;
    /// <summary>
    /// Destroys the matchmaker when DestroyMatch asked for it, whether or not the destroy
    /// succeeded.
    /// </summary>
    public void OnMatchDestroyed(bool success, string extendedInfo) {
        DebugManager.LOG_NET("Match destroyed: {0}, {1}", success, extendedInfo);
        if (destroyMatchMakerAfterDestroyMatch) {
            DestroyMatchMaker();
        }
    }

    /// <summary>
    /// Fills matches with resultsPerPage empty snapshots and sets FetchedAll at once without
    /// contacting any service; pageNumber is ignored and null is returned.
    /// </summary>
    public Coroutine ListSampleMatches(int pageNumber = 0, int resultsPerPage = 5) {
        SetStatus(NetManagerStatus.FetchingAll);
        List<MatchInfoSnapshot> responseMatches = new List<MatchInfoSnapshot>();
        for (int i = 0; i < resultsPerPage; i++) {
            MatchInfoSnapshot randomMatch = new MatchInfoSnapshot();
            responseMatches.Add(randomMatch);
        }
        matches = responseMatches;
        SetStatus(NetManagerStatus.FetchedAll);
        return null;
    }

    /// <summary>
    /// Lists only public matches named with publicRoomName. Status goes from FetchingAll to
    /// FetchedAll with matches replaced, or to Failed when the matchmaker or the listing fails. The
    /// returned Coroutine is the matchmaker preparation.
    /// </summary>
    public Coroutine ListMatches(int pageNumber = 0, int pageSize = 5) {
        SetStatus(NetManagerStatus.FetchingAll);
        string matchNameFilter = publicRoomName;
        bool filterOutPrivateMatches = true;
        int eloScoreTarget = 0;
        return ResetMatchMaker((bool matchMakerReady) => {
            if (!matchMakerReady) {
                SetStatus(NetManagerStatus.Failed);
                return;
            }
            matchMaker.ListMatches(pageNumber, pageSize, matchNameFilter, filterOutPrivateMatches, eloScoreTarget, RequestDomain(), (bool listSuccess, string extendedInfo, List<MatchInfoSnapshot> responseMatches) => {
                if (!listSuccess) {
                    SetStatus(NetManagerStatus.Failed);
                    return;
                }
                DebugManager.LOG_NET("Match Listing... success: {0}, count: {1}", listSuccess, responseMatches.Count);
                matches = responseMatches;
                SetStatus(NetManagerStatus.FetchedAll);
            });
        });
    }

    /// <summary>
    /// Shared failure path: sets the given status, stops the client and raises the client-error
    /// event without data.
    /// </summary>
    void Failed(NetManagerStatus failStatus) {
        SetStatus(failStatus);
        shared.StopClient();
        EventManager.shared.TriggerEvent(Notifications.NetClientErrorEvent);
    }

    /// <summary>
    /// Logs the matchmaker client's state each time it changes, looping until the coroutine is
    /// stopped.
    /// </summary>
    IEnumerator MatchStateCoroutine() {
        ClientState lastState = ClientState.Uninitialized;
        while (true) {
            if (matchMaker != null && matchMaker.client != null && lastState != ((LoadBalancingClient)matchMaker.client).State) {
                lastState = ((LoadBalancingClient)matchMaker.client).State;
                Debug.Log(((LoadBalancingClient)matchMaker.client).State);
            }
            yield return null;
        }
    }
    /// <summary>
    /// Without a code, searches up to ten public matches named publicRoomName; with a code, allows
    /// private matches and asks for one result. A non-negative game mode appends "|gm=N|" to the
    /// filter, matching the packed name's second field.
    /// </summary>
    public Coroutine JoinMatch(string attemptedJoinCode = "", int selectedGameMode = -1) {
        SetStatus(NetManagerStatus.FetchingOne);
        bool usingJoinCode = !string.IsNullOrEmpty(attemptedJoinCode);
        string matchNameFilter = usingJoinCode ? attemptedJoinCode : publicRoomName;
        if (selectedGameMode >= 0) {
            matchNameFilter += "|gm=" + selectedGameMode + "|";
        }
        int pageNumber = 0;
        int pageSize = usingJoinCode ? 1 : 10;
        bool filterOutPrivateMatches = !usingJoinCode;
        int eloScoreTarget = 0;
        // Decodes the region from the code and saves it as the preference before the matchmaker
        // reset, so the matchmaker connects to the host's region. For 104381920 the count is 1, so
        // the single digit at position 2 gives index 4; for 210381920 the count is 2, so two
        // digits from position 1 give index 10. Out-of-range indices leave the preference
        // unchanged.
        if (usingJoinCode) {
            int regionCodeDigitCount = int.Parse(attemptedJoinCode.ToCharArray()[0].ToString());
            int regionCodeIndex = int.Parse(attemptedJoinCode.Substring(regionCodeDigitCount == 1 ? 2 : 1, regionCodeDigitCount));
            if (regionCodeIndex >= 0 && regionCodeIndex < REGIONS.Count()) {
                PreferencesManager.SetString(PreferencesManager.netRegion, REGIONS[regionCodeIndex].Key);
            }
        }
        return ResetMatchMaker((bool matchMakerReady) => {
            if (!matchMakerReady) {
                Failed(NetManagerStatus.Failed);
                return;
            }
            DebugManager.LOG_NET("Seeking matches: {0}, filter private: {1}", matchNameFilter, filterOutPrivateMatches);
            matchMaker.ListMatches(pageNumber, pageSize, matchNameFilter, filterOutPrivateMatches, eloScoreTarget, RequestDomain(), (bool success, string extendedInfo, List<MatchInfoSnapshot> responseMatches) => {
                if (success) {
                    DebugManager.LOG_NET("Match Listing... success: {0}, count: {1}", success, responseMatches.Count);
                    // An empty result sets NotFound rather than Failed.
                    if (responseMatches.Count == 0) {
                        Failed(NetManagerStatus.NotFound);
                    } else {
                        SetStatus(NetManagerStatus.Joining);
                        matches = responseMatches;
                        // Both branches take the first result.
                        NetworkID networkId = usingJoinCode ? responseMatches[0].networkId : matches[0].networkId;
                        string matchPassword = string.Empty;
                        string publicClientAddress = string.Empty;
                        string privateClientAddress = string.Empty;
                        matchMaker.JoinMatch(networkId, matchPassword, publicClientAddress, privateClientAddress, eloScoreTarget, RequestDomain(), OnMatchJoined);
                    }
                } else {
                    Failed(NetManagerStatus.Failed);
                }
            });
        });
    }
    /// <summary>
    /// A relay match stores the access token and starts a relayed client; otherwise a punch-through
    /// client is created. In both cases the connection-check handler is registered afterwards.
    /// </summary>
    public override void OnMatchJoined(bool success, string extendedInfo, UnityEngine.Networking.Match.MatchInfo matchInfo) {
        if (success) {
            if (matchInfo.usingRelay) {
                DebugManager.LOG_NET("using relay");
                Utility.SetAccessTokenForNetwork(matchInfo.networkId, new NetworkAccessToken(matchInfo.accessToken.array));
                StartClient(matchInfo);
            } else {
                DebugManager.LOG_NET("using NAT");
                createPunchThroughClient(matchInfo);
            }

            RegisterAdditionalClientCallbacks();
            AudioManager.Play(connectAudio);
        } else {
            Failed(NetManagerStatus.Failed);
        }
    }

    /// <summary>
    /// StopAllCoroutines also ends any matchmaker preparation, so its callback never runs.
    /// </summary>
    public void CancelJoinMatch() {
        SetStatus(NetManagerStatus.Canceled);
        StopAllCoroutines();
        StopClient();
        StopMatchMaker();
    }
    /// <summary>
    /// The index refers to matches from the last listing. It is checked, and the network id
    /// captured, before the matchmaker reset.
    /// </summary>
    public void JoinPublicMatch(int matchIndex) {
        SetStatus(NetManagerStatus.Joining);
        if (matchIndex<0 || matchIndex>matches.Count-1) {
            Failed(NetManagerStatus.NotFound);
            return;
        }
        NetworkID networkId = matches[matchIndex].networkId;
        string matchPassword = string.Empty;
        string publicClientAddress = string.Empty;
        string privateClientAddress = string.Empty;
        int eloScoreForClient = 0;
        ResetMatchMaker((bool matchMakerReady) => {
            if (!matchMakerReady) {
                Failed(NetManagerStatus.Failed);
                return;
            }
            matchMaker.JoinMatch(networkId, matchPassword, publicClientAddress, privateClientAddress, eloScoreForClient, RequestDomain() , (bool success, string extendedInfo, UnityEngine.Networking.Match.MatchInfo matchInfo) => {
                if (success) {
                    // The token object is stored directly here, whereas OnMatchJoined builds a new
                    // one from the token's bytes.
                    Utility.SetAccessTokenForNetwork(matchInfo.networkId, matchInfo.accessToken);
                    StartClient(matchInfo);
                    RegisterAdditionalClientCallbacks();
                } else {
                    Failed(NetManagerStatus.Failed);
                }
            });
        });
    }

    /// <summary>
    /// LAN joins are direct IP joins to the address that discovery recorded for that index.
    /// </summary>
    public void JoinLANMatch(int matchIndex) {
        JoinIPMatch(discovery.IPForMatch(matchIndex));
    }

    /// <summary>
    /// Connects directly to the given address on the current networkPort, without the matchmaker.
    /// </summary>
    public void JoinIPMatch(string ipAddress) {
        SetStatus(NetManagerStatus.Joining);
        networkAddress = ipAddress;
        StartClient();
        RegisterAdditionalClientCallbacks();
    }
    public void CancelJoinIPMatch() {
        SetStatus(NetManagerStatus.Canceled);
        StopClient();
    }
    #endregion
}
