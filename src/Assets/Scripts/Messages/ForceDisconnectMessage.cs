/*
 * Network message telling a client why it is being disconnected, sent as a single enum value.
 */
using Assets.Scripts.Types;
using UnityEngine.Networking;

namespace Assets.Scripts.Messages
{
	public class ForceDisconnectionMessage : MessageBase
	{
		public ForcedDisconnectionType forcedDisconnectionType;

		public ForceDisconnectionMessage()
		{
		}

		public ForceDisconnectionMessage(ForcedDisconnectionType forcedDisconnectionType)
		{
			this.forcedDisconnectionType = forcedDisconnectionType;
		}

		public override void Serialize(NetworkWriter writer)
		{
			// Sent as a 32-bit int. On receipt the int is cast straight back, so a number with no
			// matching member still yields an enum value with that number.
			writer.Write((int) forcedDisconnectionType);
		}

		public override void Deserialize(NetworkReader reader)
		{
			forcedDisconnectionType = (ForcedDisconnectionType) reader.ReadInt32();
		}
	}
}
