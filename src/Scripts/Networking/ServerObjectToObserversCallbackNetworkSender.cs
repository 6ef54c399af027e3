/*
 * Sends this callback sender's message from the server to the connections observing the object.
 * SendData writes the message once and sends the same writer to every ready observer of the
 * NetworkIdentity. ForceSendToConnection sends it to a single given connection without checking
 * whether that connection is ready.
 */
using Assets.Scripts.Networking.Interfaces;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Networking {
    public class ServerObjectToObserversCallbackNetworkSender : CallbackNetworkSender {
        private NetworkIdentity _networkIdentity;

        public void ForceSendToConnection(NetworkConnection toSendTo) {
            if(!WriteMessage(NetworkWriter)) { return; }
            toSendTo.SendWriter(NetworkWriter, Channel);
        }

        protected override void Start() {
            base.Start();

            // The identity is looked up in Start, so SendData depends on Start having run first.
            _networkIdentity = GetComponent<NetworkIdentity>();
        }

        protected override void SendData() {
            // When WriteMessage reports nothing to send, no connection receives anything.
            if(!WriteMessage(NetworkWriter)) { return; }

            foreach(NetworkConnection observer in _networkIdentity.observers) {
                if(!observer.isReady) { continue; }
                observer.SendWriter(NetworkWriter, Channel);
            }
        }
    }
}
