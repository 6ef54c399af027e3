/*
 * Logs in by requesting the configured permissions and accepts the result only if every critical
 * read permission among them appears as granted.
 */
using System;
using System.Linq;
using MideRel.Facebook;
using MideRel.Facebook.DataTypes.Permissions;
using MideRel.Facebook.DataTypes.SdkCallResults;
using MideRel.FacebookFlow.Data;
using MideRel.Logs;

namespace MideRel.FacebookFlow.Processors.Login {
	
	public class PermissionsLoginProcessor : BaseLoginProcessor
	{
		private const string CRITICAL_PERMISSION_DECLINED_FORMAT = "Critical permission declined: {0}";

		private readonly FacebookRequestedPermission[] _permissions;
		
		public PermissionsLoginProcessor(IFacebookManager facebookManager)
			: this(facebookManager, FacebookConsts.DefaultPermissions)
		{
		}

		public PermissionsLoginProcessor(IFacebookManager facebookManager, FacebookRequestedPermission[] permissions)
			: base(facebookManager)
		{
			_permissions = permissions;
		}

		protected override void PerformLogin(Action<FacebookSdkLoginResult> success, Action<FacebookSdkCallFailReason> fail)
		{
			FacebookManager.Login(_permissions, success, fail);
		}

		/// <summary>
		/// The local flag starts true and is set false at the first critical permission not
		/// granted, so the method returns true when all are granted, including when no read
		/// permission is critical. Example: with critical A and B and only A granted, it logs B and
		/// returns false.
		/// </summary>
		protected override bool AreCriticalPermissionsApproved(FacebookSdkLoginResult loginResult)
		{
			// Only the read subset of the requested permissions feeds the critical scope.
			FacebookRequestedPermission[] readPermissions = GetReadPermissions(_permissions);
			FacebookRequestedPermissionScope _permissionsScope =
				new FacebookRequestedPermissionScope(readPermissions);

			FacebookRequestedPermission[] criticalPermissions =
				_permissionsScope.GetCriticalReadPermissionScope();

			// check for the scope
			bool isCriticalDeclined = true;
			foreach (FacebookRequestedPermission criticalPermission in criticalPermissions)
			{
				if (!loginResult.GrantedPermissions.IsPermissionGranted(criticalPermission.Name))
				{
					JellyLog.Log(string.Format(CRITICAL_PERMISSION_DECLINED_FORMAT, criticalPermission.Name), LogLevelType.Error);
					isCriticalDeclined = false;
					break;
				}
			}

			return isCriticalDeclined;
		}

		/// <summary>
		/// Wraps the permissions in a scope just to extract the read ones as a new array.
		/// </summary>
		private FacebookRequestedPermission[] GetReadPermissions(FacebookRequestedPermission[] permissions)
		{
			FacebookRequestedPermissionScope permissionScope = new FacebookRequestedPermissionScope(permissions);

			return permissionScope.GetReadPermissions().ToArray();
		}
	}
}
