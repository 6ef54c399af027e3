namespace MideRel.Facebook.DataTypes.SdkCallResults
{
	// Why a call to the Facebook SDK did not give a usable result.
	public enum FacebookSdkCallFailReason
	{
		None,
		SdkIsNotInitialized,
		AccessTokenIsEmpty,
		QueryIsEmpty,
		ApiCallException,
		LoginCanceled,
		LoginResultIsInvalid,
		CriticalPermissionNotGranted,
		ResponseIsInvalid,
		ErrorParsingFacebookResponse
	}
}
