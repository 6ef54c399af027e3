/*
 * Settings object implementing IConfigurable, with flags for remote asset loading, debug mode,
 * analytics and GameLift, plus a configuration repository URL and a game version number.
 */
using Beebyte.Obfuscator;
using MideRel.Configuration.Interfaces;

namespace Assets.Scripts.Configurations
{
    [Skip]
    public class SharedConfiguration : IConfigurable
    {
        public bool LoadAssetsRemotely { get; set; }
        public bool DebugMode { get; set; }
        public bool AnalyticsEnabled { get; set; }
        public bool GameLiftEnabled { get; set; }
        public string ConfigurationJsonRepositoryUrl { get; set; }
        public int GameVersion { get; set; }
    }
}
