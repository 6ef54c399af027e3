/*
 * Logs the user out through the Facebook manager and settles the current process with the outcome,
 * resolving on success and rejecting with the recorded fail reason on failure.
 */
using MideRel.Facebook;
using MideRel.Facebook.DataTypes.SdkCallResults;
using MideRel.Logs;

namespace MideRel.FacebookFlow.Processors.Logout
{
    public class DefaultLogoutProcessor : BaseFacebookProcessor
    {
        private const string LOGOUT_SUCCESS = "Facebook logout successful";
        private const string LOGOUT_FAILED_FORMAT = "Facebook logout failed {0}: {1}";

        public DefaultLogoutProcessor(IFacebookManager facebookManager) : base(facebookManager)
        {
        }

        protected override void InternalProcess()
        {
            // Reset first so that a successful logout leaves no reason from an earlier failure.
            LastFailReason = FacebookSdkCallFailReason.None;
            FacebookManager.LogOut(OnLogoutSuccess, OnLogoutFailed);
        }

        private void OnLogoutSuccess()
        {
            JellyLog.Log(LOGOUT_SUCCESS);
            ResolveCurrentProcess();
        }

        private void OnLogoutFailed(FacebookSdkCallFailReason failReason, string errorMessage)
        {
            JellyLog.Log(string.Format(LOGOUT_FAILED_FORMAT, failReason, errorMessage), LogLevelType.Error);
            // Stored before rejecting so that it can be read once the rejection is handled.
            LastFailReason = failReason;
            RejectCurrentProcess();
        }
    }
}
