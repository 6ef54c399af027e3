using CobraNewtonsoft.Json;

namespace MideRel.Facebook.DataTypes.Json
{
	// A friend as the Graph API's friends edge lists them: {"id": ..., "name": ..., "picture": ...}.
	[JsonObject(MemberSerialization.OptIn)]
	public class FacebookFriend
	{
		[JsonProperty("id")]
		public string Id;

		[JsonProperty("name")]
		public string Name;

		[JsonProperty("picture")]
		public FacebookPicture Picture;

		public override string ToString()
		{
			return string.Format("{0} ({1})", Name, Id);
		}
	}
}
