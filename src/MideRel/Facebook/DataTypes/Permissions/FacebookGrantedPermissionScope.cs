using System.Collections.Generic;
using MideRel.Facebook.DataTypes.SdkCallResults;

namespace MideRel.Facebook.DataTypes.Permissions
{
	// The permissions the person has granted, as the access token of a login carries them.
	public class FacebookGrantedPermissionScope
	{
		private readonly HashSet<FacebookPermissionName> _grantedPermissions = new HashSet<FacebookPermissionName>();

		public FacebookGrantedPermissionScope(IEnumerable<string> grantedPermissions)
		{
			if (grantedPermissions == null)
			{
				return;
			}

			foreach (string permissionString in grantedPermissions)
			{
				FacebookPermissionName permissionName;
				if (permissionString != null && FacebookPermissions.PermissionStringNamesToEnum.TryGetValue(permissionString.Trim(), out permissionName))
				{
					_grantedPermissions.Add(permissionName);
				}
			}
		}

		public static FacebookGrantedPermissionScope FromFacebookLoginResult(FacebookSdkLoginResult loginResult)
		{
			bool hasAccessToken = loginResult != null && loginResult.AccessToken != null;
			return new FacebookGrantedPermissionScope(hasAccessToken ? loginResult.AccessToken.Permissions : null);
		}

		public bool IsPermissionGranted(FacebookPermissionName permissionName)
		{
			return _grantedPermissions.Contains(permissionName);
		}
	}
}
