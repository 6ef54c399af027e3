/*
 * Network message telling a client to show the unit selection screen, with its duration, a server
 * timestamp and whether it is a monster selection. Fields are written and read in matching order.
 */
using UnityEngine.Networking;

namespace Assets.Scripts.Messages
{
    public class ShowUnitSelectionScreenMessage : MessageBase
    {
        public float ScreenDuration;
        public int ServerTimestamp;
        public bool IsMonsterSelection;

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(ScreenDuration);
            // The unchecked int-to-uint cast and its reverse in Deserialize round-trip any int,
            // including negatives.
            writer.WritePackedUInt32((uint) ServerTimestamp);
            writer.Write(IsMonsterSelection);
        }

        public override void Deserialize(NetworkReader reader)
        {
            ScreenDuration = reader.ReadSingle();
            ServerTimestamp = (int) reader.ReadPackedUInt32();
            IsMonsterSelection = reader.ReadBoolean();
        }
    }
}
