using System;
using System.Collections.Generic;

using Facebook.Unity;
using Facebook.MiniJSON;

using MideRel.Facebook.DataTypes.Json;
using MideRel.Facebook.DataTypes.Permissions;

namespace MideRel.Facebook.DataTypes.SdkCallResults
{
	/// <summary>
	/// Returned from a login request on the Facebook SDK and contains a number of things.
	/// </summary>
	public class FacebookSdkLoginResult : FacebookSdkResult
	{
        /// <summary>
        /// The raw result's JSON key whose value is a comma-separated string of declined permission
        /// names.
        /// </summary>
        private const string DECLINED_PERMISIONS_KEY = "declined_permissions";
	    private const char DECLINED_PERMISSIONS_DEVIDER = ',';

	    private readonly ILoginResult _loginResult;

        public FacebookSdkLoginResult(ILoginResult loginResult)
			: base(loginResult)
		{
		    _loginResult = loginResult;
            // A null login result leaves AccessToken null, so IsValid is false and Canceled is
            // true.
            if (_loginResult != null)
            {
                AccessToken = _loginResult.AccessToken;
            }
		    // Runs after _loginResult and AccessToken are assigned, so anything these read from
		    // this sees the final values.
		    DeclinedPermissions = CreateDeclinedPermissions(this);
		    GrantedPermissions = FacebookGrantedPermissionScope.FromFacebookLoginResult(this);
		}

        public FacebookSdkLoginResult(AccessToken accessToken)
            :this(accessToken, new string[0])
        {
        }

	    /// <summary>
	    /// The base holds null, so RawResult and Error are empty. Declined permissions come only
	    /// from the given array.
	    /// </summary>
	    public FacebookSdkLoginResult(AccessToken accessToken, string[] declinedPermissions)
	        : base(null)
	    {
            // accessToken must not be null, because BuildLoginResultFromAccessToken calls ToJson
            // on it.
            _loginResult = BuildLoginResultFromAccessToken(accessToken);

            if (_loginResult != null)
            {
                AccessToken = _loginResult.AccessToken;
            }

            // Note that this constructor intentionally absents support for acceptedPermissions
            // As these are intended to be managed by the accessToken only.
            DeclinedPermissions = CreateDeclinedPermissions(declinedPermissions);
	        GrantedPermissions = FacebookGrantedPermissionScope.FromFacebookLoginResult(this);
	    }

	    /// <summary>
	    /// An empty result: no token, IsValid false, Canceled true, no declined permissions because
	    /// RawResult is empty.
	    /// </summary>
	    public FacebookSdkLoginResult()
            :base(null)
	    {
	        AccessToken = null;
            DeclinedPermissions = CreateDeclinedPermissions(this);
            GrantedPermissions = FacebookGrantedPermissionScope.FromFacebookLoginResult(this);
	    }

        /// <summary>
        /// Returns the underlying login result gotten from the FacebookSDK.
        /// </summary>
	    public ILoginResult LoginResult
	    {
            get { return _loginResult; }
	    }

        /// <summary>
        /// Returns a value to indicate whether the login result is valid.
        /// </summary>
        public override bool IsValid
        {
            get { return AccessToken != null; }
        }

        /// <summary>
        /// Returns the AccessTokenString of the resultant <see cref="AccessToken"/>.
        /// </summary>
        public string AccessTokenString
        {
            // Empty string when there is no token.
            get { return AccessToken != null ? AccessToken.TokenString : string.Empty; ; }
        }

        /// <summary>
        /// Returns a value to indicate whether the login attempt was canceled by the user.
        /// </summary>
        public override bool Canceled
        {
            // True when there is no SDK login result, as after the parameterless or token-based
            // constructors.
            get { return _loginResult == null || _loginResult.Cancelled; }
        }

        /// <summary>
        /// The Access Token supplied by the Login. 
        /// Null if there is no access token.
        /// </summary>
        public AccessToken AccessToken { get;private set; }

        /// <summary>
        /// Returns the FacebookGrantedPermissionScope
        /// </summary>
        public FacebookGrantedPermissionScope GrantedPermissions { get; private set; }

        /// <summary>
        /// Returns the FacebookDeclinedPermissionScope
        /// </summary>
        public IList<FacebookPermission> DeclinedPermissions { get; private set; }

        /// <summary>
        /// Returns true if the caller has atleast one declined permission otherwise false.
        /// </summary>
        public bool HasDeclinedPermissions { get { return DeclinedPermissions != null && DeclinedPermissions.Count > 0; } }

        /// <summary>
        /// Creates a list of declined permissions from a FacebookSdkLoginResult
        /// </summary>
        /// <param name="loginResult">The loginResult to extract from.</param>
        private IList<FacebookPermission> CreateDeclinedPermissions(FacebookSdkLoginResult loginResult)
        {
            var permissions = new List<FacebookPermission>();

            if (loginResult == null || string.IsNullOrEmpty(loginResult.RawResult))
            {
                return permissions;
            }

            string rawResult = loginResult.RawResult;
            // The cast needs a JSON object at the top level. Any other top-level value makes the
            // cast throw.
            IDictionary<string, object> resultDictionary = (IDictionary<string, object>)global::Facebook.MiniJSON.Json.Deserialize(rawResult);

            if (resultDictionary == null)
            {
                return permissions;
            }

            object jsonDeclinedPermissions = null;

            if (!resultDictionary.TryGetValue(DECLINED_PERMISIONS_KEY, out jsonDeclinedPermissions))
            {
                return permissions;
            }

            // A value that is not a string, such as a JSON array, is treated as no declined
            // permissions.
            string permissionsString = jsonDeclinedPermissions as string;

            if (string.IsNullOrEmpty(permissionsString))
            {
                return permissions;
            }

            // For example, "a,b" yields two declined entries. Tokens are not trimmed, and every
            // token must be present in PermissionStringNamesToEnum.
            foreach (string permissionString in permissionsString.Split(DECLINED_PERMISSIONS_DEVIDER))
            {
                FacebookPermissionName permissionName =
                    FacebookPermissions.PermissionStringNamesToEnum[permissionString];
                FacebookPermission declinedPermission = new FacebookPermission()
                                                            {
                                                                PermissionName = permissionName,
                                                                Status = FacebookPermissionStatus.declined
                                                            };
                permissions.Add(declinedPermission);
            }

            return permissions;
        }

        /// <summary>
        /// Creates a list of declined permissions from a permission string list.
        /// </summary>
        /// <param name="declinedPermissions">The permissions to create from.</param>
	    private IList<FacebookPermission> CreateDeclinedPermissions(string[] declinedPermissions)
	    {
	        var permissions = new List<FacebookPermission>();

            // A null array throws; an empty array gives an empty list. Each entry must be present
            // in PermissionStringNamesToEnum.
            foreach (string permissionString in declinedPermissions)
            {
                FacebookPermissionName permissionName =
                    FacebookPermissions.PermissionStringNamesToEnum[permissionString];
                FacebookPermission declinedPermission = new FacebookPermission()
                {
                    PermissionName = permissionName,
                    Status = FacebookPermissionStatus.declined
                };
                permissions.Add(declinedPermission);
            }
	        
	        return permissions;
        }

        /// <summary>
        /// Synthesizes a LoginResult object from an access token.
        /// </summary>
        private LoginResult BuildLoginResultFromAccessToken(AccessToken accessToken)
        {
            // The token is round-tripped through its JSON form and wrapped in a ResultContainer so
            // that the SDK's LoginResult can be built from it.
            IDictionary<string, object> accessTokenDictionary = (IDictionary<string, object>)global::Facebook.MiniJSON.Json.Deserialize(accessToken.ToJson());
            LoginResult result = new LoginResult(new ResultContainer(global::Facebook.MiniJSON.Json.Serialize(accessTokenDictionary)));
            return result;
        }
	}
}
