// Stand-in for the Photon Realtime client that Photon Thunder runs (headless): its cloud is this process. A client
// asked to connect is connected at the next frame; every region is here, so the best region found is the first the
// name server lists, "eu". In the lobby it gets the game list (event 230) and then a game-list update (229) each
// second. Nothing leaves this machine.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

namespace ExitGames.Client.Photon {
    public enum ConnectionProtocol {
        Udp
    }

    public class EventData {
        public byte Code;
    }
}

namespace ExitGames.Client.Photon.LoadBalancing {
    public enum ClientState {
        Uninitialized,
        ConnectingToNameServer,
        ConnectedToNameServer,
        JoinedLobby,
        Disconnected
    }

    public enum DisconnectCause {
        None,
        DisconnectByClientLogic
    }

    public class LoadBalancingClient {
        static readonly List<LoadBalancingClient> live = new List<LoadBalancingClient>();
        public Action<EventData> OnEventAction;
        internal bool joinLobby;
        float sinceList;

        static LoadBalancingClient() {
            Engine.Updated += Service;
            Engine.Resetting += live.Clear;
        }

        /// <summary>
        /// The protocol is ignored in this stub; Photon uses it to pick the transport.
        /// </summary>
        public LoadBalancingClient(ConnectionProtocol protocol = ConnectionProtocol.Udp) {
        }

        public ClientState State { get; private set; }
        public DisconnectCause DisconnectedCause { get; private set; }
        public string CloudRegion { get; private set; }

        public bool IsConnectedAndReady {
            get { return State == ClientState.ConnectedToNameServer || State == ClientState.JoinedLobby; }
        }

        public bool ConnectToNameServer() {
            State = ClientState.ConnectingToNameServer;
            DisconnectedCause = DisconnectCause.None;
            if (!live.Contains(this)) {
                live.Add(this);
            }
            return true;
        }

        public void Disconnect() {
            State = ClientState.Disconnected;
            DisconnectedCause = DisconnectCause.DisconnectByClientLogic;
            live.Remove(this);
        }

        static void Service() {
            foreach (LoadBalancingClient c in live.ToArray()) {
                if (c.State == ClientState.ConnectingToNameServer) {
                    c.State = c.joinLobby ? ClientState.JoinedLobby : ClientState.ConnectedToNameServer;
                    if (c.joinLobby) {
                        c.CloudRegion = "eu";
                        c.Raise(230);
                    }
                } else if (c.State == ClientState.JoinedLobby && (c.sinceList += Time.unscaledDeltaTime) >= 1f) {
                    c.sinceList = 0f;
                    c.Raise(229);
                }
            }
        }

        void Raise(byte code) {
            try {
                if (OnEventAction != null) {
                    OnEventAction(new EventData { Code = code });
                }
            } catch (Exception e) {
                Engine.LogException(e);
            }
        }
    }
}
