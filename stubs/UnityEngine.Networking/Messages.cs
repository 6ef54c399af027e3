// Stand-in for UNet's message layer (UnityEngine.Networking, .NetworkSystem): MessageBase, NetworkMessage
// (the received message with its reader), NetworkMessageDelegate, the built-in message ids (MsgType, used inside) and
// EmptyMessage. Message bodies travel as bytes written by Serialize and read back by Deserialize.
namespace UnityEngine.Networking
{
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public abstract class MessageBase
    {
        public virtual void Deserialize(NetworkReader reader) { }
        public virtual void Serialize(NetworkWriter writer) { }
    }

    public class NetworkMessage
    {
        public NetworkConnection conn;
        public NetworkReader reader;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            var msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }
    }

    internal static class MsgType
    {
        public const short ObjectDestroy = 1;
        public const short Rpc = 2;
        public const short ObjectSpawn = 3;
        public const short Owner = 4;
        public const short Command = 5;
        public const short UpdateVars = 8;
        public const short SyncList = 9;
        public const short ObjectSpawnScene = 10;
        public const short ObjectHide = 13;
        public const short Connect = 32;
        public const short Disconnect = 33;
        public const short Ready = 35;
        public const short NotReady = 36;
        public const short AddPlayer = 37;
    }
}

namespace UnityEngine.Networking.NetworkSystem
{
    public class EmptyMessage : MessageBase { }
}
