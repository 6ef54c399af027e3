/*
 * Lets a plain MonoBehaviour expose the networking state of the PlayerProxy it is bound to. Every
 * connection and authority property forwards to the owning proxy, so the component can be used
 * through INetworkBehaviour without being a NetworkBehaviour itself.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Player.Controller
{
    public class NestedProxyObject : MonoBehaviour, INestedProxyObject, INetworkBehaviour
    {
        #region Attributes

        public PlayerProxy OwningProxy { get; private set; }

        #endregion Attributes

        #region Methods

        /// <summary>
        /// BindToProxy must be called before any forwarding property is read. Until then
        /// OwningProxy is null and each getter throws a NullReferenceException.
        /// </summary>
        public void BindToProxy(PlayerProxy newOnwer)
        {
            OwningProxy = newOnwer;
        }

        #endregion Methods

        #region Proxy

        public NetworkConnection connectionToClient
        {
            get { return OwningProxy.connectionToClient; }
        }

        public NetworkConnection connectionToServer
        {
            get { return OwningProxy.connectionToServer; }
        }

        public bool isServer
        {
            get { return OwningProxy.isServer; }
        }

        public bool isClient
        {
            get { return OwningProxy.isClient; }
        }

        public bool isLocalPlayer
        {
            get { return OwningProxy.isLocalPlayer; }
        }

        public bool hasAuthority
        {
            get { return OwningProxy.hasAuthority; }
        }

        /// <summary>
        /// Empty virtual hooks that subclasses can override.
        /// </summary>
        public virtual void OnStartServer()
        {
        }

        public virtual void OnStartLocalPlayer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        /// <summary>
        /// The explicit implementation returns this component's own gameObject, not the proxy's.
        /// </summary>
        GameObject INetworkBehaviour.gameObject
        {
            get { return gameObject; }
        }

        #endregion Proxy
    }
}
