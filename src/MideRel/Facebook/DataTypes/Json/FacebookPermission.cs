using CobraNewtonsoft.Json;
using MideRel.Facebook.DataTypes.Permissions;

namespace MideRel.Facebook.DataTypes.Json
{
	// One entry of the Graph API's permissions list: {"permission": "email", "status": "granted"}.
	[JsonObject(MemberSerialization.OptIn)]
	public class FacebookPermission
	{
		[JsonProperty("permission")]
		public string Permission;

		[JsonProperty("status")]
		public FacebookPermissionStatus Status;

		public FacebookPermissionName PermissionName
		{
			get { return GetPermissionName(); }
			set { Permission = FacebookPermissions.PermissionNameToPermissionNameString[value]; }
		}

		public FacebookPermissionName GetPermissionName()
		{
			return FacebookPermissions.PermissionStringNamesToEnum[Permission];
		}

		public override string ToString()
		{
			return string.Format("{0}: {1}", Permission, Status);
		}
	}
}
