// Stand-in for UNet's NetworkIdentity and NetworkBehaviour (headless, host in one process): an object the server
// spawns is server and client at once, and its NetworkBehaviours get OnStartServer then OnStartClient.
// Objects that a registered scene builds are scene objects: the scene loads them inactive, and
// NetworkServer.SpawnObjects activates and spawns them.
using System;
using UnityEngine.StandIn;

namespace UnityEngine.Networking {
    public sealed class NetworkIdentity : MonoBehaviour {
        [NonSerialized] internal bool sceneObject = Engine.building != null;
        [NonSerialized] internal bool isServer;
        [NonSerialized] internal bool isClient;
        [NonSerialized] internal NetworkConnection owner;

        internal bool hasAuthority {
            get { return isServer && (owner == null || owner.local); }
        }

        internal void StartServer() {
            isServer = true;
            foreach (NetworkBehaviour b in GetComponents<NetworkBehaviour>()) {
                Guard(b.OnStartServer, "OnStartServer");
            }
        }

        internal void StartClient() {
            isClient = true;
            foreach (NetworkBehaviour b in GetComponents<NetworkBehaviour>()) {
                Guard(b.OnStartClient, "OnStartClient");
            }
        }

        internal void NetworkDestroy() {
            foreach (NetworkBehaviour b in GetComponents<NetworkBehaviour>()) {
                Guard(b.OnNetworkDestroy, "OnNetworkDestroy");
            }
        }

        internal void Clear() {
            isServer = false;
            isClient = false;
            owner = null;
        }

        void OnDestroy() {
            if (isServer && NetworkServer.active) {
                NetworkServer.Forget(this);
            }
        }

        static void Guard(Action step, string name) {
            try {
                step();
            } catch (Exception e) {
                Debug.LogError("Exception in " + name + ":" + e.Message + " " + e.StackTrace);
            }
        }
    }

    [RequireComponent(typeof(NetworkIdentity))]
    public class NetworkBehaviour : MonoBehaviour {
        public bool isServer {
            get { NetworkIdentity id = GetComponent<NetworkIdentity>(); return id != null && id.isServer; }
        }

        public bool isClient {
            get { NetworkIdentity id = GetComponent<NetworkIdentity>(); return id != null && id.isClient; }
        }

        public bool hasAuthority {
            get { NetworkIdentity id = GetComponent<NetworkIdentity>(); return id != null && id.hasAuthority; }
        }

        public virtual void OnStartServer() {
        }

        public virtual void OnStartClient() {
        }

        public virtual void OnNetworkDestroy() {
        }
    }
}
