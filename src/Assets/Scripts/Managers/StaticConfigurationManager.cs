/*
 * Builds one ConfigurationManager from ConfigurationSettings.Instance.Data and resolves six typed
 * configuration sections from it. This happens in the static constructor, the first time any
 * member of the class is used. Each property has a private setter and nothing else here assigns
 * it, so after that first access every property keeps the same object.
 */
using Assets.Scripts.Configurations;
using Assets.Scripts.Networking.Meta;
using MideRel.Appsflyer.Configuration;
using MideRel.Analytics.Configuration;
using MideRel.Configuration.BuiltIn;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;

namespace Assets.Scripts.Managers
{
    public static class StaticConfigurationManager
    {
        /// <summary>
        /// ConfigurationManager must be assigned first because every following line reads it; if
        /// any step throws, the runtime raises TypeInitializationException and later uses of the
        /// class fail the same way.
        /// </summary>
        static StaticConfigurationManager()
        {
            ConfigurationManager = new ConfigurationManager(ConfigurationSettings.Instance.Data);
            GameServerConfiguration = ConfigurationManager.GetConfiguration<GameServerConfiguration>();
            SharedConfiguration = ConfigurationManager.GetConfiguration<SharedConfiguration>();
            ClientConfiguration = ConfigurationManager.GetConfiguration<ClientConfiguration>();
            AppsflyerConfiguration = ConfigurationManager.GetConfiguration<AppsflyerConfiguration>();
            AnalyticsManagerConfiguration = ConfigurationManager.GetConfiguration<AnalyticsManagerConfiguration>();
            BuildConfiguration = ConfigurationManager.GetConfiguration<BuildConfiguration>();
        }

        public static GameServerConfiguration GameServerConfiguration { get; private set; }

        public static ClientConfiguration ClientConfiguration { get; private set; }

        public static SharedConfiguration SharedConfiguration { get; private set; }

        public static AppsflyerConfiguration AppsflyerConfiguration { get; private set; }

        public static ConfigurationManager ConfigurationManager { get; private set; }

        public static AnalyticsManagerConfiguration AnalyticsManagerConfiguration { get; private set; }

        public static BuildConfiguration BuildConfiguration { get; private set; }
    }
}
