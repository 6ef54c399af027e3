using System;
using MideRel.Facebook.DataTypes.Json;
using System.Collections.Generic;

namespace MideRel.Facebook.DataTypes.Permissions
{
	/// <summary>
	/// This class encapsulates the logic to segregate a set of <see cref="FacebookRequestedPermission"/>s
	/// into buckets with it's different capabilities.
	/// </summary>
	public class FacebookRequestedPermissionScope
	{
	    /// <summary>
	    /// The array is kept by reference, not copied, so later changes to it by the caller show up
	    /// here. Every getter loops over it, so it must not be null.
	    /// </summary>
	    public FacebookRequestedPermissionScope(FacebookRequestedPermission[] permissions)
        {
	        Permissions = permissions;

        }

        /// <summary>
        /// The permissions in the scope.
        /// </summary>
	    public FacebookRequestedPermission[] Permissions { get; private set; }

	    /// <summary>
	    /// Parses a comma-separated scope such as "a,b". A token is kept only if it exactly matches
	    /// an available permission's Name.ToString(), case included and with no trimming. In "a, b"
	    /// the second token keeps its leading space and is dropped. Unknown tokens are dropped
	    /// silently, and a null string throws. The result follows the order of the string, not of
	    /// availablePermissions.
	    /// </summary>
	    public static FacebookRequestedPermissionScope DeserializeFromCommaSeparatedString(
	        string serializedScopeString, FacebookRequestedPermission[] availablePermissions)
	    {
	        List<FacebookRequestedPermission> internalList = new List<FacebookRequestedPermission>();
	        string[] scopes = serializedScopeString.Split(',');

            foreach (string scope in scopes) 
	        {
                foreach (FacebookRequestedPermission permission in availablePermissions)
                {
                    // No break after a match, so a token repeated in the string, or several
                    // available permissions with the same name, each add an entry.
                    if (permission.Name.ToString() == scope)
                    {
                        internalList.Add(permission);
                    }
                }
	        }

	        return new FacebookRequestedPermissionScope(internalList.ToArray());
	    }

	    /// <summary>
	    /// Enumarble containing all permissions requesting fetch access to facebook data.
	    /// </summary>
	    public FacebookRequestedPermission[] GetReadPermissions()
	    {
	        return GetPermissionScope(FacebookPermissionAction.Read, true);
	    }

        /// <summary>
        /// Enumarble containing all permissions requesting fetch access to facebook data only
        /// including critaical access.
        /// </summary>
        public FacebookRequestedPermission[] GetCriticalReadPermissionScope()
        {
            // false excludes optional permissions, so only Critical read permissions are returned.
            return GetPermissionScope(FacebookPermissionAction.Read, false);
        }

	    /// <summary>
	    /// Enumarble containing all permissions requesting publish access to facebook.
	    /// </summary>
	    public FacebookRequestedPermission[] GetPublishPermissions()
	    {
	        // Unlike the string forms below, this includes optional publish permissions.
	        return GetPermissionScope(FacebookPermissionAction.Publish, true);
	    }

	    /// <summary>
	    /// Enumarble containing all permissions requesting the specified permission action requests.
	    /// </summary>
	    /// <param name="actionType">The scope action type to view.</param>
	    /// <param name="includeOptional">Whether optional permissions should be included.</param>
	    private FacebookRequestedPermission[] GetPermissionScope(FacebookPermissionAction actionType, bool includeOptional)
        {
            var permissions = new List<FacebookRequestedPermission>();

            foreach (FacebookRequestedPermission permission in Permissions)
            {
                // Every permission's Name must have an entry in PermissionToAction.
                FacebookPermissionAction permissionAction = FacebookPermissions.PermissionToAction[permission.Name];

                // For example, an optional read permission is kept for (Read, true) but not for
                // (Read, false), and a publish permission is never kept for Read.
                if (permissionAction == actionType && (includeOptional || (permission.Priority == FacebookPermissionPriority.Critical)))
                {
                    permissions.Add(permission);
                }
            }

            return permissions.ToArray();
	    }

        /// <summary>
        /// Returns the read permission scope as a string array.
        /// </summary>
        /// <param name="includeOptional">Whether or not optional permissions should be included.</param>
	    public string[] GetReadPermissionScopeAsStringArray(bool includeOptional)
	    {
	        return GetPermissionScopeAsStringArray(FacebookPermissionAction.Read, includeOptional);
	    }

        /// <summary>
        /// Returns the critical read permission scope as a string array.
        /// </summary>
        public string[] GetCriticalReadPermissionScopeAsStringArray()
        {
            FacebookRequestedPermission[] permissionScope = GetCriticalReadPermissionScope();
            string[] stringScope = new string[permissionScope.Length];

            for (int index = 0; index < permissionScope.Length; index++)
            {
                stringScope[index] = permissionScope[index].Name.ToString();
            }

            return stringScope;
        }

	    public string[] GetPublishPermissionScopeAsStringArray()
	    {
	        // Only Critical publish permissions. GetPublishPermissions also returns the optional
	        // ones.
	        return GetPermissionScopeAsStringArray(FacebookPermissionAction.Publish, false);
	    }

        /// <summary>
        /// Covers every permission whatever its action or priority, in stored order.
        /// </summary>
        public string[] GetPermissionScopeAsStringArray()
        {
	        string[] stringScope = new string[Permissions.Length];

            for (int index = 0; index < Permissions.Length; index++)
            {
                stringScope[index] = Permissions[index].Name.ToString();
            }

            return stringScope;
        }
        private string[] GetPermissionScopeAsStringArray(FacebookPermissionAction actionType, bool includeOptional)
        {
	        FacebookRequestedPermission[] permissionScope = GetPermissionScope(actionType, includeOptional);
	        string[] stringScope = new string[permissionScope.Length];

	        for (int index = 0; index < permissionScope.Length; index++)
	        {
	            stringScope[index] = permissionScope[index].Name.ToString();
	        }

            return stringScope;
	    }

	    public string GetReadPermissionScopeAsString()
	    {
	        return GetFullPermissionScopeAsString(FacebookPermissionAction.Read);
	    }

	    public string GetPublishPermissionScopeAsString()
	    {
	        return GetFullPermissionScopeAsString(FacebookPermissionAction.Publish);
	    }

        /// <summary>
        /// Always passes includeOptional false, so the string holds Critical permissions only. For
        /// example, critical "a" and "b" plus an optional "c" give "a,b". An empty selection gives
        /// "".
        /// </summary>
        private String GetFullPermissionScopeAsString(FacebookPermissionAction actionType)
        {
            return string.Join(",", GetPermissionScopeAsStringArray(actionType, false));
        }

        public string GetFullPermissionScopeAsString()
        {
        	// Unlike the per-action strings, this includes optional permissions too.
        	return string.Join(",", GetPermissionScopeAsStringArray());
        }
    }
}
