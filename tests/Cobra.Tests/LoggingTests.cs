using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Cobra.Tests
{
    // The client's error reports and the game server's log dump, sent to the SQS stand-in.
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

        // In a -t Host round the log dumper starts the server's log sender when the server starts; the round's
        // warnings and errors (not its plain logs) go to the SQS server-logs queue when the dump interval has passed.
        [Fact]
        public void HostRoundSendsItsWarningsAndErrorsToSqsAfterTheDumpInterval()
        {
            float? senderStarted = null;
            Application.logMessageReceived += (message, stack, type) => senderStarted ??= message.StartsWith("SQS logger enabled") ? Time.time : null;
            StartHost();
            RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.Running, "the running round");

            Debug.Log("Round 1 started");
            Debug.LogWarning("Player slow to answer");
            Debug.LogError("Player dropped");
            RunUntil(() => Sqs.MessagesIn("server-logs").Any(m => m.Body.Contains("Player dropped")), "the server's log batch");

            Assert.True(Time.time >= senderStarted + 60f);
            var logs = Sqs.MessagesIn("server-logs").SelectMany(m => JArray.Parse(m.Body)).ToArray();
            Assert.Contains(logs, m => (string)m["Message"] == "Player slow to answer" && (int)m["Severity"] == (int)LogSeverityLevel.Warning);
            Assert.Contains(logs, m => (string)m["Message"] == "Player dropped" && (int)m["Severity"] == (int)LogSeverityLevel.Error);
            Assert.DoesNotContain(logs, m => (string)m["Message"] == "Round 1 started");
            Assert.All(logs, m => Assert.Equal(WelrenexNetworkManager.ServerId, (string)m["ServerId"]));
        }
    }
}
