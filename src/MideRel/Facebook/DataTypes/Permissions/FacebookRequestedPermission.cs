namespace MideRel.Facebook.DataTypes.Permissions
{
	// A permission the game asks for at login, and how much it needs it.
	public class FacebookRequestedPermission
	{
		public FacebookRequestedPermission(FacebookPermissionName name, FacebookPermissionPriority priority)
		{
			Name = name;
			Priority = priority;
		}

		public FacebookPermissionName Name { get; private set; }

		public FacebookPermissionPriority Priority { get; private set; }
	}
}
