using System.Collections.Generic;
using CobraNewtonsoft.Json;

namespace MideRel.Facebook.DataTypes.Json
{
	// The Graph API's friends edge: {"data": [friend, ...]}.
	[JsonObject(MemberSerialization.OptIn)]
	public class FacebookFriendCollection
	{
		[JsonProperty("data")]
		public List<FacebookFriend> Friends;

		public bool ContainsFriendWithId(string friendId)
		{
			if (Friends == null || string.IsNullOrEmpty(friendId))
			{
				return false;
			}

			return Friends.Exists(friend => friend != null && friend.Id == friendId);
		}
	}
}
