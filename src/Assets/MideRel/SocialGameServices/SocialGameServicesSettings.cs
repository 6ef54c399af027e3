using System.Collections.Generic;

using MideRel.Configuration.Interfaces;using MideRel.Extensions;
using MideRel.Logs;
using MideRel.Utils;

namespace MideRel.SocialGameServices
{
	/// <summary>
	/// Maps game-level keys to per-platform ids and resolves one for the current deployment
	/// platform. GetPlatformKey logs an error and returns null when the table is null or empty,
	/// when the key is absent, or when the key has no id for the current platform.
	/// </summary>
	public class SocialGameServicesSettings : IConfigurable
	{
		/// <summary>
		/// The outer key is the game key, the inner key is the platform, and the value is that
		/// platform's id.
		/// </summary>
		public Dictionary<string, Dictionary<TargetPlatformType, string>> _socialGameServicesSettings { get; set; }

		public virtual string GetPlatformKey(string gameKey) {
			if (_socialGameServicesSettings.IsNullOrEmpty()) {
				JellyLog.Log ("SocialGameServicesSettings: No Settings Defined", LogLevelType.Error);
				return null;
			}

			// Dictionary.ContainsKey throws ArgumentNullException for a null gameKey, so callers
			// must pass a non-null key.
			if (!_socialGameServicesSettings.ContainsKey (gameKey)) {
				JellyLog.Log ("SocialGameServicesSettings: No ID Defined for key: " + gameKey, LogLevelType.Error);
				return null;
			}
			if (!_socialGameServicesSettings [gameKey].ContainsKey (TargetPlatformHelper.CurrentDeploymentPlatform)) {
				JellyLog.Log ("SocialGameServicesSettings: No ID Defined @" + TargetPlatformHelper.CurrentDeploymentPlatform + " for key: " + gameKey, LogLevelType.Error);
				return null;
			}

			return _socialGameServicesSettings [gameKey] [TargetPlatformHelper.CurrentDeploymentPlatform];
		}
	}
}
