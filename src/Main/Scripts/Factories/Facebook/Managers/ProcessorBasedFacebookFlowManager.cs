/*
 * Runs the Facebook flow on top of a processor bundle: it initializes the SDK, logs in, fetches
 * the full user data and keeps a copy of the friends who play, and it also sends app invites and
 * loads profile pictures. Login picks the access-token processor when the SDK already holds a
 * logged-in token, and the permissions processor otherwise. A failed access-token login logs out
 * and retries with permissions, while a critical-permission failure revokes the login and logs
 * out. One login promise is shared by all callers until it settles, and _isPermissionsLogin tells
 * the failure path which processor's LastFailReason to report.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Assets.Scripts.Managers;
using MideRel.Coroutines;
using MideRel.Extensions;
using MideRel.Facebook;
using MideRel.Facebook.DataTypes.Json;
using MideRel.Facebook.DataTypes.Permissions;
using MideRel.Facebook.DataTypes.Requests;
using MideRel.Facebook.DataTypes.SdkCallResults;
using MideRel.FacebookFlow.Data;
using MideRel.FacebookFlow.Exceptions;
using MideRel.FacebookFlow.Processors;
using MideRel.FacebookFlow.Processors.Initialize;
using MideRel.FacebookFlow.Processors.Login;
using MideRel.FacebookFlow.Processors.Logout;
using MideRel.FacebookFlow.Processors.UserData;
using MideRel.Logs;
using MideRel.Textures;
using MideRel.Textures.Composites;
using MideRel.Utils;
using RSG;
using UnityEngine;

namespace MideRel.FacebookFlow.Managers
{
	public class ProcessorBasedFacebookFlowManager : IFacebookFlowManager
	{
		#region Constants

		private const string DEFAULT_LOGGER_PREFIX = "Facebook";

		private const string DEFAULT_PROFILE_PICTURE_URL_TEMPLATE = "https://graph.facebook.com/v2.5/{0}/picture";

		private const int SINGLE_PROFILE_PIC_LOAD_TIMEOUT = 5;

		private const string DEFAULT_INVITE_REQUEST_MESSAGE = "Let's play together!";

		private const string DEFAULT_INVITE_REQUEST_TITLE = "Come play with me!";

		private const string INVITE_REQUEST_DATA = "invite";

		private const string ERROR_USER_IS_NOT_LOGGED_IN = "User is not logged in";

		private const string ERROR_SENDING_INVITE = "Failed to send invite";
		
		private const string INVITE_SUCCESSS = "Succeeded to send invite";
		
		#endregion

		#region Managers

		private readonly IFacebookManager _facebookManager;

		private readonly IJellyLogger _logger;
		
		#endregion

		#region Members

		private FacebookFlowProcessorBundle _processorBundle;

		/// <summary>
		/// Login promise is retained here and not in LoginProcessor. if a fail occurred,
		/// a call to revoke login might be triggered, and current process is cleared then
		/// </summary>
		private Promise _loginPromise;

		/// <summary>
		/// True while the current login attempt uses the permissions processor; the Start*Login
		/// methods set it and ClearLogin resets it.
		/// </summary>
		private bool _isPermissionsLogin;

		private readonly List<FacebookFriend> _playingFriends = new List<FacebookFriend>();
		#endregion
		
		#region Ctor

		public ProcessorBasedFacebookFlowManager(IFacebookManager facebookManager,
			FacebookFlowProcessorBundle processorBundle = null,
			IJellyLogger logger = null)
		{
			processorBundle = processorBundle ?? GetDefaultProcessorBundle(facebookManager);

			// A bundle missing any processor is refused here, since IsProcessing and the login
			// path dereference every slot.
			if (!processorBundle.IsValid())
			{
				throw new Exception("Processor bundle is at an invalid state (Is it missing some of the mandatory processors?)");
			}

			_logger = logger ?? new UnityLogger(DEFAULT_LOGGER_PREFIX);

			_facebookManager = facebookManager;
			_processorBundle = processorBundle;
			// The wrapper stays the same instance while CachePlayers refills the list behind it,
			// so anyone holding PlayingFriends sees the updates.
			PlayingFriends = new ReadOnlyCollection<FacebookFriend>(_playingFriends);
		}

		#endregion

		#region Properties

		public ReadOnlyCollection<FacebookFriend> PlayingFriends { get; private set; }

		public bool IsInitialized
		{
			get { return _facebookManager.IsInitialized; }
		}

		public bool IsLoggedIn
		{
			get { return _facebookManager.IsLoggedIn; }
		}

		public virtual string ProfilePictureUrlTemplate
		{
			get { return DEFAULT_PROFILE_PICTURE_URL_TEMPLATE; }
		}

		/// <summary>
		/// Allow flows to have a title different from the default
		/// </summary>
		public virtual string InviteRequestTitle
		{
			get { return DEFAULT_INVITE_REQUEST_TITLE; }
		}

		/// <summary>
		/// Allow flows to have an invite messsage different from the default
		/// </summary>
		public virtual string InviteRequestMessage
		{
			get { return DEFAULT_INVITE_REQUEST_MESSAGE; }
		}

		public FacebookFullUserData UserData
		{
			get
			{
				if (_processorBundle.RetrieveFullUserDataProcessor == null)
				{
					return null;
				}
				return _processorBundle.RetrieveFullUserDataProcessor.LastFullUserData;
			}
		}

		public string CurrentAccessToken
		{
			get
			{
				// Read straight from the Facebook Unity SDK rather than through IFacebookManager.
				global::Facebook.Unity.AccessToken accessToken = global::Facebook.Unity.AccessToken.CurrentAccessToken;

				if (accessToken == null)
				{
					return null;
				}

				return accessToken.TokenString;
			}
		}

		public IPromise<Sprite> LoadProfilePictureByFacebookId(string facebookId)
		{
			// The id replaces {0} in ProfilePictureUrlTemplate, which subclasses may override.
			string pictureUrl = string.Format(ProfilePictureUrlTemplate, facebookId);
			return LoadPictureByImageUrl(pictureUrl, SINGLE_PROFILE_PIC_LOAD_TIMEOUT);
		}

		#endregion

		#region Facebook API

		public IPromise Initialize()
		{
			// Returns the in-flight initialize promise so concurrent callers share one SDK
			// initialization.
			if (_processorBundle.InitializeFacebookProcessor.IsProcessing)
			{
				return _processorBundle.InitializeFacebookProcessor.CurrentProcess;
			}

			_processorBundle.InitializeFacebookProcessor.Process();
			return _processorBundle.InitializeFacebookProcessor.CurrentProcess;
		}

		public IPromise Login()
		{
			// A login already in progress is shared: every caller gets the same promise until
			// ApproveLogin or FailLogin clears it.
			if (_loginPromise != null)
			{
				return _loginPromise;
			}

			_loginPromise = new Promise();

			if (!IsInitialized)
			{
				// Initializes first; an initialize failure rejects the login through FailLogin.
				Initialize().Then(delegate { InternalLogin();}).Catch(exception => { FailLogin(exception);});
				return _loginPromise;
			}

			InternalLogin();
			return _loginPromise;
		}

		public IPromise Logout()
		{
			return GetCurrentOrStartProcessor(_processorBundle.LogoutFacebookProcessor);
		}

		public IPromise<FacebookSdkAppRequestResult> InviteFriends()
		{
			return InviteFriends(null);
		}
		
		public IPromise<FacebookSdkAppRequestResult> InviteFriends(string[] friendsToInvite)
		{
			Promise<FacebookSdkAppRequestResult> promise = new Promise<FacebookSdkAppRequestResult>();

			if (!IsLoggedIn)
			{
				promise.Reject(new Exception(ERROR_USER_IS_NOT_LOGGED_IN));
				return promise;
			}

			// A null friendsToInvite is passed through as-is in the request.
			FacebookAppInviteRequest request = new FacebookAppInviteRequest(InviteRequestMessage, friendsToInvite,
				InviteRequestTitle, INVITE_REQUEST_DATA);
			
			_facebookManager.SendAppInvite(request, delegate(FacebookSdkAppRequestResult result)
			{
				// A null, canceled or error-carrying result counts as failure, and the rejection
				// carries a fixed message rather than the SDK error.
				if (result == null || result.Canceled || !String.IsNullOrEmpty(result.Error))
				{
					promise.Reject(new Exception(ERROR_SENDING_INVITE));
					_logger.Log(ERROR_SENDING_INVITE, LogLevelType.Error);
				}
				else
				{
					promise.Resolve(result);
					_logger.Log(INVITE_SUCCESSS, LogLevelType.Log);
				}

			}, delegate(FacebookSdkCallFailReason reason, string errorMessage)
			{
				promise.Reject(new Exception(ERROR_SENDING_INVITE));
				_logger.Log(ERROR_SENDING_INVITE, LogLevelType.Error);

			});

			return promise;
		}

		#endregion

		public void ApplyProcessorBundle(FacebookFlowProcessorBundle processorBundle)
		{
			// A bundle can be swapped only before any processor runs and while the SDK is neither
			// initialized nor logged in; see IsProcessed.
			if (IsProcessed)
			{
				throw new Exception("Unable to apply a new processor bundle when the current bundle has already been processed");
			}

			_processorBundle = processorBundle;
		}

		private void InternalLogin()
		{
			// The access-token path needs an initialized, logged-in SDK and a non-null current
			// token; anything else goes straight to a permissions login.
			bool isValidToken = (_facebookManager.IsInitialized && _facebookManager.IsLoggedIn) && CurrentAccessToken != null;

			IPromise loginPromise = null;
			if (isValidToken)
			{
				loginPromise = StartAccessTokenLogin();
			}
			else
			{
				loginPromise = StartPermissionsLogin();
			}

			loginPromise.Then(delegate { OnLoginSuccess();}).Catch(exception => { OnLoginFailed(exception);});
		}

		private void OnLoginSuccess()
		{
			// Full user data is fetched, or the in-flight fetch reused, before friends are cached
			// and the login promise is resolved; a fetch failure rejects the login.
			GetCurrentOrStartProcessor(_processorBundle.RetrieveFullUserDataProcessor).Then(delegate { CachePlayers(); }).Then(delegate { ApproveLogin();}).Catch(exception => { FailLogin(exception);});
		}

		private void CachePlayers()
		{
			// Cleared first so friends from an earlier login do not linger when the new data has
			// none.
			_playingFriends.Clear();

			bool haveFriendsFailFriend = UserData == null || UserData.PlayingFriends == null ||
			                             UserData.PlayingFriends.Friends.IsNullOrEmpty();

			if (haveFriendsFailFriend)
			{
				return;
			}

			foreach (FacebookFriend friend in UserData.PlayingFriends.Friends)
			{
				_playingFriends.Add(friend);
			}
		}

		private void OnLoginFailed(Exception exception)
		{
			// Which processor is asked depends on _isPermissionsLogin, which still reflects the
			// attempt that just failed.
			ILoginProcessor processor = GetLoginProcessor();

			// There are three outcomes. A missing critical permission revokes the login and logs
			// out, then fails the login whatever the logout result. A failed permissions login
			// fails outright. A failed access-token login logs out and retries as a permissions
			// login, and that retry's failure comes back here with _isPermissionsLogin now true.
			if (processor.LastFailReason == FacebookSdkCallFailReason.CriticalPermissionNotGranted)
			{
				_facebookManager.RevokeLogin(delegate(bool revokeResult) 
				{
					Logout().Then(delegate { FailLogin(null);}).Catch(e=>{ FailLogin(e);});
				});
			}
			else if (_isPermissionsLogin)
			{
					FailLogin(exception);
			}
			else
			{
				Logout().Then( () => StartPermissionsLogin()).Then(delegate { OnLoginSuccess(); })
					.Catch(e => { OnLoginFailed(e); });
			}
		}


		private IPromise StartPermissionsLogin()
		{
			// Set before starting so GetLoginProcessor reads this processor's fail reason if the
			// attempt fails.
			_isPermissionsLogin = true;
			return GetCurrentOrStartProcessor(_processorBundle.PermissionsLoginProcessor);
		}

		private IPromise StartAccessTokenLogin()
		{
			_isPermissionsLogin = false;
			return GetCurrentOrStartProcessor(_processorBundle.AccessTokenLoginProcessor);
		}


		private void ApproveLogin()
		{
			// Resolved before clearing; _loginPromise is then nulled so the next Login call starts
			// a fresh attempt.
			_loginPromise.Resolve();
			ClearLogin();
		}


		private void FailLogin(Exception exception)
		{
			ILoginProcessor processor = GetLoginProcessor();
			// The exception argument is not used; the rejection carries the current login
			// processor's LastFailReason wrapped in FacebookSdkCallFailException.
			_loginPromise.Reject(new FacebookSdkCallFailException(processor.LastFailReason));
			ClearLogin();
		}

		private ILoginProcessor GetLoginProcessor()
		{
			ILoginProcessor processor = _isPermissionsLogin
				? (ILoginProcessor) _processorBundle.PermissionsLoginProcessor
				: _processorBundle.AccessTokenLoginProcessor;
			return processor;
		}


		private void ClearLogin()
		{
			_loginPromise = null;
			_isPermissionsLogin = false;
		}

		private static IPromise<Sprite> LoadPictureByImageUrl(string imageUrl, int loadTimeout)
		{
			Promise<Sprite> promise = new Promise<Sprite>();

			if (string.IsNullOrEmpty(imageUrl))
			{
				promise.Reject(new Exception("Cannot load from an empty image URL"));
				return promise;
			}

			// Loading runs as a coroutine on the shared helper game object through the texture
			// cache, with the timeout passed on.
			JellyCoroutine<TextureLoadData> coroutine = JBMonoHelper.HelperGameObject.StartJellyCoroutine<TextureLoadData>(JellyTextureCacheManager.GetTexture(imageUrl, loadTimeout, null, true));

			coroutine.CaughtException += delegate
			{
				promise.Reject(new Exception());
			};

			coroutine.GotValue += delegate(TextureLoadData data)
			{
				if (data.DidLoad)
				{
					// The sprite covers the whole texture with its pivot at the bottom-left corner
					// (Vector2.zero).
					Sprite sprite = Sprite.Create(data.Texture, new Rect(0.0f, 0.0f, data.Texture.width, data.Texture.height), Vector2.zero);
					promise.Resolve(sprite);
				}
				else
				{
					promise.Reject(new Exception());
				}
			};

			return promise;
		}

		private bool IsProcessed
		{
			// Counts as processed once any processor is busy or the SDK reports being initialized
			// or logged in.
			get { return _processorBundle.IsProcessing() || _facebookManager.IsInitialized || _facebookManager.IsLoggedIn; }
		}

		private IPromise GetCurrentOrStartProcessor(IFacebookProcessor processor)
		{
			// Reuses the in-flight promise rather than calling Process again, which would also
			// return it but log a warning.
			if (processor.IsProcessing)
			{
				return processor.CurrentProcess;
			}

			return processor.Process();
		}

		private FacebookFlowProcessorBundle GetDefaultProcessorBundle(IFacebookManager facebookManager)
		{
			// The default permissions are copied into a fresh array before being handed to the
			// processors. The user data fields are those listed in
			// FacebookConsts.PlayingUserDataFields.
			List<FacebookRequestedPermission> permissions =
				new List<FacebookRequestedPermission>(FacebookFlowProcessorBundle.GetPlatformDefaultPermissions());

			FacebookUserDataFields userDataFields = new FacebookUserDataFields();
			userDataFields.UpdateAll(FacebookConsts.PlayingUserDataFields);

			return FacebookFlowProcessorBundle.GenerateStandardProcessorBundle(facebookManager,
				StaticConfigurationManager.ClientConfiguration.FacebookAppId,
				userDataFields, permissions.ToArray());
		}
	}

}
