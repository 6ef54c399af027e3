using Assets.Scripts.Types;
using Beebyte.Obfuscator;
using MideRel.Configuration.Interfaces;

namespace Assets.Scripts.Networking.Meta
{
    // Settings of the dedicated game server: its meta server endpoint, checks it may relax and where its logs go.
    [Skip]
    public class GameServerConfiguration : IConfigurable
    {
        public string InternalMetaServerEndpoint { get; set; }
        // The key the game server's internal requests carry (BaseGeneralInternalRequest / BaseInternalUserRequest.ApiKey).
        public string ApiKey { get; set; }
        public bool DevMode { get; set; }
        public bool ModelsDisabled { get; set; }
        public bool ValidateAbilities { get; set; }
        public bool DisconnectIdlePlayers { get; set; }
        public bool DisconnectDuplicateLogins { get; set; }
        public bool UseLocalMetaVariables { get; set; }

        public bool LogToSqs { get; set; }
        public string SqsLogUrl { get; set; }
        public LogSeverityLevel MinSqsLogLevel { get; set; }
    }
}
