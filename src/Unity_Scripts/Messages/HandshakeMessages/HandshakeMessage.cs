/*
 * Network message holding a single version string, written and read as one string field.
 */
using UnityEngine.Networking;

namespace Assets.Scripts.Messages
{
    public class HandshakeMessage : MessageBase
    {
        public string Version;

        public HandshakeMessage()
        {
        }

        public HandshakeMessage(string version)
        {
            Version = version;
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(Version);
        }

        public override void Deserialize(NetworkReader reader)
        {
            Version = reader.ReadString();
        }
    }
}
