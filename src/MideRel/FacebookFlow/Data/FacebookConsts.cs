/*
 * Defines reusable, sealed field sets for the Graph "me" query, plus the default login
 * permissions. FullUserDataFields copies every field of PlayingUserDataFields and adds a friends
 * list. The other sets each ask for a single field.
 */
namespace MideRel.FacebookFlow.Data
{
	using MideRel.Facebook.DataTypes.Permissions;

	public static class FacebookConsts
	{
		/// <summary>
		/// Sealed on creation, so any later AddField or UpdateAll call on this shared instance
		/// throws.
		/// </summary>
		public static readonly FacebookUserDataFields PlayingUserDataFields =
			new FacebookUserDataFields()
				.AddField("permissions")
				.AddField("id")
				.AddField("name")
				.AddField("email")
				.AddField("age_range")
				.AddField("picture")
				.AddField("first_name")
				.AddField("last_name")
				.AddField("gender")
				.AddField("birthday")
				.AddField("third_party_id")
				.Seal();

		public static readonly FacebookUserDataFields FullUserDataFields =
			new FacebookUserDataFields()
				.UpdateAll(PlayingUserDataFields)
				.AddField("friends", "limit(5000)", "fields(name,picture,id)")
				.Seal();

		public static readonly FacebookUserDataFields BusinessTokenOnlyDataFields =
			new FacebookUserDataFields()
				.AddField("token_for_business")
				.Seal();

		public static readonly FacebookUserDataFields InvitableFriendsOnlyDataFields =
			new FacebookUserDataFields()
				.AddField("invitable_friends", "limit(5000)")
				.Seal();

		public static readonly FacebookUserDataFields LocationDataOnlyFields =
			new FacebookUserDataFields()
				.AddField("location{location{country_code,country,city,state,region}}")
				.Seal();

		/// <summary>
		/// Unlike the field sets this array is not readonly, so the shared default can be replaced
		/// at runtime.
		/// </summary>
		public static FacebookRequestedPermission[] DefaultPermissions = new[]
		{
			new FacebookRequestedPermission(FacebookPermissionName.public_profile, FacebookPermissionPriority.Critical),
			new FacebookRequestedPermission(FacebookPermissionName.user_friends, FacebookPermissionPriority.Optional),
		};
	}
}
