namespace MideRel.Facebook
{
	using System;
	using System.Collections.Generic;

	using global::Facebook.Unity;

	using MideRel.Facebook.DataTypes.Permissions;
	using MideRel.Facebook.DataTypes.Requests;
	using MideRel.Facebook.DataTypes.SdkCallResults;

	using HttpMethod = global::Facebook.Unity.HttpMethod;

	// The game's access to the Facebook SDK: initialization, login and logout, graph calls and invites.
	public interface IFacebookManager
	{
		bool IsInitialized { get; }

		bool IsLoggedIn { get; }

		IFacebookWebInterface Web { get; }

		void Initialize(Action<FacebookSdkInitializedResult> initializedCallback, Action<FacebookSdkCallFailReason> initializeFailedCallback, string appId, bool cookie = true, bool logging = true, bool status = true, bool xfbml = true, bool frictionlessRequests = true, string authResponse = null, string jsSdkLocale = "en_US", IFacebookSdkMediator sdkMediator = null);

		void Login(AccessToken accessToken, Action<FacebookSdkLoginResult> loginSuccessCallback, Action<FacebookSdkCallFailReason> loginFailedCallback);

		void Login(FacebookRequestedPermission[] permissions, Action<FacebookSdkLoginResult> loginSuccessCallback, Action<FacebookSdkCallFailReason> loginFailedCallback);

		void LogOut(Action successCallback, Action<FacebookSdkCallFailReason, string> failedCallback);

		void RevokeLogin(Action<bool> callback);

		void ApiCall(string query, HttpMethod httpMethod, Action<FacebookSdkApiCallResult> resultCallback, Action<FacebookSdkCallFailReason, string> apiCallFailedCallback, IDictionary<string, string> formData = null);

		void SendAppInvite(FacebookAppInviteRequest request, Action<FacebookSdkAppRequestResult> resultCallback, Action<FacebookSdkCallFailReason, string> apiCallFailedCallback);
	}
}
