namespace MideRel.Facebook.DataTypes.Permissions
{
	// A critical permission must be granted for a login to count; an optional one may be declined.
	public enum FacebookPermissionPriority
	{
		Critical,
		Optional
	}
}
