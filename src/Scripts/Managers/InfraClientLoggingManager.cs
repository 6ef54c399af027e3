/*
 * Builds one shared InfraLoggingService from the infra logging and build configurations the first
 * time it is needed, and gives it the player's public id from the meta server login. If a login
 * response already exists when the instance is built, the id is set at once. Otherwise the manager
 * subscribes to the login event, sets the id when it fires and then unsubscribes, so the handler
 * runs once.
 */
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Responses;
using MideRel.Configuration.BuiltIn;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using MideRel.InfraClient.Logging;
using MideRel.InfraClient.Logging.Configuration;

namespace Managers
{
    public class InfraClientLoggingManager
    {
        private readonly InfraLoggingService _service;

        /// <summary>
        /// Private, so the only path to construction is Initialize.
        /// </summary>
        private InfraClientLoggingManager()
        {
            var configurationManager = new ConfigurationManager(ConfigurationSettings.Instance.Data);
            var infraLoggerConfiguration = configurationManager.GetConfiguration<InfraLoggingConfiguration>();
            var buildConfiguration = configurationManager.GetConfiguration<BuildConfiguration>();

            _service = new InfraLoggingService(infraLoggerConfiguration, buildConfiguration);

            if (MetaServerWrapper.LoginResponse != null)
            {
                _service.SetPlayerId(MetaServerWrapper.LoginResponse.PublicId);
            }
            else
            {
                MetaServerWrapper.LoggedIn += OnLoggedIn;
            }
        }

        private static InfraClientLoggingManager _instance;

        public static InfraClientLoggingManager Instance
        {
            get
            {
                Initialize();
                return _instance;
            }
        }

        /// <summary>
        /// Builds the instance only when none exists, so repeated calls and every Instance read
        /// share the same service.
        /// </summary>
        public static void Initialize()
        {
            if (_instance == null)
            {
                _instance = new InfraClientLoggingManager();
            }
        }

        private void OnLoggedIn(LoginResponse loginResponse)
        {
            MetaServerWrapper.LoggedIn -= OnLoggedIn;
            _service.SetPlayerId(loginResponse.PublicId);
        }
    }
}
