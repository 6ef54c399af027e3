using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Cobra.Tests
{
    // Jobs J57-J58: the client's error reports and the game server's log dump, sent to the SQS stand-in.
    public class LoggingTests : LaunchTest
    {
        private static JObject[] Reports(string start) => Sqs.MessagesIn("client-logs").Select(m => JObject.Parse(m.Body))
            .Where(r => ((string)r["ErrorName"]).StartsWith(start)).ToArray();

        [Fact]
        public void AnErrorInTheLobbyIsReported()
        {
            Launch();
            RunUntil(PlayerStart.IsLobbyUp, "the lobby");

            Debug.LogError("Armory failed to load");
            RunUntil(() => Reports("Armory failed to load").Length == 1, "the error report");

            var message = Sqs.MessagesIn("client-logs").Single(m => m.Body.Contains("Armory failed to load"));
            Assert.Equal("ErrorReport", message.Attributes["MessageType"]);
            var report = Reports("Armory failed to load")[0];
            Assert.Equal("ERROR", (string)report["LogLevel"]);
            Assert.Equal("Cobra", (string)report["GameId"]);
            Assert.Equal("1.0", (string)report["AppVersion"]);
        }

        // Below the settings' minimum level nothing is sent; a longer message is cut to the settings' maximum length.
        [Fact]
        public void WarningsStayAndLongErrorsAreCut()
        {
            Launch();
            RunUntil(PlayerStart.IsLobbyUp, "the lobby");

            Debug.LogWarning("Slow frame");
            Debug.LogError(new string('x', 1500));
            RunUntil(() => Reports("xxx").Length > 0, "the error report");
            EngineLoop.RunFrames(5);

            Assert.Empty(Reports("Slow frame"));
            Assert.Equal(1000, ((string)Reports("xxx").Single()["ErrorName"]).Length);
        }

        // J58 (what runs without a round): the game server's log sender, started with the server settings as the log
        // dumper starts it when the server is up, sends the warnings and errors it buffered (not the plain logs) as
        // one SQS message once the buffer is full.
        [Fact]
        public void TheServersLogsGoToSqsInBatchesOfTheBufferSize()
        {
            Launch();
            RunUntil(PlayerStart.IsLobbyUp, "the lobby");
            var settings = StaticConfigurationManager.GameServerConfiguration;
            SQSLogSender.Init(settings.SqsLogUrl, 2, 60f, settings.MinSqsLogLevel);

            Debug.Log("Round 1 started");
            Debug.LogWarning("Player slow to answer");
            Debug.LogWarning("Player dropped");
            RunUntil(() => Sqs.MessagesIn("server-logs").Count > 0, "the server's log batch");

            var batch = JArray.Parse(Sqs.MessagesIn("server-logs").Single().Body);
            Assert.Equal(new[] { "Player slow to answer", "Player dropped" }, batch.Select(m => (string)m["Message"]));
            Assert.All(batch, m => Assert.Equal(WelrenexNetworkManager.ServerId, (string)m["ServerId"]));
        }
    }
}
