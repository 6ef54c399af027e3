using Facebook.Unity;

namespace MideRel.Facebook.DataTypes.SdkCallResults
{
	/// <summary>
	/// Facebook sdk API call result.
	/// </summary>
	public class FacebookSdkApiCallResult : FacebookSdkResult
	{
	    private readonly IGraphResult _apiResult;

		public FacebookSdkApiCallResult(IGraphResult apiResult)
			: base(apiResult)
		{
		    // This is the same object the base holds, so Error and RawResult come from it.
		    _apiResult = apiResult;
		}

        /*
         * Returns a value to indicate whether the API call yielded a result without an error.
         */
        public override bool IsValid
        {
            // Requires a graph result whose Error is null or empty. With no result the base Error
            // is empty, so the null check is what makes it invalid.
            get { return GraphResult != null && string.IsNullOrEmpty(Error); }
        }

        /// <summary>
        /// Returns the underlying <see cref="IGraphResult"/> object for the call if it exists,
        /// otherwise it returns null.
        /// </summary>
	    public IGraphResult GraphResult
	    {
            get { return _apiResult; }
	    }
	}
}
