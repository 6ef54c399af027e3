/*
 * Maps basic Graph user fields from JSON onto properties and public fields through JsonProperty
 * names. The JSON keys match the field names requested in FacebookConsts.PlayingUserDataFields,
 * and token_for_business matches BusinessTokenOnlyDataFields. Fields missing from the response
 * keep their defaults.
 */
namespace MideRel.FacebookFlow.Data
{
	using CobraNewtonsoft.Json;

	using MideRel.Facebook.DataTypes.Json;

	public class FacebookPlayingUserData
	{
		#region Public Fields
		[JsonProperty("id")]
		public string ScopedId { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("birthday")]
		public string Birthday;

		[JsonProperty("email")]
		public string Email;

		[JsonProperty("first_name")]
		public string FirstName;

		[JsonProperty("last_name")]
		public string LastName;

		[JsonProperty("gender")]
		public string Gender;

		[JsonProperty(PropertyName = "picture")]
		public FacebookPicture PictureData { get; set; }

		[JsonProperty(PropertyName = "age_range")]
		public FacebookAgeRange AgeRangeData;

		[JsonProperty("third_party_id")]
		public string ThirdPartyId;

		[JsonProperty(PropertyName = "token_for_business")]
		public string BusinessToken;
		#endregion

		#region Public Methods
		/// <summary>
		/// BusinessToken and AgeRangeData are left out of this summary; the picture is shown
		/// through its own ToString.
		/// </summary>
		public override string ToString()
		{
			return string.Format(
				"ID: {0} Name: {1} Birthday: {2} Email: {3} FirstName: {4} LastName: {5} Gender: {6} ThirdPartyId: {7} Picture: {8}",
				ScopedId,
				Name,
				Birthday,
				Email,
				FirstName,
				LastName,
				Gender,
				ThirdPartyId,
				PictureData);
		}
		#endregion
	}
}
