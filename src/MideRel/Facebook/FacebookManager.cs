/*
 * Wraps an SDK mediator behind init-checked calls for login, logout, Graph API calls, sharing,
 * invites, app events and canvas payments. Initialize must run first: it creates or accepts the
 * mediator, and until then IsInitialized is false, so most calls just report SdkIsNotInitialized
 * through their fail callback. Once initialized, each call is forwarded to the mediator, and
 * results come back through callbacks rather than return values. Permission login is chained: a
 * read-permission login runs first, and a publish-permission login follows only if needed. The
 * mediator's visibility events are re-raised as UnityVisibilityChanged.
 */
namespace MideRel.Facebook
{
	using System;
	using System.Collections.Generic;

	using global::Facebook.Unity;

	using MideRel.Facebook.DataTypes.Permissions;
	using MideRel.Facebook.DataTypes.Requests;
	using MideRel.Facebook.DataTypes.SdkCallResults;

	using HttpMethod = global::Facebook.Unity.HttpMethod;

	public class FacebookManager : IFacebookManager, IFacebookWebInterface
	{
		#region Public Events
		public event Action<bool> UnityVisibilityChanged;
		#endregion

		#region Private Fields
		/// <summary>
		/// Sent with SdkIsNotInitialized; Pay also sends it when the SDK is initialized but no user
		/// is logged in.
		/// </summary>
		private const string SDK_IS_NOT_INITIALIZED_ERROR_STRING = "Facebook SDK is not initialized";
		/// <summary>
		/// Sent with QueryIsEmpty for a null request from PostOpenGraph, SendAppInvite and
		/// SendOGActionInvite.
		/// </summary>
		private const string OPEN_GRAPH_REQUEST_IS_NULL = "Open graph request is null";
		/// <summary>
		/// Stays null until Initialize runs; IsInitialized and IsLoggedIn treat null as false.
		/// </summary>
		private IFacebookSdkMediator _sdkMediator;
		#endregion

		#region Public Methods
		/// <summary>
		/// Unlike the other calls there is no init check here, so Initialize must have set
		/// _sdkMediator before this is called.
		/// </summary>
		public void RevokeLogin(Action<bool> callback)
		{
			_sdkMediator.RevokeLogin(callback);
		}

		public void LogOut(Action successCallback, Action<FacebookSdkCallFailReason, string> failedCallback)
		{
			if (!IsInitialized)
			{
				failedCallback.SafeInvoke(FacebookSdkCallFailReason.SdkIsNotInitialized, SDK_IS_NOT_INITIALIZED_ERROR_STRING);
				return;
			}

			_sdkMediator.LogOut(successCallback, failedCallback);
		}

		/// <summary>
		/// The token is validated and checked against the SDK before it becomes the current token;
		/// see LoginWithAccessToken.
		/// </summary>
		public void Login(AccessToken accessToken, Action<FacebookSdkLoginResult> loginSuccessCallback, Action<FacebookSdkCallFailReason> loginFailedCallback)
		{
			LoginWithAccessToken(accessToken, loginSuccessCallback, loginFailedCallback);
		}

		public void Login(FacebookRequestedPermission[] permissions, Action<FacebookSdkLoginResult> loginSuccessCallback, Action<FacebookSdkCallFailReason> loginFailedCallback)
		{
			// A null array becomes empty, so no publish step runs and only a read login with no
			// permissions is requested.
			permissions = permissions ?? new FacebookRequestedPermission[0];

			var facebookPermissionScope = new FacebookRequestedPermissionScope(permissions);
			var readPermissions = facebookPermissionScope.GetReadPermissions();
			var publishPermissions = facebookPermissionScope.GetPublishPermissions();

			// The read login must finish before publish permissions are requested; its result is
			// passed on so it can be returned if the publish step is skipped or cancelled.
			LoginWithReadPermissions(

				readPermissions,

				readLoginResult =>
				{
					OnLoginWithReadPermissionsFinished(readLoginResult, publishPermissions, loginSuccessCallback, loginFailedCallback);
				},

				readLoginFailReason =>
				{
					loginFailedCallback.SafeInvoke(readLoginFailReason);
				}
			);
		}

		/// <summary>
		/// Every call replaces _sdkMediator, using DefaultFacebookSdkMediator when none is given.
		/// If the new mediator already reports an initialized SDK, the callback fires at once with
		/// its current state; the third value is whether a current access token exists.
		/// </summary>
		public void Initialize(Action<FacebookSdkInitializedResult> initializedCallback, Action<FacebookSdkCallFailReason> initializeFailedCallback, string appId, bool cookie = true, bool logging = true, bool status = true, bool xfbml = true, bool frictionlessRequests = true, string authResponse = null, string jsSdkLocale = "en_US", IFacebookSdkMediator sdkMediator = null)
		{
			if (sdkMediator == null)
			{
				_sdkMediator = new DefaultFacebookSdkMediator();
			}
			else
			{
				_sdkMediator = sdkMediator;
			}

			// Subscribing removes and then re-adds the handler, so calling Initialize again with
			// the same mediator does not raise the event twice.
			SubscribeToSdkMediatorEvents(_sdkMediator);

			if (IsInitialized)
			{
				initializedCallback.SafeInvoke(new FacebookSdkInitializedResult(_sdkMediator.IsSdkInitialized, _sdkMediator.IsLoggedIn, _sdkMediator.CurrentAccessToken != null));
			}
			else
			{
				_sdkMediator.Initialize(appId, initializedCallback, initializeFailedCallback, cookie, logging, status, xfbml, frictionlessRequests, authResponse, jsSdkLocale);
			}
		}

		public void ApiCall(string query, HttpMethod httpMethod, Action<FacebookSdkApiCallResult> resultCallback, Action<FacebookSdkCallFailReason, string> apiCallFailedCallback, IDictionary<string, string> formData = null)
		{
			if (!IsInitialized)
			{
				apiCallFailedCallback.SafeInvoke(FacebookSdkCallFailReason.SdkIsNotInitialized, SDK_IS_NOT_INITIALIZED_ERROR_STRING);
				return;
			}

			_sdkMediator.ApiCall(query, httpMethod, resultCallback, apiCallFailedCallback, formData);
		}

		public void PostToWall(FacebookPostToWallRequest request, Action<FacebookSdkShareCallResult> resultCallback, Action<FacebookSdkCallFailReason, string> apiCallFaildCallback)
		{
			if (IsInitialized)
			{
				_sdkMediator.PostToWall(request, resultCallback, apiCallFaildCallback);
			}
			else
			{
				apiCallFaildCallback.SafeInvoke(FacebookSdkCallFailReason.SdkIsNotInitialized, SDK_IS_NOT_INITIALIZED_ERROR_STRING);
			}
		}

		/// <summary>
		/// The init check comes before the null-request check, so an uninitialized SDK with a null
		/// request reports SdkIsNotInitialized.
		/// </summary>
		public void PostOpenGraph(FacebookPostOpenGraphRequest request, Action<FacebookSdkApiCallResult> resultCallback, Action<FacebookSdkCallFailReason, string> apiCallFailedCallback)
		{
			if (!IsInitialized)
			{
				apiCallFailedCallback.SafeInvoke(FacebookSdkCallFailReason.SdkIsNotInitialized, SDK_IS_NOT_INITIALIZED_ERROR_STRING);
				return;
			}

			if (request == null)
			{
				apiCallFailedCallback.SafeInvoke(FacebookSdkCallFailReason.QueryIsEmpty, OPEN_GRAPH_REQUEST_IS_NULL);
				return;
			}

			// An open graph post is sent as a Graph API POST, with the request's parameters as
			// form data.
			ApiCall(request.QueryBase, HttpMethod.POST, resultCallback, apiCallFailedCallback, request.Parameters);
		}

		/// <summary>
		/// Here the null check comes first, so a null request reports QueryIsEmpty even before
		/// Initialize has run.
		/// </summary>
		public void SendAppInvite(FacebookAppInviteRequest request, Action<FacebookSdkAppRequestResult> resultCallback, Action<FacebookSdkCallFailReason, string> apiCallFailedCallback)
		{
			if (request == null)
			{
				apiCallFailedCallback.SafeInvoke(FacebookSdkCallFailReason.QueryIsEmpty, OPEN_GRAPH_REQUEST_IS_NULL);
				return;
			}

			if (!IsInitialized)
			{
				apiCallFailedCallback.SafeInvoke(FacebookSdkCallFailReason.SdkIsNotInitialized, SDK_IS_NOT_INITIALIZED_ERROR_STRING);
				return;
			}

			_sdkMediator.SendAppInvite(request, resultCallback, apiCallFailedCallback);
		}

		/// <summary>
		/// Uses the same check order as SendAppInvite, but calls the fail callback directly after
		/// testing it for null.
		/// </summary>
		public void SendOGActionInvite(
			FacebookOGActionInviteRequest request,
			Action<FacebookSdkAppRequestResult> resultCallback,
			Action<FacebookSdkCallFailReason, string> apiCallFailedCallback)
		{
			var isApiCallFailedCallbackNotNull = apiCallFailedCallback != null;
			if (request == null)
			{
				if (isApiCallFailedCallbackNotNull)
					apiCallFailedCallback(FacebookSdkCallFailReason.QueryIsEmpty, OPEN_GRAPH_REQUEST_IS_NULL);
				return;
			}

			if (!IsInitialized)
			{
				if (isApiCallFailedCallbackNotNull)
					apiCallFailedCallback(FacebookSdkCallFailReason.SdkIsNotInitialized, SDK_IS_NOT_INITIALIZED_ERROR_STRING);
				return;
			}

			_sdkMediator.SendOGActionInvite(request, resultCallback, apiCallFailedCallback);
		}

		public void LogAppEvent(string eventName, float? value, Dictionary<string, object> parameters, Action<FacebookSdkCallFailReason, string> apiCallFailedCallback)
		{
			if (!IsInitialized)
			{
				apiCallFailedCallback.SafeInvoke(FacebookSdkCallFailReason.SdkIsNotInitialized, SDK_IS_NOT_INITIALIZED_ERROR_STRING);
				return;
			}

			_sdkMediator.LogAppEvent(eventName, value, parameters, apiCallFailedCallback);
		}

		/// <summary>
		/// There is no init check, so Initialize must have run before this is called.
		/// </summary>
		public void LogPurchaseEvent(float value, string currency, Dictionary<string, object> parameters = null,
			Action<FacebookSdkCallFailReason, string> failedCallback = null)
		{
			_sdkMediator.LogPurchaseEvent(value, currency, parameters, failedCallback);
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// Returns null when the SDK is not initialized or no user is logged in. Otherwise the
		/// result wraps the SDK's static current access token, not a token held by this class.
		/// </summary>
		public FacebookSdkLoginResult GetLoginResultForCurrentState()
		{
			if (!IsInitialized)
			{
				return null;
			}

			if (!IsLoggedIn)
			{
				return null;
			}

			return new FacebookSdkLoginResult(AccessToken.CurrentAccessToken);
		}
		#endregion

		#region IFacebookManager
		/// <summary>
		/// The web-only API is this same object seen through IFacebookWebInterface.
		/// </summary>
		public IFacebookWebInterface Web => this;
		#endregion

		#region IFacebookSdkMediator
		public bool IsInitialized
		{
			get
			{
				return _sdkMediator != null && _sdkMediator.IsSdkInitialized;
			}
		}

		public bool IsLoggedIn
		{
			get
			{
				return _sdkMediator != null && _sdkMediator.IsLoggedIn;
			}
		}
		#endregion

		#region IFacebookWebInterface
		public void Pay(
			string productId,
			int quantity = 1,
			string requestId = null,
			int? quantityMin = null,
			int? quantityMax = null,
			string pricepointId = null,
			string testCurrency = null,
			Action<FacebookSdkPayApiCallResult> resultCallback = null,
			Action<FacebookSdkCallFailReason, string> failCallback = null
		)
		{
			// Both conditions are required; a missing login is also reported as
			// SdkIsNotInitialized.
			if (IsInitialized && IsLoggedIn)
			{
				_sdkMediator.CanvasPay(productId, quantity, quantityMin, quantityMax, requestId, pricepointId, testCurrency, resultCallback, failCallback);
			}
			else
			{
				failCallback.SafeInvoke(FacebookSdkCallFailReason.SdkIsNotInitialized, SDK_IS_NOT_INITIALIZED_ERROR_STRING);
			}
		}
		#endregion

		#region Private Methods

		#region LoginInternal
		private void LoginWithAccessToken(AccessToken accessToken, Action<FacebookSdkLoginResult> loginSuccessCallback, Action<FacebookSdkCallFailReason> loginFailedCallback)
		{
			// A null token or an empty token string fails with AccessTokenIsEmpty before the init
			// state is even checked.
			if (accessToken == null || String.IsNullOrEmpty(accessToken.TokenString))
			{
				loginFailedCallback.SafeInvoke(FacebookSdkCallFailReason.AccessTokenIsEmpty);
				return;
			}

			if (!IsInitialized)
			{
				loginFailedCallback.SafeInvoke(FacebookSdkCallFailReason.SdkIsNotInitialized);
				return;
			}

			// The mediator reports whether the token is usable. On error the SDK's global current
			// token is cleared and ApiCallException is reported; otherwise the token becomes the
			// global current token and the success result carries the declined permissions.
			_sdkMediator.IsAccessTokenSynchronized(
				accessToken,
				(declinedPermissions,
					error) =>
				{
					if (error)
					{
						AccessToken.CurrentAccessToken = null;
						loginFailedCallback.SafeInvoke(FacebookSdkCallFailReason.ApiCallException);
					}
					else
					{
						AccessToken.CurrentAccessToken = accessToken;
						var defaultLoginResult = new FacebookSdkLoginResult(accessToken, declinedPermissions);
						loginSuccessCallback.SafeInvoke(defaultLoginResult);
					}
				});
		}        

		private void LoginWithReadPermissions(FacebookRequestedPermission[] readPermissions, Action<FacebookSdkLoginResult> loginSuccessCallback, Action<FacebookSdkCallFailReason> loginFailedCallback)
		{
			if (!IsInitialized)
			{
				loginFailedCallback.SafeInvoke(FacebookSdkCallFailReason.SdkIsNotInitialized);
				return;
			}

			_sdkMediator.LoginWithReadPermissions(readPermissions, loginSuccessCallback, loginFailedCallback);
		}

		private void OnLoginWithReadPermissionsFinished(
			FacebookSdkLoginResult readPermmissionsLoginResult, 
			FacebookRequestedPermission[] publishPermissions, 
			Action<FacebookSdkLoginResult> loginSuccessCallback, 
			Action<FacebookSdkCallFailReason> loginFailedCallback
		)
		{
			// A cancelled read login goes to the success callback, not the fail callback, so
			// callers must check Canceled themselves.
			if (readPermmissionsLoginResult.Canceled)
			{
				loginSuccessCallback.SafeInvoke(readPermmissionsLoginResult);
				return;
			}

			// With no publish permissions requested, the read login result is final.
			var needPublishPermissions = publishPermissions.Length > 0;
			if (!needPublishPermissions)
			{
				loginSuccessCallback.SafeInvoke(readPermmissionsLoginResult);
				return;
			}

			// A failure in the publish login goes straight to the caller's fail callback. A result
			// that is invalid or cancelled is handled instead in
			// OnLoginWithPublishPermissionsFinished.
			LoginWithPublishPermissions(
				publishPermissions,
				publishLoginResult =>
				{
					OnLoginWithPublishPermissionsFinished(readPermmissionsLoginResult, publishLoginResult, loginSuccessCallback);
				},
				loginFailedCallback
			);
		}

		private void LoginWithPublishPermissions(FacebookRequestedPermission[] publishPermissions, Action<FacebookSdkLoginResult> loginSuccessCallback, Action<FacebookSdkCallFailReason> loginFailedCallback)
		{
			if (!IsInitialized)
			{
				loginFailedCallback.SafeInvoke(FacebookSdkCallFailReason.SdkIsNotInitialized);
				return;
			}

			_sdkMediator.LoginWithPublishPermissions(publishPermissions, loginSuccessCallback, loginFailedCallback);
		}

		/// <summary>
		/// An invalid or cancelled publish login falls back to the earlier read result, so the
		/// caller still gets a successful read login.
		/// </summary>
		private void OnLoginWithPublishPermissionsFinished(FacebookSdkLoginResult readPermmissionsLoginResult, FacebookSdkLoginResult publishPermmissionsLoginResult, Action<FacebookSdkLoginResult> loginSuccessCallback)
		{
			if (!publishPermmissionsLoginResult.IsValid || publishPermmissionsLoginResult.Canceled)
			{
				loginSuccessCallback.SafeInvoke(readPermmissionsLoginResult);
				return;
			}

			loginSuccessCallback.SafeInvoke(publishPermmissionsLoginResult);
		}
		#endregion
		#region Events
		private void OnUnityVisibilityChanged(bool isVisible)
		{
			// Copying the delegate to a local first keeps a handler removed between the null check
			// and the call from causing a null invocation.
			var handler = UnityVisibilityChanged;
			if (handler == null)
			{
				return;
			}

			handler(isVisible);
		}

		/// <summary>
		/// The guard tests the field while the subscription uses the parameter; Initialize passes
		/// the field itself, so both are the same there.
		/// </summary>
		private void SubscribeToSdkMediatorEvents(IFacebookSdkMediator sdkMediator)
		{
			if (_sdkMediator == null)
			{
				return;
			}

			sdkMediator.UnityVisibilityChanged -= OnUnityVisibillityChangedInternal;
			sdkMediator.UnityVisibilityChanged += OnUnityVisibillityChangedInternal;
		}

		/// <summary>
		/// A named method is used as the handler so that the -= before += in
		/// SubscribeToSdkMediatorEvents matches the earlier subscription.
		/// </summary>
		private void OnUnityVisibillityChangedInternal(bool isVisible)
		{
			OnUnityVisibilityChanged(isVisible);
		}
		#endregion
		#endregion
	}
}
