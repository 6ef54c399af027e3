/*
 * Extends the basic user data with permissions, playing friends and invitable friends lists read
 * from JSON, and adds friend-lookup helpers.
 */
namespace MideRel.FacebookFlow.Data
{
	using CobraNewtonsoft.Json;

	using MideRel.Facebook.DataTypes.Json;

	public class FacebookFullUserData : FacebookPlayingUserData
	{
		#region Public Fields
		[JsonProperty(PropertyName = "permissions")]
		public FacebookPermissionCollection UserPermissions;

		[JsonProperty(PropertyName = "friends")]
		public FacebookFriendCollection PlayingFriends;

		[JsonProperty(PropertyName = "invitable_friends")]
		public FacebookFriendCollection InvitableFriends;
		#endregion

		#region Public Methods
		/// <summary>
		/// Returns false when the friends list was absent from the response and left null;
		/// otherwise it defers to the collection's id lookup.
		/// </summary>
		public bool IsFriendWith(string friendId)
		{
			if (PlayingFriends == null)
			{
				return false;
			}
			return PlayingFriends.ContainsFriendWithId(friendId);
		}
		#endregion

		#region Properties
		public bool HasLocationData
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Same null handling as IsFriendWith, applied to the invitable friends list.
		/// </summary>
		public bool CanInviteToPlay(string friendId)
		{
			if (InvitableFriends == null)
			{
				return false;
			}
			return InvitableFriends.ContainsFriendWithId(friendId);
		}
		#endregion
	}
}
