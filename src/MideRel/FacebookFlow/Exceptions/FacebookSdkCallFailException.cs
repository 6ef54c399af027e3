/*
 * Carries a FacebookSdkCallFailReason inside an exception, with the base exception built without a
 * message.
 */
namespace MideRel.FacebookFlow.Exceptions
{
    using System;

    using MideRel.Facebook.DataTypes.SdkCallResults;

    public class FacebookSdkCallFailException : Exception
    {
        public FacebookSdkCallFailException(FacebookSdkCallFailReason facebookSdkCallFailReason)
        {
            FacebookSdkCallFailReason = facebookSdkCallFailReason;
        }

        public FacebookSdkCallFailReason FacebookSdkCallFailReason { get; set; }
    }
}
