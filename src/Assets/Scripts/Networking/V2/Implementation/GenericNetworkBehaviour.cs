namespace Assets.Scripts.Networking.V2
{
    using UnityEngine;
    using UnityEngine.Networking;
    /// <summary>
    /// Network is the first CobraNetworkInterface under the root object, not necessarily one on
    /// this object.
    /// </summary>
    [RequireComponent(typeof(CobraNetworkInterface))]
    public class GenericNetworkBehaviour : MonoBehaviour
    {
        protected CobraNetworkInterface Network { get; private set; }

        /// <summary>
        /// Subscribes the start hooks to the interface's events, so subclasses overriding Awake
        /// must call base first.
        /// </summary>
        protected virtual void Awake()
        {
            Network = transform.root.GetComponentInChildren<CobraNetworkInterface>();
            Network.StartClient += OnStartClient;
            Network.StartServer += OnStartServer;
            Network.StartLocalPlayer += OnStartLocalPlayer;
        }

        /// <summary>
        /// These forwarders are usable only after Awake has set Network.
        /// </summary>
        public NetworkConnection connectionToServer { get { return Network.connectionToServer; } }

        public bool isClient {
            get { return Network.isClient; }
        }

        // True if this is the server
        public bool isServer  {
          get { return Network.isServer; }
        }

        // True if this is the local client player
        public bool isLocalPlayer {
          get { return Network.isLocalPlayer; }
        }

        protected NetworkConnection connectionToClient { get { return Network.connectionToClient; } }

        // Virtual function override for clients to know when they have started
        public virtual void OnStartClient() { }

        // Virtual function override for servers to know when they have started
        public virtual void OnStartServer() { }

        // Virtual function override to know when the local client player has started
        public virtual void OnStartLocalPlayer() { }
    }
}
