using CobraNewtonsoft.Json;

namespace MideRel.Facebook.DataTypes.Json
{
	// The Graph API's picture field: {"data": {"url": ..., "is_silhouette": ..., "width": ..., "height": ...}}.
	[JsonObject(MemberSerialization.OptIn)]
	public class FacebookPicture
	{
		[JsonProperty("data")]
		public FacebookPictureData Data;

		public string Url
		{
			get { return Data != null ? Data.Url : null; }
		}

		public override string ToString()
		{
			return Url ?? string.Empty;
		}

		[JsonObject(MemberSerialization.OptIn)]
		public class FacebookPictureData
		{
			[JsonProperty("url")]
			public string Url;

			[JsonProperty("is_silhouette")]
			public bool IsSilhouette;

			[JsonProperty("width")]
			public int Width;

			[JsonProperty("height")]
			public int Height;
		}
	}
}
