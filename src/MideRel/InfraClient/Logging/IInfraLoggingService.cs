using System;
using MideRel.Configuration.BuiltIn;
using MideRel.InfraClient.Logging.Configuration;
using MideRel.InfraClient.Logging.Data;
using MideRel.InfraClient.Logging.Sources;

namespace MideRel.InfraClient.Logging
{
    // Sends the messages of its log sources, filtered, as client logs.
    public interface IInfraLoggingService
    {
        event Action<ClientLogData> ClientLogSent;

        void Initialize(InfraLoggingConfiguration loggingConfiguration, BuildConfiguration buildConfiguration);
        void RegisterLogSource(ILoggingSource source);
        void UnregisterLogSource(ILoggingSource source);
        void UnregisterAllLogSources();
        void SetPlayerId(string playerId);
    }
}
