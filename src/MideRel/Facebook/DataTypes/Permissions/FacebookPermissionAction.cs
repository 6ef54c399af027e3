namespace MideRel.Facebook.DataTypes.Permissions
{
	// Whether a permission lets the game read the person's data or publish for them; each kind is asked in its own login.
	public enum FacebookPermissionAction
	{
		Read,
		Publish
	}
}
