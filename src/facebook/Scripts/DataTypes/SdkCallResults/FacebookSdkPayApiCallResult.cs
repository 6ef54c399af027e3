using Facebook.Unity;

namespace MideRel.Facebook.DataTypes.SdkCallResults
{
    public class FacebookSdkPayApiCallResult : FacebookSdkResult
    {
        private readonly IPayResult _result;

		public FacebookSdkPayApiCallResult(IPayResult result)
			: base(result)
		{
		    _result = result;
		}

        /// <summary>
        /// Gets the pay result.
        /// </summary>
        /// <value>The pay result.</value>
	    public IPayResult PayResult
	    {
	        get { return _result; }
	    }

        /// <summary>
        /// Gets a value indicating whether this <see cref="FacebookSdkPayApiCallResult"/> is valid.
        /// </summary>
        /// <value><c>true</c> if valid; otherwise, <c>false</c>.</value>
        public override bool IsValid
        {
            // Only a non-null result is required. A result carrying an error still counts as
            // valid, unlike the share and API results.
            get { return _result != null; }
        }
    }
}
