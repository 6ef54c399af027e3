/*
 * Base NetworkBehaviour for a single request/response exchange between a client and the server,
 * carried as GenericHandshakeMessage on a message type chosen by each subclass. The side named by
 * Type calls StartHandshake, which stores a pending promise and sends the subclass's opening
 * message. A shared static handler is registered on the connection in OnStartServer and
 * OnStartLocalPlayer. It finds the target component from the message's netId and type name, then
 * routes the message to ProcessHandshakeClient or ProcessHandshakeServer. Subclasses end the
 * exchange with FinalizeHandshake, which settles the promise and clears it. Only one handshake per
 * component can be pending, and host mode is refused.
 */
using System;
using Assets.Scripts.Messages;
using Assets.Scripts.Player.Controller;
using RSG;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Networking
{
    public abstract class BaseNetworkedHandshake : NetworkBehaviour
    {
        public enum HandshakeType
        {
            ClientToServer,
            ServerToClient
        }
        
        /// <summary>
        /// Non-null exactly while this component's own handshake is pending; StartHandshake sets it
        /// and FinalizeHandshake clears it.
        /// </summary>
        private Promise _handshakePromise;

        protected abstract GameNetworkMessageType MessageType { get; }
        /// <summary>
        /// Selects which side may call StartHandshake; see IsHandshakeInitiator.
        /// </summary>
        protected abstract HandshakeType Type { get; }

        /// <summary>
        /// Opening message sent by StartHandshake; a null result means nothing is sent, because
        /// SendMessage ignores null.
        /// </summary>
        protected abstract GenericHandshakeMessage WriteStartHandshakeMessage();

        /// <summary>
        /// Runs on a client with the PlayerProxy on this GameObject, which may be null.
        /// </summary>
        protected abstract void ProcessHandshakeClient(PlayerProxy getMessagePlayerProxy,
            GenericHandshakeMessage message);

        protected abstract void ProcessHandshakeServer(PlayerProxy getMessagePlayerProxy,
            GenericHandshakeMessage message);

        protected short MessageTypeAsShort => (short) MessageType;

        public override void OnStartServer()
        {
            base.OnStartServer();
            // The handler is static, so routing depends only on the message's Id and
            // HandshakerType, not on which instance registered it.
            connectionToClient.RegisterHandler(MessageTypeAsShort, HandshakeHandler);
        }

        private static void HandshakeHandler(NetworkMessage netMsg)
        {
            var message = netMsg.ReadMessage<GenericHandshakeMessage>();
            // A process with an active server resolves ids against server objects; otherwise it
            // uses the client scene.
            var localObject = NetworkServer.active
                ? NetworkServer.FindLocalObject(message.Id)
                : ClientScene.FindLocalObject(message.Id);
            if (localObject == null)
            {
                Debug.LogErrorFormat("Failed to find local object for handshake, id: {0}", message.Id);
                return;
            }
            // HandshakerType holds the sender's GetType().ToString(), so both ends must share the
            // same component type.
            var handshaker = localObject.GetComponent(message.HandshakerType) as BaseNetworkedHandshake;
            if (handshaker == null)
            {
                Debug.LogErrorFormat("Failed to find handshaker on local object for handshake, id: {0}", message.Id);
                return;
            }
            // On the server, a message naming an object owned by a different connection is dropped
            // before any processing.
            if (NetworkServer.active && handshaker.connectionToClient != netMsg.conn)
            {
                Debug.LogErrorFormat("Handshake object does not belong to the sending connection, id: {0}", message.Id);
                return;
            }
            handshaker.HandleMessage(message);
        }

        public override void OnStartLocalPlayer()
        {
            base.OnStartLocalPlayer();
            // Registered only for the local player object, so a client handles handshakes only
            // through its own player.
            connectionToServer.RegisterHandler(MessageTypeAsShort, HandshakeHandler);
        }

        /// <summary>
        /// Called by subclasses with the outcome; the promise is cleared afterwards so a new
        /// StartHandshake can run.
        /// </summary>
        protected void FinalizeHandshake(bool didSucceed)
        {
            if (_handshakePromise == null)
            {
                Debug.LogWarningFormat("'{0}' ({1}) attempted to finalize handshake, but no handshake is in progress!",
                    name, GetType());
                return;
            }
            if (didSucceed)
            {
                _handshakePromise.Resolve();
            }
            else
            {
                _handshakePromise.Reject(new Exception($"{name} handshake failed"));
            }
            _handshakePromise = null;
        }

        /// <summary>
        /// Returns null rather than a promise when this side is not the initiator or a handshake is
        /// already pending, so callers must check for null.
        /// </summary>
        public IPromise StartHandshake()
        {
            if (!IsHandshakeInitiator)
            {
                Debug.LogError("Attempted to start handshake from non iniator!", gameObject);
                return null;
            }
            if (_handshakePromise != null)
            {
                Debug.LogWarningFormat(
                    "'{0}' attempted to start a new '{1}' handshake, but handshake already in progress!",
                    name, GetType());
                return null;
            }
            Debug.LogFormat("{0} handshake started", GetType());
            _handshakePromise = new Promise();
            SendMessage(WriteStartHandshakeMessage());
            return _handshakePromise;
        }

        protected void SendMessage(GenericHandshakeMessage message)
        {
            if (message == null) return;
            TargetNetworkConnection.SendByChannel(MessageTypeAsShort, message, 4);
        }

        /// <summary>
        /// A host process is both client and server, so it is rejected instead of running both
        /// processing paths.
        /// </summary>
        private void HandleMessage(GenericHandshakeMessage message)
        {
            if (isClient && isServer)
            {
                Debug.LogError("Handshakes do not support host mode!");
                return;
            }
            if (isClient)
            {
                ProcessHandshakeClient(GetPlayerProxy(), message);
            }
            if (isServer)
            {
                ProcessHandshakeServer(GetPlayerProxy(), message);
            }
        }

        private NetworkConnection TargetNetworkConnection
        {
            // Clients send to the server; the server sends to the client that owns this object.
            get
            {
                if (isClient)
                {
                    return connectionToServer;
                }
                return connectionToClient;
            }
        }

        private bool IsHandshakeInitiator
        {
            get
            {
                // Example: ClientToServer is true on a client and false on a dedicated server;
                // ServerToClient is the reverse.
                return (Type == HandshakeType.ClientToServer && isClient) 
                    || (Type == HandshakeType.ServerToClient && isServer);
            }
        }

        private PlayerProxy GetPlayerProxy()
        {
            return GetComponent<PlayerProxy>();
        }
    }
}
