/*
 * Holds SDK initialization state as a result object. The base gets null, so Error and RawResult
 * are empty and Canceled is true.
 */
using Facebook.Unity;

namespace MideRel.Facebook.DataTypes.SdkCallResults
{
	public sealed class FacebookSdkInitializedResult : FacebookSdkResult
	{
		public FacebookSdkInitializedResult(bool initialized, bool loggedIn, bool accessTokenExists)
            : base(null)
		{
		    this.IsInitialized = initialized;
		    this.LoggedIn = loggedIn;
            this.AccessTokenExists = accessTokenExists;
		}

        private bool IsInitialized { get; set; }
        private bool LoggedIn { get; set; }
        private bool AccessTokenExists { get; set; }

	    /// <summary>
	    /// True only when all three constructor flags are true.
	    /// </summary>
	    public bool HasValidSession
	    {
            get { return IsInitialized && LoggedIn && AccessTokenExists; }
	    }

        /// <summary>
        /// ErrorMessage is therefore always empty, even when HasValidSession is false.
        /// </summary>
        public override bool IsValid
        {
            get { return true; }
        }
	}
}
