namespace MideRel.Facebook
{
	using System;

	using MideRel.Facebook.DataTypes.SdkCallResults;

	// What the Facebook SDK offers only to games running on Facebook's web canvas.
	public interface IFacebookWebInterface
	{
		void Pay(
			string productId,
			int quantity = 1,
			string requestId = null,
			int? quantityMin = null,
			int? quantityMax = null,
			string pricepointId = null,
			string testCurrency = null,
			Action<FacebookSdkPayApiCallResult> resultCallback = null,
			Action<FacebookSdkCallFailReason, string> failCallback = null);
	}
}
