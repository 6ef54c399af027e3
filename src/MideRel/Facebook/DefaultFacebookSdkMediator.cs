namespace MideRel.Facebook
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using global::Facebook.Unity;

	using MideRel.Facebook.DataTypes.Permissions;
	using MideRel.Facebook.DataTypes.Requests;
	using MideRel.Facebook.DataTypes.SdkCallResults;

	using HttpMethod = global::Facebook.Unity.HttpMethod;

	// Calls the Facebook SDK (FB) and hands its answers back as the framework's results: an answer the SDK gives goes to
	// the result callback (its own error and cancelled flags included); only a call that cannot be made, or that throws,
	// goes to the fail callback.
	public class DefaultFacebookSdkMediator : IFacebookSdkMediator
	{
		#region Constants
		private const string PERMISSIONS_QUERY = "/me/permissions";
		private const string PERMISSIONS_DATA_KEY = "data";
		private const string PERMISSION_KEY = "permission";
		private const string STATUS_KEY = "status";
		private const string DECLINED_STATUS = "declined";
		private const string CANVAS_PAY_ACTION = "purchaseitem";
		private const string EMPTY_RESULT_ERROR_STRING = "Facebook SDK returned no result";
		#endregion

		#region Events
		public event Action<bool> UnityVisibilityChanged;
		#endregion

		#region Properties
		public bool IsSdkInitialized
		{
			get { return FB.IsInitialized; }
		}

		public bool IsLoggedIn
		{
			get { return FB.IsLoggedIn; }
		}

		public AccessToken CurrentAccessToken
		{
			get { return AccessToken.CurrentAccessToken; }
		}
		#endregion

		#region Initialize
		public void Initialize(string appId, Action<FacebookSdkInitializedResult> initializedCallback, Action<FacebookSdkCallFailReason> initializeFailedCallback, bool cookie, bool logging, bool status, bool xfbml, bool frictionlessRequests, string authResponse, string jsSdkLocale)
		{
			if (FB.IsInitialized)
			{
				OnInitialized(initializedCallback, initializeFailedCallback);
				return;
			}

			try
			{
				FB.Init(appId, null, cookie, logging, status, xfbml, frictionlessRequests, authResponse, jsSdkLocale,
					OnHideUnity,
					() => OnInitialized(initializedCallback, initializeFailedCallback));
			}
			catch (Exception)
			{
				initializeFailedCallback.SafeInvoke(FacebookSdkCallFailReason.ApiCallException);
			}
		}

		private void OnInitialized(Action<FacebookSdkInitializedResult> initializedCallback, Action<FacebookSdkCallFailReason> initializeFailedCallback)
		{
			if (!FB.IsInitialized)
			{
				initializeFailedCallback.SafeInvoke(FacebookSdkCallFailReason.SdkIsNotInitialized);
				return;
			}

			FB.ActivateApp();
			initializedCallback.SafeInvoke(new FacebookSdkInitializedResult(FB.IsInitialized, FB.IsLoggedIn, AccessToken.CurrentAccessToken != null));
		}

		private void OnHideUnity(bool isUnityShown)
		{
			UnityVisibilityChanged.SafeInvoke(isUnityShown);
		}
		#endregion

		#region Login
		public void LoginWithReadPermissions(FacebookRequestedPermission[] readPermissions, Action<FacebookSdkLoginResult> loginSuccessCallback, Action<FacebookSdkCallFailReason> loginFailedCallback)
		{
			Call(loginFailedCallback, () => FB.LogInWithReadPermissions(ToPermissionStrings(readPermissions), result => OnLoginResult(result, loginSuccessCallback, loginFailedCallback)));
		}

		public void LoginWithPublishPermissions(FacebookRequestedPermission[] publishPermissions, Action<FacebookSdkLoginResult> loginSuccessCallback, Action<FacebookSdkCallFailReason> loginFailedCallback)
		{
			Call(loginFailedCallback, () => FB.LogInWithPublishPermissions(ToPermissionStrings(publishPermissions), result => OnLoginResult(result, loginSuccessCallback, loginFailedCallback)));
		}

		private static void OnLoginResult(ILoginResult result, Action<FacebookSdkLoginResult> loginSuccessCallback, Action<FacebookSdkCallFailReason> loginFailedCallback)
		{
			if (result == null)
			{
				loginFailedCallback.SafeInvoke(FacebookSdkCallFailReason.LoginResultIsInvalid);
				return;
			}

			if (!result.Cancelled && !string.IsNullOrEmpty(result.Error))
			{
				loginFailedCallback.SafeInvoke(FacebookSdkCallFailReason.ApiCallException);
				return;
			}

			loginSuccessCallback.SafeInvoke(new FacebookSdkLoginResult(result));
		}

		public void IsAccessTokenSynchronized(AccessToken accessToken, Action<string[], bool> callback)
		{
			if (accessToken == null || !FB.IsInitialized)
			{
				callback.SafeInvoke(new string[0], true);
				return;
			}

			try
			{
				FB.API(PERMISSIONS_QUERY, HttpMethod.GET, result =>
				{
					if (result == null || !string.IsNullOrEmpty(result.Error))
					{
						callback.SafeInvoke(new string[0], true);
						return;
					}

					callback.SafeInvoke(GetDeclinedPermissions(result), false);
				});
			}
			catch (Exception)
			{
				callback.SafeInvoke(new string[0], true);
			}
		}

		private static string[] GetDeclinedPermissions(IGraphResult result)
		{
			var declinedPermissions = new List<string>();
			object data;
			if (result.ResultDictionary == null || !result.ResultDictionary.TryGetValue(PERMISSIONS_DATA_KEY, out data))
			{
				return declinedPermissions.ToArray();
			}

			var entries = data as IEnumerable<object>;
			if (entries == null)
			{
				return declinedPermissions.ToArray();
			}

			foreach (var entry in entries.OfType<IDictionary<string, object>>())
			{
				object permission;
				object status;
				if (entry.TryGetValue(PERMISSION_KEY, out permission) && entry.TryGetValue(STATUS_KEY, out status) &&
				    DECLINED_STATUS.Equals(status as string) && FacebookPermissions.PermissionStringNamesToEnum.ContainsKey(permission as string ?? string.Empty))
				{
					declinedPermissions.Add((string)permission);
				}
			}

			return declinedPermissions.ToArray();
		}

		public void LogOut(Action successCallback, Action<FacebookSdkCallFailReason, string> failedCallback)
		{
			if (!Call(failedCallback, FB.LogOut))
			{
				return;
			}

			successCallback.SafeInvoke();
		}

		public void RevokeLogin(Action<bool> callback)
		{
			if (!FB.IsLoggedIn)
			{
				callback.SafeInvoke(false);
				return;
			}

			try
			{
				FB.API(PERMISSIONS_QUERY, HttpMethod.DELETE, result =>
				{
					bool isRevoked = result != null && string.IsNullOrEmpty(result.Error);
					if (isRevoked)
					{
						FB.LogOut();
					}

					callback.SafeInvoke(isRevoked);
				});
			}
			catch (Exception)
			{
				callback.SafeInvoke(false);
			}
		}
		#endregion

		#region Graph and Dialogs
		public void ApiCall(string query, HttpMethod httpMethod, Action<FacebookSdkApiCallResult> resultCallback, Action<FacebookSdkCallFailReason, string> apiCallFailedCallback, IDictionary<string, string> formData)
		{
			if (string.IsNullOrEmpty(query))
			{
				apiCallFailedCallback.SafeInvoke(FacebookSdkCallFailReason.QueryIsEmpty, string.Empty);
				return;
			}

			Call(apiCallFailedCallback, () => FB.API(query, httpMethod, result =>
			{
				if (result == null)
				{
					apiCallFailedCallback.SafeInvoke(FacebookSdkCallFailReason.ResponseIsInvalid, EMPTY_RESULT_ERROR_STRING);
					return;
				}

				resultCallback.SafeInvoke(new FacebookSdkApiCallResult(result));
			}, formData));
		}

		public void PostToWall(FacebookPostToWallRequest request, Action<FacebookSdkShareCallResult> resultCallback, Action<FacebookSdkCallFailReason, string> apiCallFailedCallback)
		{
			Call(apiCallFailedCallback, () => FB.FeedShare(request.FriendId ?? string.Empty, request.LinkUri, request.LinkName ?? string.Empty,
				request.LinkCaption ?? string.Empty, request.LinkDescription ?? string.Empty, request.ImageUri, request.MediaSource ?? string.Empty,
				result => resultCallback.SafeInvoke(new FacebookSdkShareCallResult(result))));
		}

		public void SendAppInvite(FacebookAppInviteRequest request, Action<FacebookSdkAppRequestResult> resultCallback, Action<FacebookSdkCallFailReason, string> apiCallFailedCallback)
		{
			Call(apiCallFailedCallback, () => FB.AppRequest(request.Message, request.TargetIds, null, null, null, request.Data ?? string.Empty, request.Title ?? string.Empty,
				result => resultCallback.SafeInvoke(new FacebookSdkAppRequestResult(result))));
		}

		public void SendOGActionInvite(FacebookOGActionInviteRequest request, Action<FacebookSdkAppRequestResult> resultCallback, Action<FacebookSdkCallFailReason, string> apiCallFailedCallback)
		{
			Call(apiCallFailedCallback, () => FB.AppRequest(request.Message, request.OGActionType, request.ObjectId, request.TargetIds, request.Data ?? string.Empty, request.Title ?? string.Empty,
				result => resultCallback.SafeInvoke(new FacebookSdkAppRequestResult(result))));
		}

		public void CanvasPay(string productId, int quantity, int? quantityMin, int? quantityMax, string requestId, string pricepointId, string testCurrency, Action<FacebookSdkPayApiCallResult> resultCallback, Action<FacebookSdkCallFailReason, string> failCallback)
		{
			Call(failCallback, () => FB.Canvas.Pay(productId, CANVAS_PAY_ACTION, quantity, quantityMin, quantityMax, requestId, pricepointId, testCurrency,
				result => resultCallback.SafeInvoke(new FacebookSdkPayApiCallResult(result))));
		}
		#endregion

		#region App Events
		public void LogAppEvent(string eventName, float? value, Dictionary<string, object> parameters, Action<FacebookSdkCallFailReason, string> apiCallFailedCallback)
		{
			Call(apiCallFailedCallback, () => FB.LogAppEvent(eventName, value, parameters));
		}

		public void LogPurchaseEvent(float value, string currency, Dictionary<string, object> parameters, Action<FacebookSdkCallFailReason, string> failedCallback)
		{
			Call(failedCallback, () => FB.LogPurchase(value, currency, parameters));
		}
		#endregion

		#region Private Methods
		private static bool Call(Action<FacebookSdkCallFailReason, string> failCallback, Action sdkCall)
		{
			if (!FB.IsInitialized)
			{
				failCallback.SafeInvoke(FacebookSdkCallFailReason.SdkIsNotInitialized, string.Empty);
				return false;
			}

			try
			{
				sdkCall();
				return true;
			}
			catch (Exception exception)
			{
				failCallback.SafeInvoke(FacebookSdkCallFailReason.ApiCallException, exception.Message);
				return false;
			}
		}

		private static void Call(Action<FacebookSdkCallFailReason> failCallback, Action sdkCall)
		{
			Call((reason, message) => failCallback.SafeInvoke(reason), sdkCall);
		}

		private static IEnumerable<string> ToPermissionStrings(FacebookRequestedPermission[] permissions)
		{
			if (permissions == null)
			{
				return new string[0];
			}

			return permissions.Select(permission => FacebookPermissions.PermissionNameToPermissionNameString[permission.Name]).ToArray();
		}
		#endregion
	}
}
