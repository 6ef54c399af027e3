namespace MideRel.Facebook.DataTypes.Json
{
	// A permission's status as the Graph API gives it.
	public enum FacebookPermissionStatus
	{
		granted,
		declined,
		expired
	}
}
