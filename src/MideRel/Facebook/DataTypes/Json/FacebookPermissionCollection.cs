using System.Collections.Generic;
using CobraNewtonsoft.Json;

namespace MideRel.Facebook.DataTypes.Json
{
	// The Graph API's permissions edge: {"data": [permission, ...]}.
	[JsonObject(MemberSerialization.OptIn)]
	public class FacebookPermissionCollection
	{
		[JsonProperty("data")]
		public List<FacebookPermission> Permissions;
	}
}
