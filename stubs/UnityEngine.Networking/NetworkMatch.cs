// Stand-in for UNet's matchmaker as Photon Thunder offers it (headless): NetworkMatch is the matchmaker of this
// process. Matches created here are kept in a list that ListMatches and JoinMatch answer from, one frame later as a
// server would; a match that is not in the list cannot be joined, nor one with as many clients connected as its
// size (the matchSize it was created with). Its Photon client joins the in-process lobby.
// Also MatchInfo/MatchInfoSnapshot, the Types ids and access tokens, and Utility's token table.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine.Networking.Types;
using UnityEngine.StandIn;

namespace UnityEngine.Networking.Types {
    public enum NetworkID : ulong {
        Invalid = ulong.MaxValue
    }

    public enum NodeID : ushort {
    }

    public class NetworkAccessToken {
        public byte[] array;

        public NetworkAccessToken(byte[] array) {
            this.array = array;
        }
    }
}

namespace UnityEngine.Networking {
    public static class Utility {
        static readonly Dictionary<NetworkID, NetworkAccessToken> tokens = new Dictionary<NetworkID, NetworkAccessToken>();

        static Utility() {
            Engine.Resetting += tokens.Clear;
        }

        /// <summary>
        /// A network with no stored token gives null in this stub. UNet returns a new empty
        /// NetworkAccessToken instead, so callers here must handle null.
        /// </summary>
        public static NetworkAccessToken GetAccessTokenForNetwork(NetworkID netId) {
            NetworkAccessToken token;
            return tokens.TryGetValue(netId, out token) ? token : null;
        }

        public static void SetAccessTokenForNetwork(NetworkID netId, NetworkAccessToken accessToken) {
            tokens[netId] = accessToken;
        }
    }
}

namespace UnityEngine.Networking.Match {
    public class MatchInfo {
        internal MatchInfo(string address, int port, int domain, NetworkID networkId, NodeID nodeId) {
            this.address = address;
            this.port = port;
            this.domain = domain;
            this.networkId = networkId;
            this.nodeId = nodeId;
            // The access token here is just the bytes of the match's network id. In UNet the token
            // comes from the matchmaker's response.
            accessToken = new NetworkAccessToken(BitConverter.GetBytes((ulong)networkId));
            usingRelay = true;
        }

        public string address { get; private set; }
        public int port { get; private set; }
        public int domain { get; private set; }
        public NetworkID networkId { get; private set; }
        public NetworkAccessToken accessToken { get; private set; }
        public NodeID nodeId { get; private set; }
        public bool usingRelay { get; private set; }

        public override string ToString() {
            return string.Format("{0} @ {1}:{2} [{3},{4}]", networkId, address, port, nodeId, usingRelay);
        }
    }

    public class MatchInfoSnapshot {
        public string name { get; internal set; }
        public NetworkID networkId { get; internal set; }
        public Dictionary<string, long> matchAttributes { get; internal set; }
    }

    public class NetworkMatch : MonoBehaviour {
        public delegate void BasicResponseDelegate(bool success, string extendedInfo);
        public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

        class Hosted {
            public NetworkID id;
            public NodeID host;
            public string name;
            public string password;
            public bool listed;
            public int domain;
            public int port;
            public uint size;
        }

        static readonly List<Hosted> hosted = new List<Hosted>();
        static ulong lastId;
        static ushort lastNode;

        [NonSerialized] public LoadBalancingClient client;

        static NetworkMatch() {
            Engine.Resetting += () => {
                hosted.Clear();
                lastId = 0;
                lastNode = 0;
            };
        }

        public Coroutine CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForClient, int domain, DataResponseDelegate<MatchInfo> functionDelegate) {
            NetworkManager manager = GetComponent<NetworkManager>();
            Hosted match = new Hosted {
                id = (NetworkID)(++lastId),
                host = (NodeID)(++lastNode),
                name = matchName,
                password = matchPassword ?? string.Empty,
                listed = matchAdvertise,
                domain = domain,
                port = manager != null ? manager.networkPort : 0,
                size = matchSize
            };
            hosted.Add(match);
            MatchInfo info = Info(match, match.host);
            return Answer(() => functionDelegate(true, string.Empty, info));
        }

        public Coroutine ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults, int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback) {
            List<MatchInfoSnapshot> found = hosted
                .Where(m => m.domain == requestDomain && m.listed && m.name.Contains(matchNameFilter ?? string.Empty))
                .Where(m => !filterOutPrivateMatchesFromResults || m.password.Length == 0)
                .Skip(startPageNumber * resultPageSize).Take(resultPageSize)
                .Select(m => new MatchInfoSnapshot { name = m.name, networkId = m.id }).ToList();
            return Answer(() => callback(true, string.Empty, found));
        }

        public Coroutine JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForClient, int requestDomain, DataResponseDelegate<MatchInfo> callback) {
            Hosted match = hosted.Find(m => m.id == netId && m.domain == requestDomain && m.password == (matchPassword ?? string.Empty));
            bool full = match != null && NetworkServer.Clients(match.id) >= match.size;
            MatchInfo info = match == null || full ? null : Info(match, (NodeID)(++lastNode));
            return Answer(() => callback(info != null, info != null ? string.Empty : full ? "Match full" : "Match not found", info));
        }

        public Coroutine DestroyMatch(NetworkID netId, int requestDomain, BasicResponseDelegate callback) {
            bool found = hosted.RemoveAll(m => m.id == netId && m.domain == requestDomain) > 0;
            return Answer(() => callback(found, found ? string.Empty : "Match not found"));
        }

        public Coroutine SetMatchAttributes(NetworkID networkId, bool isListed, int requestDomain, BasicResponseDelegate callback) {
            Hosted match = hosted.Find(m => m.id == networkId && m.domain == requestDomain);
            if (match != null) {
                match.listed = isListed;
            }
            return Answer(() => callback(match != null, match != null ? string.Empty : "Match not found"));
        }

        internal void Connect() {
            client = new LoadBalancingClient();
            client.joinLobby = true;
            client.ConnectToNameServer();
        }

        // The host leaving its match ends it.
        internal static void Drop(MatchInfo info) {
            hosted.RemoveAll(m => m.id == info.networkId && m.host == info.nodeId);
        }

        /// <summary>
        /// Each MatchInfo here points at localhost and the hosting manager's networkPort. UNet's
        /// MatchInfo carries the relay server address and port that the matchmaker assigns.
        /// </summary>
        static MatchInfo Info(Hosted match, NodeID node) {
            return new MatchInfo("localhost", match.port, match.domain, match.id, node);
        }

        Coroutine Answer(Action answer) {
            return StartCoroutine(Later(answer));
        }

        static IEnumerator Later(Action answer) {
            yield return null;
            answer();
        }

        void OnDestroy() {
            if (client != null) {
                client.Disconnect();
            }
        }
    }
}
