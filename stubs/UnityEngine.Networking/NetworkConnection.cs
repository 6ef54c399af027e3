// Stand-in for UNet's NetworkConnection and PlayerController. A connection is one end of an in-process pair
// (client end <-> server end), or of a loopback TCP socket to another process (NetSocket.cs); what one end sends
// goes as bytes to the other end's message handlers, handed over by the transport pump (NetworkServer.cs). As in UNet, a server connection's
// RegisterHandler goes to the server's handler table and a client connection's to its client's table.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class PlayerController
    {
        public GameObject gameObject;
        internal NetworkIdentity unetView;
    }

    public class NetworkConnection
    {
        public int hostId = -1;
        public int connectionId = -1;
        public bool isReady;
        public NetworkError lastError;

        readonly List<PlayerController> m_PlayerControllers = new List<PlayerController>();
        HashSet<NetworkInstanceId> m_ClientOwnedObjects;

        internal bool m_Connected;
        internal NetworkConnection m_Peer;
        internal NetSocket m_Socket;
        internal Dictionary<short, NetworkMessageDelegate> m_Handlers;
        internal NetworkClient m_Client;
        internal bool m_IsLocal;
        internal readonly HashSet<NetworkIdentity> m_VisList = new HashSet<NetworkIdentity>();

        public List<PlayerController> playerControllers => m_PlayerControllers;
        public HashSet<NetworkInstanceId> clientOwnedObjects => m_ClientOwnedObjects;
        public bool isConnected => m_Connected;

        internal void AddOwnedObject(NetworkInstanceId netId) => (m_ClientOwnedObjects ??= new HashSet<NetworkInstanceId>()).Add(netId);

        public bool SendByChannel(short msgType, MessageBase msg, int channelId)
        {
            var writer = new NetworkWriter();
            writer.StartMessage(msgType);
            msg.Serialize(writer);
            writer.FinishMessage();
            return SendWriter(writer, channelId);
        }

        public bool SendWriter(NetworkWriter writer, int channelId)
        {
            if (!m_Connected) return false;
            if (m_Socket != null) { m_Socket.Send(writer.ToArray()); return true; }
            if (m_Peer == null) return false;
            NetTransport.Post(m_Peer, writer.ToArray());
            return true;
        }

        public void FlushChannels() { }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => m_Handlers[msgType] = handler;
        public void UnregisterHandler(short msgType) => m_Handlers.Remove(msgType);

        // Both ends learn of it through a Disconnect event on the pump, as UNet's transport reports it.
        public void Disconnect() => Close(true);

        internal void Close(bool notifySelf)
        {
            if (!m_Connected) return;
            m_Connected = false;
            isReady = false;
            if (notifySelf) NetTransport.Post(() => Disconnected());
            m_Socket?.Close();
            var peer = m_Peer;
            if (peer != null && peer.m_Connected) NetTransport.Post(peer.Closed);
        }

        // The other end went away.
        internal void Closed()
        {
            if (!m_Connected) return;
            m_Connected = false;
            isReady = false;
            Disconnected();
        }

        void Disconnected()
        {
            if (m_Client != null) m_Client.OnDisconnected(this);
            else NetworkServer.OnDisconnected(this);
        }

        internal void InvokeHandler(short msgType, NetworkReader reader)
        {
            if (!m_Handlers.TryGetValue(msgType, out var handler) || handler == null)
            {
                Debug.LogError("Unknown message ID " + msgType + " connId:" + connectionId);
                return;
            }
            using (NetContext.For(this))
                handler(new NetworkMessage { conn = this, reader = reader });
        }

        public override string ToString() =>
            "hostId: " + hostId + " connectionId: " + connectionId + " isReady: " + isReady + " channel count: 0";
    }
}
