using CobraNewtonsoft.Json;

namespace MideRel.Facebook.DataTypes.Json
{
	// The Graph API's age_range field: {"min": 21} or {"min": 13, "max": 17}.
	[JsonObject(MemberSerialization.OptIn)]
	public class FacebookAgeRange
	{
		[JsonProperty("min")]
		public int? Min;

		[JsonProperty("max")]
		public int? Max;
	}
}
