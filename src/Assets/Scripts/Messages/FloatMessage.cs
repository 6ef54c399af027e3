/*
 * Network message carrying one float. The parameterless constructor lets the receiver build an
 * empty instance before Deserialize fills it.
 */
using UnityEngine.Networking;

namespace Assets.Scripts.Messages
{
	public class FloatMessage : MessageBase
	{
		public float Value;

		public FloatMessage()
		{
		}

		public FloatMessage(float value)
		{
			Value = value;
		}

		public override void Serialize(NetworkWriter writer)
		{
			// Written as a 4-byte float and read back with ReadSingle, in the same order.
			writer.Write(Value);
		}

		public override void Deserialize(NetworkReader reader)
		{
			Value = reader.ReadSingle();
		}
	}
}
