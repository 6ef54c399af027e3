/*
 * Network message that announces a game start with a unit type, a float time and an int server
 * timestamp. The unit type travels as a raw short, and the UnitType property casts it back on
 * read.
 */
using Assets.Scripts.Units;
using UnityEngine.Networking;

namespace Assets.Scripts.Messages
{
	public class GameStartingMessage : MessageBase
	{
		public short RawUnitType;
		public float Time;
		public int ServerTimestamp;

		public GameStartingMessage(short rawUnitType, float time, int serverTimestamp)
		{
			RawUnitType = rawUnitType;
			Time = time;
			ServerTimestamp = serverTimestamp;
		}

		public GameStartingMessage()
		{
		}

		public UnitType UnitType
		{
			get { return (UnitType) RawUnitType; }
		}

		public override void Serialize(NetworkWriter writer)
		{
			// Packed writes keep small values short. A negative short turns into a large uint
			// here, and casting back to short on read restores the original bits.
			writer.WritePackedUInt32((uint) RawUnitType);
			writer.Write(Time);
			// Uses the same packed round trip through uint as the unit type; the int value comes
			// back unchanged.
			writer.WritePackedUInt32((uint) ServerTimestamp);
		}

		public override void Deserialize(NetworkReader reader)
		{
			RawUnitType = (short) reader.ReadPackedUInt32();
			Time = reader.ReadSingle();
			ServerTimestamp = (int) reader.ReadPackedUInt32();
		}
	}
}
