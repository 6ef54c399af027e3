namespace MideRel.Facebook
{
	using System;
	using System.Collections.Generic;

	using global::Facebook.Unity;

	using MideRel.Facebook.DataTypes.Permissions;
	using MideRel.Facebook.DataTypes.Requests;
	using MideRel.Facebook.DataTypes.SdkCallResults;

	using HttpMethod = global::Facebook.Unity.HttpMethod;

	// The one place that calls the Facebook SDK itself; everything it answers comes back as the framework's results.
	public interface IFacebookSdkMediator
	{
		event Action<bool> UnityVisibilityChanged;

		bool IsSdkInitialized { get; }

		bool IsLoggedIn { get; }

		AccessToken CurrentAccessToken { get; }

		void Initialize(string appId, Action<FacebookSdkInitializedResult> initializedCallback, Action<FacebookSdkCallFailReason> initializeFailedCallback, bool cookie, bool logging, bool status, bool xfbml, bool frictionlessRequests, string authResponse, string jsSdkLocale);

		void LoginWithReadPermissions(FacebookRequestedPermission[] readPermissions, Action<FacebookSdkLoginResult> loginSuccessCallback, Action<FacebookSdkCallFailReason> loginFailedCallback);

		void LoginWithPublishPermissions(FacebookRequestedPermission[] publishPermissions, Action<FacebookSdkLoginResult> loginSuccessCallback, Action<FacebookSdkCallFailReason> loginFailedCallback);

		// Asks the graph for the token's permissions: calls back with the declined ones, or with error true when the token is not accepted.
		void IsAccessTokenSynchronized(AccessToken accessToken, Action<string[], bool> callback);

		void LogOut(Action successCallback, Action<FacebookSdkCallFailReason, string> failedCallback);

		void RevokeLogin(Action<bool> callback);

		void ApiCall(string query, HttpMethod httpMethod, Action<FacebookSdkApiCallResult> resultCallback, Action<FacebookSdkCallFailReason, string> apiCallFailedCallback, IDictionary<string, string> formData);

		void PostToWall(FacebookPostToWallRequest request, Action<FacebookSdkShareCallResult> resultCallback, Action<FacebookSdkCallFailReason, string> apiCallFailedCallback);

		void SendAppInvite(FacebookAppInviteRequest request, Action<FacebookSdkAppRequestResult> resultCallback, Action<FacebookSdkCallFailReason, string> apiCallFailedCallback);

		void SendOGActionInvite(FacebookOGActionInviteRequest request, Action<FacebookSdkAppRequestResult> resultCallback, Action<FacebookSdkCallFailReason, string> apiCallFailedCallback);

		void LogAppEvent(string eventName, float? value, Dictionary<string, object> parameters, Action<FacebookSdkCallFailReason, string> apiCallFailedCallback);

		void LogPurchaseEvent(float value, string currency, Dictionary<string, object> parameters, Action<FacebookSdkCallFailReason, string> failedCallback);

		void CanvasPay(string productId, int quantity, int? quantityMin, int? quantityMax, string requestId, string pricepointId, string testCurrency, Action<FacebookSdkPayApiCallResult> resultCallback, Action<FacebookSdkCallFailReason, string> failCallback);
	}
}
