using Facebook.Unity;

namespace MideRel.Facebook.DataTypes.SdkCallResults
{
    public class FacebookSdkShareCallResult : FacebookSdkResult
    {
        private readonly IShareResult _result;

		public FacebookSdkShareCallResult(IShareResult result)
			: base(result)
		{
		    _result = result;
		}

        /// <summary>
        /// Gets the const share result.
        /// </summary>
        /// <value>The share result.</value>
	    public IShareResult ShareResult
	    {
	        get { return _result; }
	    }

        /// <summary>
        /// Returns the post id of the post if present and the operation was successful, otherwise it returns string empty.
        /// </summary>
        public string PostId
        {
            // The IsValid check guarantees _result is non-null before PostId is read.
            get { return !IsValid ? string.Empty : _result.PostId; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="FacebookSdkShareCallResult"/> is valid.
        /// </summary>
        /// <value><c>true</c> if valid; otherwise, <c>false</c>.</value>
        public override bool IsValid
        {
            // Valid only when a result exists and its Error is null or empty.
            get { return _result != null && string.IsNullOrEmpty(_result.Error); }
        }
    }
}
