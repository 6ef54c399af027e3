/*
 * Logs in again with the access token the SDK already holds. The login is treated as failed when
 * the result lists a declined permission that is critical among the requested read permissions.
 * Only the declined list is checked, so a critical permission that is neither granted nor declined
 * passes.
 */
using MideRel.Facebook;
using MideRel.Facebook.DataTypes.Permissions;
using MideRel.Facebook.DataTypes.SdkCallResults;
using MideRel.FacebookFlow.Data;
using MideRel.Logs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MideRel.FacebookFlow.Processors.Login
{
	public class AccessTokenLoginProcessor : BaseLoginProcessor
	{

		private const string PERMISSIONS_DECLINED_FORMAT = "Critical permissions declined: {0}";

		private readonly FacebookRequestedPermission[] _permissions;

		public AccessTokenLoginProcessor(IFacebookManager facebookManager, FacebookRequestedPermission[] permissions)
			: base(facebookManager)
		{
			_permissions = permissions;
		}
		
		public AccessTokenLoginProcessor(IFacebookManager facebookManager)
			: this(facebookManager, FacebookConsts.DefaultPermissions)
		{
		}

		protected override void PerformLogin(Action<FacebookSdkLoginResult> success, Action<FacebookSdkCallFailReason> fail)
		{
			// Reads the token from the Facebook Unity SDK's static CurrentAccessToken, not from
			// IFacebookManager; the flow manager takes this path only when that token is non-null.
			FacebookManager.Login(global::Facebook.Unity.AccessToken.CurrentAccessToken, success, fail);
		}

		protected override bool AreCriticalPermissionsApproved(FacebookSdkLoginResult loginResult)
		{
			bool isOneOfCriticalPermissionsDeclined = IsOneOfCriticalPermissionDeclined(loginResult);

			return !isOneOfCriticalPermissionsDeclined;
		}

		private bool IsOneOfCriticalPermissionDeclined(FacebookSdkLoginResult loginResult)
		{
			// Check for critical declines
			if (loginResult.HasDeclinedPermissions)
			{
				// The scope is built from every requested permission;
				// GetCriticalReadPermissionScope then narrows it to the critical read ones.
				FacebookRequestedPermissionScope _permissionsScope =
					new FacebookRequestedPermissionScope(_permissions);

				FacebookRequestedPermission[] criticalPermissions =
					_permissionsScope.GetCriticalReadPermissionScope();

				// currently we check only for read permissions
				IList<string> criticalDeclines = GetCriticalDeclinedPermissions(loginResult.DeclinedPermissions, criticalPermissions);

				//critical permissions failed
				if (criticalDeclines.Count > 0)
				{
					JellyLog.Log(string.Format(PERMISSIONS_DECLINED_FORMAT,string.Join(",",criticalDeclines.ToArray())), LogLevelType.Log);
					return true;
				}
			}
			return false;
		}

		private IList<string> GetCriticalDeclinedPermissions(IList<Facebook.DataTypes.Json.FacebookPermission> declinedPermissions, IList<FacebookRequestedPermission> criticalRequestedPermissions)
		{
			List<string> declinedCritical = new List<string>();
			// Compares each declined permission with each critical one by name, so a name listed
			// twice among the critical permissions is added twice. Example: declined A and B with
			// critical B and C gives a list holding only B's string name, which the caller logs
			// and counts.
			foreach (var declinedPermission in declinedPermissions)
			{
				foreach (var criticalRequestedPermission in criticalRequestedPermissions)
				{
					if (declinedPermission.GetPermissionName() == criticalRequestedPermission.Name)
					{
						string criticalName = FacebookPermissions.PermissionNameToPermissionNameString[declinedPermission.GetPermissionName()];
						declinedCritical.Add(criticalName); 
					}
				}
			}

			return declinedCritical;
		}
	}
}
