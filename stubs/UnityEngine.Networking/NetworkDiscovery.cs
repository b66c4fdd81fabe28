// Stand-in for UNet's NetworkDiscovery (headless, one process): a discovery started as server broadcasts its data
// once a second to the discoveries of this process listening as clients (same broadcastVersion), from the loopback
// address. Nothing leaves this machine. The data travels as UTF-16 bytes, as UNet's StringToBytes packs it.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine.Networking {
    public struct NetworkBroadcastResult {
        public byte[] broadcastData;
    }

    public class NetworkDiscovery : MonoBehaviour {
        const string Loopback = "::ffff:127.0.0.1";
        static readonly List<NetworkDiscovery> live = new List<NetworkDiscovery>();
        static float sinceBroadcast;

        public int broadcastVersion = 1;
        public string broadcastData = "HELLO";
        public bool showGUI = true;
        public bool useNetworkManager;
        [NonSerialized] bool isServer;
        [NonSerialized] byte[] sent;

        static NetworkDiscovery() {
            Engine.Updated += Broadcast;
            Engine.Resetting += () => {
                live.Clear();
                sinceBroadcast = 0f;
            };
        }

        public bool running { get; private set; }
        public Dictionary<string, NetworkBroadcastResult> broadcastsReceived { get; private set; }

        /// <summary>
        /// Initialize here only creates broadcastsReceived and always returns true. In UNet it also
        /// packs broadcastData into the outgoing buffer, so the data used is what was set before
        /// Initialize; this stub instead reads broadcastData when StartAsServer runs.
        /// </summary>
        public bool Initialize() {
            broadcastsReceived = new Dictionary<string, NetworkBroadcastResult>();
            return true;
        }

        public bool StartAsServer() {
            if (!CanStart("StartAsServer")) {
                return false;
            }
            isServer = true;
            sent = Encoding.Unicode.GetBytes(broadcastData ?? string.Empty);
            return true;
        }

        public bool StartAsClient() {
            if (!CanStart("StartAsClient")) {
                return false;
            }
            isServer = false;
            return true;
        }

        /// <summary>
        /// StopBroadcast here leaves broadcastsReceived in place, so a new start works without
        /// calling Initialize again. UNet's StopBroadcast sets it to null, so Initialize must be
        /// called before restarting.
        /// </summary>
        public void StopBroadcast() {
            running = false;
            live.Remove(this);
        }

        public virtual void OnReceivedBroadcast(string fromAddress, string data) {
        }

        bool CanStart(string what) {
            if (broadcastsReceived == null) {
                Debug.LogError("NetworkDiscovery " + what + " - Initialize() must be called first");
                return false;
            }
            if (running) {
                Debug.LogWarning("NetworkDiscovery " + what + " already started");
                return false;
            }
            running = true;
            live.Add(this);
            return true;
        }

        static void Broadcast() {
            sinceBroadcast += Time.unscaledDeltaTime;
            if (sinceBroadcast < 1f) {
                return;
            }
            sinceBroadcast = 0f;
            live.RemoveAll(d => d == null);
            foreach (NetworkDiscovery server in live.ToArray()) {
                foreach (NetworkDiscovery listener in live.ToArray()) {
                    if (server.isServer && !listener.isServer && server.running && listener.running && server.broadcastVersion == listener.broadcastVersion) {
                        listener.broadcastsReceived[Loopback] = new NetworkBroadcastResult { broadcastData = server.sent };
                        try {
                            listener.OnReceivedBroadcast(Loopback, Encoding.Unicode.GetString(server.sent));
                        } catch (Exception e) {
                            Engine.LogException(e);
                        }
                    }
                }
            }
        }
    }
}
