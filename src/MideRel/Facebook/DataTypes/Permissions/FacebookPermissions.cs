using System;
using System.Collections.Generic;

namespace MideRel.Facebook.DataTypes.Permissions
{
	// What each permission is for, and its Graph API name both ways.
	public static class FacebookPermissions
	{
		public static readonly Dictionary<FacebookPermissionName, FacebookPermissionAction> PermissionToAction =
			new Dictionary<FacebookPermissionName, FacebookPermissionAction>();

		public static readonly Dictionary<string, FacebookPermissionName> PermissionStringNamesToEnum =
			new Dictionary<string, FacebookPermissionName>();

		public static readonly Dictionary<FacebookPermissionName, string> PermissionNameToPermissionNameString =
			new Dictionary<FacebookPermissionName, string>();

		static FacebookPermissions()
		{
			foreach (FacebookPermissionName permissionName in Enum.GetValues(typeof(FacebookPermissionName)))
			{
				string permissionString = permissionName.ToString();
				PermissionStringNamesToEnum[permissionString] = permissionName;
				PermissionNameToPermissionNameString[permissionName] = permissionString;
				PermissionToAction[permissionName] = permissionString.StartsWith("publish_", StringComparison.Ordinal)
					? FacebookPermissionAction.Publish
					: FacebookPermissionAction.Read;
			}
		}
	}
}
