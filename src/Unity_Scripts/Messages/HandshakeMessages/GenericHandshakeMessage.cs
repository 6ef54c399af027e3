/*
 * Payload of every BaseNetworkedHandshake exchange. It carries the netId of the object holding the
 * handshake component, a success flag, and the component's runtime type name, which the receiver
 * uses to locate the component. The three fields are written and read in the same order.
 */
using Assets.Scripts.Networking;
using UnityEngine.Networking;

namespace Assets.Scripts.Messages
{
    public class GenericHandshakeMessage : MessageBase
    {
        public NetworkInstanceId Id;
        public bool Status;
        public string HandshakerType;

        /// <summary>
        /// Needed so ReadMessage can construct the message before Deserialize fills it.
        /// </summary>
        public GenericHandshakeMessage()
        {
        }

        public GenericHandshakeMessage(BaseNetworkedHandshake handshaker, bool status)
        {
            Id = handshaker.netId;
            Status = status;
            // The receiver passes this string to GetComponent, so it must name a component type
            // present on both ends.
            HandshakerType = handshaker.GetType().ToString();
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Id);
            writer.Write(Status);
            writer.Write(HandshakerType);
        }

        public override void Deserialize(NetworkReader reader)
        {
            Id = reader.ReadNetworkId();
            Status = reader.ReadBoolean();
            HandshakerType = reader.ReadString();
        }
    }
}
