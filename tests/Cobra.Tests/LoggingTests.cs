using System.Linq;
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
    }
}
