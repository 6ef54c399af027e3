using UnityEngine.SocialPlatforms;

namespace MideRel.SocialGameServices
{
	/// <summary>
	/// Base for per-platform setups, whose SetupPlatform must assign Active, the social platform
	/// the manager uses.
	/// </summary>
	public abstract class SocialGameServiceAbstract
	{
		public ISocialPlatform Active;

		protected SocialGameServiceAbstract()
		{
		}

		public abstract void SetupPlatform ();
	}
}
