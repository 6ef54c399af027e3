/*
 * Holds the five processors that drive the Facebook flow: initialize, two kinds of login, the full
 * user data fetch and logout. It also builds a standard set of them.
 * GenerateStandardProcessorBundle gives every processor the same IFacebookManager and hands one
 * permissions array to both login processors, so the two logins request and check the same scope.
 * IsValid reports whether every slot is filled. IsProcessing reads each slot without null checks,
 * so it is only usable on a bundle that passes IsValid.
 */
using MideRel.Facebook;
using MideRel.Facebook.DataTypes.Permissions;
using MideRel.FacebookFlow.Data;
using MideRel.FacebookFlow.Processors;
using MideRel.FacebookFlow.Processors.Initialize;
using MideRel.FacebookFlow.Processors.Login;
using MideRel.FacebookFlow.Processors.Logout;
using MideRel.FacebookFlow.Processors.UserData;
using MideRel.Logs;

namespace MideRel.FacebookFlow.Managers
{
	public class FacebookFlowProcessorBundle
	{
		/// <summary>
		/// The fields are public so a caller can replace a single processor before handing the
		/// bundle to the flow manager, whose constructor rejects a bundle that fails IsValid.
		/// </summary>
		public IFailableFacebookProcessor InitializeFacebookProcessor;
		public ILoginProcessor AccessTokenLoginProcessor;
		public ILoginProcessor PermissionsLoginProcessor;
		public IGetFullUserDataProcessor RetrieveFullUserDataProcessor;
		public IFailableFacebookProcessor LogoutFacebookProcessor;

		public FacebookFlowProcessorBundle()
		{
		}

		public bool IsValid()
		{
			return (InitializeFacebookProcessor != null && 
				AccessTokenLoginProcessor != null && 
				PermissionsLoginProcessor != null &&
				RetrieveFullUserDataProcessor != null &&
			        LogoutFacebookProcessor != null);
		}

		public bool IsProcessing()
		{
			// True while any one of the five processors still has an unsettled process;
			// ProcessorBasedFacebookFlowManager uses this to refuse a bundle swap mid-flow.
			return InitializeFacebookProcessor.IsProcessing || AccessTokenLoginProcessor.IsProcessing
			       || PermissionsLoginProcessor.IsProcessing || RetrieveFullUserDataProcessor.IsProcessing || LogoutFacebookProcessor.IsProcessing;
		}
		public static FacebookRequestedPermission[] GetPlatformDefaultPermissions()
		{		
			return FacebookConsts.DefaultPermissions;
		}

		public static FacebookFlowProcessorBundle GenerateStandardProcessorBundle(IFacebookManager facebookManager, string facebookAppId, FacebookUserDataFields userDataFields)
		{
			FacebookRequestedPermission[] permissions = GetPlatformDefaultPermissions();
			return GenerateStandardProcessorBundle(facebookManager, facebookAppId, userDataFields, permissions);
		}

		public static FacebookFlowProcessorBundle GenerateStandardProcessorBundle(IFacebookManager facebookManager, string facebookAppId, FacebookUserDataFields userDataFields, FacebookRequestedPermission[] permissions)
		{
			FacebookFlowProcessorBundle bundle = new FacebookFlowProcessorBundle();

			bundle.InitializeFacebookProcessor = new DefaultInitializeProcessor(facebookManager, facebookAppId);
			bundle.AccessTokenLoginProcessor = new AccessTokenLoginProcessor(facebookManager, permissions);
			bundle.RetrieveFullUserDataProcessor = new DefaultGetFullUserDataProcessor(facebookManager, userDataFields);
			bundle.LogoutFacebookProcessor = new DefaultLogoutProcessor(facebookManager);
			bundle.PermissionsLoginProcessor = new PermissionsLoginProcessor(facebookManager, permissions);

			return bundle;
		}

	}
}
