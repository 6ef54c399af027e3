using Facebook.Unity;

namespace MideRel.Facebook.DataTypes.SdkCallResults
{
	/// <summary>
	/// The result may be null. Then Error and RawResult are empty strings and Canceled is true.
	/// Subclasses decide validity.
	/// </summary>
	public abstract class FacebookSdkResult
	{
	    public const string EMPTY_RESPONSE_ERROR_STRING = "Response is empty";
	    private IResult _result;

	    protected FacebookSdkResult(IResult result)
	    {
	        _result = result;
	    }

        /*
         * Implement this method in child class to check validity of response.
         */
        public abstract bool IsValid { get; }

        /// <summary>
        /// Returns an error message derived from an invalid response object.
        /// </summary>
        protected virtual string GetErrorMessage()
        {
            // A valid result gives an empty message even if the underlying Error is set, as can
            // happen with a pay result.
            if (IsValid == true)
            {
                return string.Empty;
            }

            // Invalid with a result gives its Error, which can be empty when a subclass judges
            // validity by other data. Invalid with no result gives EMPTY_RESPONSE_ERROR_STRING.
            return _result != null ? Error : EMPTY_RESPONSE_ERROR_STRING;
        }

	    /// <summary>
	    /// Returns an error message from any underlying result.
	    /// </summary>
	    public string ErrorMessage
	    {
	        get { return GetErrorMessage();}
	    }

        /// <summary>
        /// Returns the string representation of the error if the underlying result contains one, otherwise returns an empty string.
        /// </summary>
        public string Error
	    {
	        get { return _result != null ? _result.Error : string.Empty; }
	    }

        /// <summary>
        /// Returns the JSON string representation of the underlying result if it exists, otherwise it returns an empty string.
        /// </summary>
        public string RawResult
        {
            get { return _result != null ? _result.RawResult : string.Empty; }
        }

        /// <summary>
        /// Returns a value to indicate whether the underlying result value is null, or if the underlying result is canceled.
        /// </summary>
	    public virtual bool Canceled
	    {
	        get
	        {
                return _result == null || _result.Cancelled;
	        }
	    }
	}
}
