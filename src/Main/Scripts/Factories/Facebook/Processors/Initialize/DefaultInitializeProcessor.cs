/*
 * Initializes the Facebook SDK through IFacebookManager as a one-shot processor. It resolves at
 * once when already initialized, rejects when no app id is configured, and otherwise waits for the
 * manager's success or failure callback to settle the process promise.
 */
using MideRel.Facebook;
using MideRel.Facebook.DataTypes.Json;
using MideRel.Facebook.DataTypes.Requests;
using MideRel.Facebook.DataTypes.SdkCallResults;
using MideRel.FacebookFlow.Data;
using MideRel.Logs;
using UnityEngine;


namespace MideRel.FacebookFlow.Processors.Initialize
{
	public class DefaultInitializeProcessor : BaseFacebookProcessor
	{
		#region Constants

		private const string INITIALIZE_ERROR_FORMAT = "Unable to initialize: {0}";
		private const string INITIALIZE_SUCCESS = "Initialization succeeded";

		#endregion

		#region Members

		private readonly string _facebookAppId;

		#endregion

		#region Ctor

		public DefaultInitializeProcessor(IFacebookManager facebookManager, string facebookAppId)
			: base(facebookManager)
		{
			_facebookAppId = facebookAppId;
		}

		#endregion
		#region Methods

		protected override void InternalProcess()
		{
			if (FacebookManager.IsInitialized)
			{
				ResolveCurrentProcess();
				return;
			}

			if (string.IsNullOrEmpty(_facebookAppId))
			{
				// Rejected with no exception and with LastFailReason left at None, as StartProcess
				// set it, so this case carries no fail reason.
				RejectCurrentProcess(null);
				return;
			}

			FacebookManager.Initialize(
				OnInitializeSucceeded, 
				OnInitializeFailed, 
				_facebookAppId,
				true, true, true, true, true,
				null,
				"en_US", null);
		}

		private void OnInitializeSucceeded(FacebookSdkInitializedResult result)
		{
			JellyLog.Log(INITIALIZE_SUCCESS, LogLevelType.Log);
			ResolveCurrentProcess();
		}
		
		private void OnInitializeFailed(FacebookSdkCallFailReason failReason)
		{
			JellyLog.Log(string.Format(INITIALIZE_ERROR_FORMAT, failReason), LogLevelType.Error);
			// Recorded before rejecting so rejection handlers that read LastFailReason see this
			// reason.
			LastFailReason = failReason;
			RejectCurrentProcess(null);
		}

		#endregion
	}
}
