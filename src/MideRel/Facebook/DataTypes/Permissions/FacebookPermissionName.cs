namespace MideRel.Facebook.DataTypes.Permissions
{
	// Facebook permissions by the names the Graph API gives them.
	public enum FacebookPermissionName
	{
		public_profile,
		email,
		user_friends,
		user_birthday,
		user_gender,
		user_age_range,
		user_location,
		publish_actions
	}
}
