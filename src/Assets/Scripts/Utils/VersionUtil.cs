/*
 * Builds version strings from configuration loaded once in the static constructor: either the
 * bundle version alone, or the bundle version, current deployment and Local or Remote connection
 * mode joined by " - ".
 */
using Assets.Scripts.Networking.Meta;
using MideRel.Configuration.BuiltIn;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;

namespace Assets.Scripts.Utils
{
    public static class VersionUtil
    {
        private static readonly ClientConfiguration _clientConfiguration;
        private static readonly BuildConfiguration _buildConfiguration;

        static VersionUtil()
        {
            // Runs on first use of the class. If loading throws here, every later call fails with
            // a TypeInitializationException.
            ConfigurationManager configurationManager = new ConfigurationManager(ConfigurationSettings.Instance.Data);
            _buildConfiguration = configurationManager.GetConfiguration<BuildConfiguration>();
            _clientConfiguration = configurationManager.GetConfiguration<ClientConfiguration>();
        }

        public static string GetFullVersion()
        {
            return _buildConfiguration.BundleVersion + " - " +
                   ConfigurationSettings.Instance.Data.CurrentDeployment + " - " +
                   (_clientConfiguration.ConnectLocal ? "Local" : "Remote");
        }

        public static string GetBundleVersion()
        {
            return _buildConfiguration.BundleVersion;
        }
    }
}
