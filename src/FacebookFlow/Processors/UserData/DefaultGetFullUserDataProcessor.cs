/*
 * Fetches the current user's profile with a GET API call through the Facebook manager and parses
 * the raw response into FacebookFullUserData. InternalProcess clears LastFullUserData and starts
 * the call; the manager then invokes either the success handler or the failure handler. The
 * success handler sends every bad outcome (a null result, an invalid result, JSON that parses to
 * null, or a thrown exception) to the failure handler. The failure handler records LastFailReason,
 * logs an error and rejects the process. Only a parsed, non-null object is stored and logged, and
 * only then is ResolveCurrentProcess called.
 */
using System;
using MideRel.Facebook;
using MideRel.Facebook.DataTypes.SdkCallResults;
using MideRel.FacebookFlow.Data;
using MideRel.Logs;
using MideRel.Utils;

namespace MideRel.FacebookFlow.Processors.UserData
{
    public class DefaultGetFullUserDataProcessor : BaseFacebookProcessor, IGetFullUserDataProcessor
    {
        private const string GET_FULL_USER_SUCCESS_FORMAT = "Full user received: {0}";
        private const string GET_FULL_USER_FAILED_FORMAT = "Full user failed: {0} {1}";
        private const string ERROR_STRING_FACEBOOK_SDK_CALL_RESULT_IS_NULL = "Facebook SDK call result is null";
        private const string ERROR_STRING_ERROR_PARSE_FACEBOOK_RESPONSE = "Can't parse Facebook response";

        /// <summary>
        /// Fields to request; their GetFullString form is used as the API call path.
        /// </summary>
        private readonly FacebookUserDataFields _requestedDataFields;

        public DefaultGetFullUserDataProcessor(IFacebookManager facebookManager, FacebookUserDataFields userDataFields)
            : base(facebookManager)
        {
            _requestedDataFields = userDataFields;
        }

        public FacebookFullUserData LastFullUserData { get; private set; }

        protected override void InternalProcess()
        {
            // Cleared first so that, while a request is pending or after it fails, the previous
            // user's data is never exposed.
            LastFullUserData = null;
            string pathWithField = _requestedDataFields.GetFullString();

            FacebookManager.ApiCall(pathWithField, global::Facebook.Unity.HttpMethod.GET, OnFullUserDataResponseSuccess,
                                    OnFullUserDataResponseFailed);
        }

        private void OnFullUserDataResponseSuccess(
            FacebookSdkApiCallResult fullUserResponseResult)
        {
            if (fullUserResponseResult == null)
            {
                OnFullUserDataResponseFailed(FacebookSdkCallFailReason.ErrorParsingFacebookResponse, ERROR_STRING_FACEBOOK_SDK_CALL_RESULT_IS_NULL);
                return;
            }

            // A non-null result can still carry an error; its message is passed on as the failure
            // text.
            if (!fullUserResponseResult.IsValid)
            {
                OnFullUserDataResponseFailed(FacebookSdkCallFailReason.ResponseIsInvalid, fullUserResponseResult.ErrorMessage);
                return;
            }

            try
            {
                FacebookFullUserData parsedFullUserResponse =
                    JsonUtil.Deserialize<FacebookFullUserData>(fullUserResponseResult.RawResult);

                // Deserialization can return null without throwing; the raw response is appended
                // to the error so the bad payload shows in the log.
                if (parsedFullUserResponse == null)
                {
                    string errorMessage = string.Format("{0} : {1}", ERROR_STRING_ERROR_PARSE_FACEBOOK_RESPONSE, fullUserResponseResult.RawResult);
                    OnFullUserDataResponseFailed(FacebookSdkCallFailReason.ErrorParsingFacebookResponse, errorMessage);
                    return;
                }

                LastFullUserData = parsedFullUserResponse;

                JellyLog.Log(string.Format(GET_FULL_USER_SUCCESS_FORMAT, fullUserResponseResult.RawResult));

                ResolveCurrentProcess();
            }
            catch (Exception ex)
            {
                // Any exception thrown while parsing is reported with the same parse-failure
                // reason, using the exception's message.
                OnFullUserDataResponseFailed(FacebookSdkCallFailReason.ErrorParsingFacebookResponse, ex.Message);
            }
        }

        private void OnFullUserDataResponseFailed(
            FacebookSdkCallFailReason failReason,
            string errorMessage)
        {
            // Set before rejecting so that code reacting to the rejection can read why it failed.
            LastFailReason = failReason;
            JellyLog.Log(string.Format(GET_FULL_USER_FAILED_FORMAT, failReason, errorMessage), LogLevelType.Error);
            RejectCurrentProcess();
        }
    }
}
