/*
 * Decides on the server which client connections may observe this networked object by combining
 * every registered IObserverChecker, so that one refusal hides the object from that connection.
 * Checkers are added through RegisterObserverChecker. While none are registered, both the
 * per-connection check and the observer rebuild use the base NetworkBehaviour behaviour. During a
 * rebuild, each passing connection that is not yet in the NetworkIdentity's observer set raises
 * ConnectionBeganObserving before it is added. Local visibility changes switch every Renderer
 * under the object on or off.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Networking.Interfaces;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Networking {
    public class ObserverManager : NetworkBehaviour {
        /// <summary>
        /// Raised from OnRebuildObservers with a connection that passes all checkers and was not
        /// already observing.
        /// </summary>
        public event Action<NetworkConnection> ConnectionBeganObserving;

        private NetworkIdentity _networkIdentity;

        private readonly List<IObserverChecker> _observerCheckers = new List<IObserverChecker>();

        private void Awake() {
            _networkIdentity = GetComponent<NetworkIdentity>();
        }

        public void RegisterObserverChecker(IObserverChecker checker) {
            // Null and already registered checkers are ignored, so each checker is asked at most
            // once per check.
            if(checker == null || _observerCheckers.Contains(checker)) { return; }
            _observerCheckers.Add(checker);
        }

        [Server]
        public override void OnSetLocalVisibility(bool isVisible) {
            if(!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Networking.ObserverManager::OnSetLocalVisibility(System.Boolean)' called on client"); return; }
            SetVisibility(gameObject, isVisible);
        }

        [Server]
        private static void SetVisibility(GameObject gameObject, bool isVisible) {
            if(!NetworkServer.active) { Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.Networking.ObserverManager::SetVisibility(UnityEngine.GameObject,System.Boolean)' called on client"); return; }
            // GetComponentsInChildren also returns a Renderer on the object itself, so the whole
            // hierarchy is shown or hidden together.
            Renderer[] rendererComponents = gameObject.GetComponentsInChildren<Renderer>();
            int numRenderers = rendererComponents.Length;

            for(int i = 0; i < numRenderers; i++) {
                rendererComponents[i].enabled = isVisible;
            }
        }

        public override bool OnCheckObserver(NetworkConnection conn) {
            if(conn == null) { return false; }
            // With no checkers the default NetworkBehaviour answer decides.
            if(_observerCheckers.Count == 0) { return base.OnCheckObserver(conn); }

            foreach(IObserverChecker observerChecker in _observerCheckers) {
                // All checkers must agree: the first one that refuses rejects the connection.
                if(!observerChecker.CanObserverSeeMe(conn)) { return false; }
            }

            return true;
        }

        public override bool OnRebuildObservers(HashSet<NetworkConnection> observers, bool initialize) {
            if(_observerCheckers.Count == 0) { return base.OnRebuildObservers(observers, initialize); }

            for(int i = 0; i < NetworkServer.connections.Count; ++i) {
                NetworkConnection conn = NetworkServer.connections[i];
                if(!OnCheckObserver(conn)) { continue; }
                // Only connections missing from the identity's current observer set raise the
                // event, so existing observers are not reported again on later rebuilds.
                if(!_networkIdentity.observers.Contains(conn)) {
                    ConnectionBeganObserving.SafeInvoke(conn, true);
                }
                observers.Add(conn);
            }

            // Returning true tells the networking layer that this method filled the observers set
            // itself.
            return true;
        }
    }
}
