using System.Collections.Generic;

using MideRel.Extensions;

using Facebook.Unity;

namespace MideRel.Facebook.DataTypes.SdkCallResults
{
	/// <summary>
	/// Facebook sdk API call result.
	/// </summary>
	public class FacebookSdkAppRequestResult : FacebookSdkResult
	{
	    private readonly IAppRequestResult _result;

        public FacebookSdkAppRequestResult(IAppRequestResult result)
			: base(result)
		{
		    _result = result;
		}

        /// <summary>
        /// Gets an array of all the to request strings.
        /// <remarks>If the request is not valid it will return an empty array.</remarks>
        /// </summary>
        private string[] GetRecepientsAsArray()
        {
            // A new array is built on each read of Recepients, so callers may modify it freely.
            List<string> recepients = new List<string>();

            // IsValid only tests for a non-null result, so this guard is what prevents touching a
            // null result. The result is an empty array when invalid or when To holds nothing.
            if (IsValid == true && !_result.To.IsNullOrEmpty())
            {
                foreach (string recepient in _result.To)
                {
                    recepients.Add(recepient);
                }
            }

            return recepients.ToArray();
        }

        /// <summary>
        /// Gets the request identifier in string format.
        /// </summary>
        /// <value>The request identifier.</value>
		public string RequestId
        {
            get
            {
                // Empty string when there is no result.
                return IsValid ? _result.RequestID : string.Empty;
            }
        }

        /// <summary>
        /// Gets an array of the request recepeints.
        /// </summary>
        /// <value>The recepients.</value>
        public string[] Recepients
		{
            get
            {
                return GetRecepientsAsArray();
            }
		}

        /// <summary>
        /// Returns a value to indicate whether the result contains valid data.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public override bool IsValid
		{
            get { return _result != null; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="FacebookSdkAppRequestResult"/> is canceled.
        /// </summary>
        /// <value><c>true</c> if canceled; otherwise, <c>false</c>.</value>
		public override bool Canceled
		{
            // Requires a non-null result. The base version returns true for a null result instead.
            get { return _result.Cancelled; }
		}
	}
}
