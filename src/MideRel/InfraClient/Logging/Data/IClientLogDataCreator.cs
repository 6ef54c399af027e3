namespace MideRel.InfraClient.Logging.Data
{
    public interface IClientLogDataCreator
    {
        ClientLogData CreateLogData(string condition, string stackTrace, LoggingLevelType logLevel, string playerId);
    }
}
