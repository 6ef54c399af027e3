/*
 * Shared login procedure: InternalProcess checks that the SDK is initialized, clears the previous
 * result and asks the subclass to perform the login. OnLoginSucceeded then vets the result and
 * either stores it and resolves, or turns it into a specific fail reason and rejects through
 * OnLoginFailed. Subclasses supply only how to log in and how to judge critical permissions.
 */
using System;
using MideRel.Logs;
using MideRel.Facebook;
using MideRel.Facebook.DataTypes.SdkCallResults;
using MideRel.Facebook.DataTypes.Permissions;

namespace MideRel.FacebookFlow.Processors.Login
{
	public abstract class BaseLoginProcessor : BaseFacebookProcessor, ILoginProcessor
	{
		#region Constants

		private const string LOGIN_SUCCESS_FORMAT = "Facbook login successful {0}";
		private const string LOGIN_FAILED_FORMAT = "Facebook login failed. Reason: {0}";
		#endregion
		#region Methods
		protected abstract void PerformLogin(Action<FacebookSdkLoginResult> success, Action<FacebookSdkCallFailReason> fail);

		protected abstract bool AreCriticalPermissionsApproved(FacebookSdkLoginResult loginResult);

		#endregion

		#region Properties
		public FacebookSdkLoginResult LastLoginResult { get; private set; }

		#endregion

		protected BaseLoginProcessor(IFacebookManager facebookManager)
			: base(facebookManager)
		{

		}

		#region Methods

		protected override void InternalProcess()
		{

			if (!FacebookManager.IsInitialized)
			{
				// Rejects without a fail reason, so LastFailReason stays None.
				RejectCurrentProcess(null);
				return;
			}

			LastLoginResult = null;
			LastFailReason = FacebookSdkCallFailReason.None;

			PerformLogin(OnLoginSucceeded, OnLoginFailed);
		}

		protected void OnLoginSucceeded(FacebookSdkLoginResult loginResult)
		{

			// Checks run in order and stop at the first failure: a canceled result or a missing
			// access token both count as LoginCanceled, an invalid result as LoginResultIsInvalid,
			// and only then are critical permissions judged.
			if (loginResult.Canceled)
			{
				OnLoginFailed(FacebookSdkCallFailReason.LoginCanceled);
				return;
			}

			if (loginResult.AccessToken == null)
			{
				OnLoginFailed(FacebookSdkCallFailReason.LoginCanceled);
				return;
			}

			if (!loginResult.IsValid)
			{
				OnLoginFailed(FacebookSdkCallFailReason.LoginResultIsInvalid);
				return;
			}

			if (!AreCriticalPermissionsApproved(loginResult))
			{
				OnLoginFailed(FacebookSdkCallFailReason.CriticalPermissionNotGranted);
			}
			else
			{
				// LastLoginResult is set only on this fully accepted path.
				LastLoginResult = loginResult;
				JellyLog.Log(string.Format(LOGIN_SUCCESS_FORMAT, this.GetType().Name), LogLevelType.Log);
				ResolveCurrentProcess();
			}
		}
		protected void OnLoginFailed(FacebookSdkCallFailReason failReason)
		{
			JellyLog.Log(string.Format(LOGIN_FAILED_FORMAT, failReason), LogLevelType.Error);
			// Set before rejecting so the flow manager's failure handler can read the reason from
			// this processor.
			LastFailReason = failReason;
			RejectCurrentProcess(null);

		}

		#endregion
	}
}
