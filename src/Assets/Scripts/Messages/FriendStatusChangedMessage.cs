/*
 * Network message about one friend's presence change, carrying an id, a name, a friend type and a
 * status. Serialize and Deserialize must handle the four fields in the same order, or the values
 * shift.
 */
using Assets.Scripts.Types;
using UnityEngine.Networking;

namespace Assets.Scripts.Messages
{
	public class FriendStatusChangedMessage : MessageBase
	{
		public int FriendId;
		public string FriendName;
		public InSessionFriendType Type;
		public InSessionFriendStatusType Status;

		public FriendStatusChangedMessage()
		{
		}

		public FriendStatusChangedMessage(int friendId, string friendName, InSessionFriendType type, InSessionFriendStatusType status)
		{
			FriendId = friendId;
			FriendName = friendName;
			Type = type;
			Status = status;
		}

		/// <summary>
		/// The id is printed under the label PublicId.
		/// </summary>
		public override string ToString()
		{
			return string.Format("PublicId: {0}, FriendName: {1}, Type: {2}, Status: {3}",
				FriendId,
				FriendName,
				Type,
				Status);
		}

		public override void Serialize(NetworkWriter writer)
		{
			// Written as a packed (variable-length) uint, so small ids take fewer bytes. A
			// negative id becomes a large uint that uses the longest encoding, and casting back to
			// int restores the same value.
			writer.WritePackedUInt32((uint) FriendId);
			writer.Write(FriendName);
			// Both enums are sent as full 32-bit ints.
			writer.Write((int) Type);
			writer.Write((int) Status);
		}

		public override void Deserialize(NetworkReader reader)
		{
			FriendId = (int) reader.ReadPackedUInt32();
			FriendName = reader.ReadString();
			Type = (InSessionFriendType) reader.ReadInt32();
			Status = (InSessionFriendStatusType) reader.ReadInt32();
		}
	}
}
