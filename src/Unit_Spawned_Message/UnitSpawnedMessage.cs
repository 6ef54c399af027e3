/*
 * Network message announcing a spawned unit by id, with a flag for reconnection. Serialize and
 * Deserialize must keep the same field order, and id uses packed variable-length encoding.
 */
using UnityEngine.Networking;

namespace Assets.Scripts.Messages
{
    public class UnitSpawnedMessage : MessageBase
    {
        public uint id;
        public bool isReconnection;

        public UnitSpawnedMessage()
        {
        }

        /// <summary>
        /// Leaves isReconnection false; set it separately when needed.
        /// </summary>
        public UnitSpawnedMessage(uint id)
        {
            this.id = id;
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32(id);
            writer.Write(isReconnection);
        }

        public override void Deserialize(NetworkReader reader)
        {
            id = reader.ReadPackedUInt32();
            isReconnection = reader.ReadBoolean();
        }
    }
}
