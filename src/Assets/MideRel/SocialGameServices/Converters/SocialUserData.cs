using UnityEngine.SocialPlatforms;

namespace MideRel.SocialGameServices.Converters
{
	// The signed-in game services user as plain, storable data.
	public class SocialUserData
	{
		public SocialUserData()
		{
		}

		public SocialUserData(ILocalUser localUser)
		{
			if (localUser == null)
			{
				return;
			}

			Id = localUser.id;
			UserName = localUser.userName;
		}

		public string Id { get; set; }

		public string UserName { get; set; }
	}
}
