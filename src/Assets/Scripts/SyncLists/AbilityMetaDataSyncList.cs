/*
 * Serializes ability entries for a networked list as a four-byte type followed by a packed level.
 * DeserializeItem must read the same fields in the same order. A level of -1 round-trips through
 * the unsigned cast.
 */
using Assets.Scripts.Abilities;
using UnityEngine.Networking;

namespace Assets.Scripts.Networking.SyncLists
{
    public class AbilityMetaDataSyncList : SyncListStruct<AbilityMetaData>
    {
        public override void SerializeItem(NetworkWriter writer, AbilityMetaData item)
        {
            writer.Write((int)item.Type);
            writer.WritePackedUInt32((uint)item.Level);
        }

        public override AbilityMetaData DeserializeItem(NetworkReader reader)
        {
            return new AbilityMetaData
            {
                Type = (Types.AbilityType)reader.ReadInt32(),
                Level = (int)reader.ReadPackedUInt32(),
            };
        }
    }
}
