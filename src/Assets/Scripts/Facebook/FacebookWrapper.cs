/*
 * Static front for Facebook login, logout, invites, profile pictures and app-event logging, built
 * on the flow manager that Initialize creates. Login resolves at once when the SDK manager reports
 * a session; otherwise it runs the flow login and then checks the stored login flag. Going from
 * logged-out to logged-in stores the new flag and loads the Preloader scene to restart the game,
 * and so does every finished logout.
 */
using System.Collections.Generic;
using Analytics.Events.Objects;
using Assets.Scripts.Utils;
using MideRel.Extensions;
using MideRel.Facebook;
using MideRel.Facebook.DataTypes.SdkCallResults;
using MideRel.FacebookFlow.Data;
using MideRel.FacebookFlow.Managers;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Facebook
{
	public static class FacebookWrapper
	{
		private static ProcessorBasedFacebookFlowManager _processorBasedFacebookFlowManager;
		private static FacebookManager _facebookManager;

		private static Promise _loginPromise;

		public static bool IsLoggedInToFacebook { get { return _processorBasedFacebookFlowManager != null && _processorBasedFacebookFlowManager.IsLoggedIn; } }
		public static string AccessTocken { get { return _processorBasedFacebookFlowManager != null ? _processorBasedFacebookFlowManager.CurrentAccessToken : string.Empty; } }
		public static FacebookFullUserData Userdata { get { return _processorBasedFacebookFlowManager != null ? _processorBasedFacebookFlowManager.UserData : null; } }
		public static event System.Action<TriggeredByData> UserInitiatedFacebookLogin;

		/// <summary>
		/// Call this immediately when game starts.
		/// </summary>
		public static void Initialize()
		{
			_facebookManager = new FacebookManager();
			_processorBasedFacebookFlowManager = new ProcessorBasedFacebookFlowManager(_facebookManager, null, null);
		}

		/// <summary>
		/// Initialize must have run first, because _facebookManager is read here without a null
		/// check. The user-initiated event fires before the logged-in check, so it is raised even
		/// when no login is needed.
		/// </summary>
		public static IPromise Login(bool isInitiatedByUser = false, TriggeredByData triggeredByData = null)
		{
			if (isInitiatedByUser)
			{
				UserInitiatedFacebookLogin.SafeInvoke(triggeredByData);
			}
			
			var returnPromise = new Promise();
			if (_facebookManager.IsLoggedIn)
			{
				returnPromise.Resolve();
				return returnPromise;
			}
			
			// A failed flow login rejects the returned promise. On success, OnInternalLoginDone
			// runs and may request a reload before the caller's promise resolves.
			InternalLogin().Then(() => OnInternalLoginDone()).Catch(returnPromise.Reject).Done(returnPromise.Resolve);
			return returnPromise;
		}

		public static void LogAppEvent(string eventName, float? value = null, Dictionary<string, object> parameters = null)
		{
			// Unlike the other calls, logging is quietly skipped before Initialize.
			if (_facebookManager == null)
			{
				return;
			}
			
			_facebookManager.LogAppEvent(eventName, value, parameters, FacebookApiCallFailedCallback);
		}

		public static void Logout()
		{
			_processorBasedFacebookFlowManager.Logout().Done(OnLogoutFinished);
		}

		private static void OnLogoutFinished()
		{
			ReloadGame(false);
		}

		public static void Invite()
		{
			_processorBasedFacebookFlowManager.InviteFriends();
		}

		public static IPromise<Sprite> GetPicture(string id)
		{
			return _processorBasedFacebookFlowManager.LoadProfilePictureByFacebookId(id);
		}

		private static void FacebookApiCallFailedCallback(FacebookSdkCallFailReason facebookSdkCallFailReason, string s)
		{
			Debug.LogWarningFormat("FacebookApiCallFailedCallback: {0}", facebookSdkCallFailReason);
		}

		private static IPromise InternalLogin()
		{
			return _processorBasedFacebookFlowManager.Login();
		}

		private static void OnInternalLoginDone()
		{
			// The stored flag already says logged in, so no reload is needed; only the first login
			// after a logged-out state restarts the game.
			if (PlayerPrefUtil.GetWasLoggedInToFacebook())
			{
				return;
			}
			
			ReloadGame(true);
		}

		private static void ReloadGame(bool isLoggedIn)
		{
			PlayerPrefUtil.SetWasLoggedInToFacebook(isLoggedIn);
			Scenes.LoadScene(global::Types.CobraSceneType.Preloader);
		}
	}

}
