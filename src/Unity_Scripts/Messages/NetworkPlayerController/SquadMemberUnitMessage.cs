/*
 * Network message describing one squad member by unit type and alive flag, with the enum sent as a
 * 4-byte int and read back by cast.
 */
using Assets.Scripts.Units;
using UnityEngine.Networking;

namespace Assets.Scripts.Messages
{
    public class SquadMemberUnitMessage : MessageBase
    {
        public UnitType UnitType;
        public bool IsAlive;

        public override void Serialize(NetworkWriter writer)
        {
            // Any int value round-trips, even one outside the defined UnitType members.
            writer.Write((int) UnitType);
            writer.Write(IsAlive);
        }

        public override void Deserialize(NetworkReader reader)
        {
            UnitType = (UnitType) reader.ReadInt32();
            IsAlive = reader.ReadBoolean();
        }
    }
}
