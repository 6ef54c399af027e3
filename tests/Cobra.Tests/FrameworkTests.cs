using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Assets.Scripts.Configurations;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Responses;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using MideRel.ServerComms.GameServerComms;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Cobra.Tests
{
    // The in-house framework's rules under the meta calls (GameServerCommunicator, SequentialRequestsMarshal,
    // GameServerRequest) and the settings (ConfigurationSettingsData), through the calls the lobby makes.
    public class FrameworkTests : LaunchTest
    {
        private void LaunchToLobby()
        {
            Launch();
            RunUntil(PlayerStart.IsLobbyUp, "the lobby");
        }

        [Fact]
        public void MetaCallsMadeInOneFrameAreSentOneAtATimeAndAnsweredInOrder()
        {
            LaunchToLobby();
            int sentBefore = MetaServer.ReceivedPaths.Count;
            var answers = new List<string>();
            void Answered(string call, bool isOk) => answers.Add(call + (isOk ? " ok, sent " : " failed, sent ") + (MetaServer.ReceivedPaths.Count - sentBefore));

            MetaServerWrapper.GetGlobalLeaderboards(response => Answered("leaderboards", response.IsOk));
            MetaServerWrapper.GetChestDetails(1, response => Answered("chest details", response.IsOk));
            MetaServerWrapper.GetFriends(response => Answered("friends", response.IsOk));
            RunUntil(() => answers.Count == 3, "the three answers");

            Assert.Equal(new[] { "leaderboards ok, sent 1", "chest details ok, sent 2", "friends ok, sent 3" }, answers);
            Assert.Equal(new[] { "v1/get_global_leaderboard", "v1/get_chest_details", "v1/get_friends" },
                MetaServer.ReceivedPaths.Skip(sentBefore));
        }

        [Fact]
        public void AnHttpErrorOrAnAnswerThatIsNotTheResponseReachesTheCallerAsAFailure()
        {
            LaunchToLobby();
            MetaServer.Stop();
            using (var portal = new CannedServer(MetaServer.Url,
                (HttpStatusCode.InternalServerError, "{\"error\":\"down\"}"),
                (HttpStatusCode.OK, "<html><body>Sign in to the Wi-Fi</body></html>")))
            {
                Response<GetGlobalLeaderboardsResponse> httpError = null;
                Response<GetFriendsDataResponse> notJson = null;
                MetaServerWrapper.GetGlobalLeaderboards(response => httpError = response);
                MetaServerWrapper.GetFriends(response => notJson = response);
                RunUntil(() => notJson != null, "both answers");

                Assert.False(httpError.IsOk);
                Assert.Equal(ResponseStatusType.Fail, httpError.ServerResponse.ResponseStatus);
                Assert.StartsWith("500", httpError.ServerResponse.ErrorMessage);
                Assert.Null(httpError.ResponseData);

                Assert.False(notJson.IsOk);
                Assert.Equal(ResponseStatusType.Fail, notJson.ServerResponse.ResponseStatus);
                Assert.Contains("Couldn't deserialize", notJson.ServerResponse.ErrorMessage);
                Assert.Null(notJson.ResponseData);
            }
        }

        [Fact]
        public void ACallThatGetsNoAnswerTimesOutAfterTwentySecondsAndTheNextCallGoesOn()
        {
            LaunchToLobby();
            MetaServer.Stop();
            var silent = new TcpListener(IPAddress.Loopback, MetaServer.Port);
            silent.Start();
            Response<GetGlobalLeaderboardsResponse> unanswered = null;
            Response<GetFriendsDataResponse> next = null;
            try
            {
                EngineLoop.DeltaTime = 1f;
                MetaServerWrapper.GetGlobalLeaderboards(response => unanswered = response);
                MetaServerWrapper.GetFriends(response => next = response);

                EngineLoop.RunFrames(20); // the request starts in the first frame, 19 s before the last
                Assert.Null(unanswered);
                EngineLoop.Frame();
                Assert.NotNull(unanswered);
            }
            finally
            {
                silent.Stop();
            }

            Assert.Equal(ResponseStatusType.Timeout, unanswered.ServerResponse.ResponseStatus);
            Assert.False(unanswered.IsOk);
            Assert.Null(next);

            MetaServer.Start(MetaServer.Port);
            RunUntil(() => next != null, "the next call's answer");
            Assert.True(next.IsOk);
        }

        [Fact]
        public void TheCurrentDeploymentsConfigurablesWinOverTheMastersAndTheRestComeFromTheMaster()
        {
            // The shipped settings asset with a Staging deployment that overrides the client configuration.
            var asset = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "ConfigurationSettings.json")));
            var data = (JObject)asset["_data"];
            data["_currentDeployment"] = "Staging";
            data["_overrideDeploymentConfigurations"] = new JArray(new JObject
            {
                ["_deploymentName"] = "Staging",
                ["SerializedConfigurations"] = new JArray("{\"MetaServerEndpoint\":\"http://staging.invalid/\",\"TutorialEnabled\":false}"),
                ["SerializedConfigurationTypes"] = new JArray(typeof(ClientConfiguration).AssemblyQualifiedName),
            });

            var loaded = ScriptableObject.CreateInstance<ConfigurationSettings>();
            JsonUtility.FromJsonOverwrite(asset.ToString(), loaded);
            var settings = loaded.Data;
            var configurations = new ConfigurationManager(settings);

            Assert.Equal("http://staging.invalid/", configurations.GetConfiguration<ClientConfiguration>().MetaServerEndpoint);
            Assert.False(configurations.GetConfiguration<ClientConfiguration>().TutorialEnabled);
            Assert.Equal(1, configurations.GetConfiguration<SharedConfiguration>().GameVersion);

            settings.CurrentDeployment = "Production";
            Assert.Equal("http://127.0.0.1:<port>/", configurations.GetConfiguration<ClientConfiguration>().MetaServerEndpoint);
            Assert.True(configurations.GetConfiguration<ClientConfiguration>().TutorialEnabled);
        }

        // An HTTP server at the meta server's address that answers each request with the next canned reply.
        private sealed class CannedServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();

            public CannedServer(string url, params (HttpStatusCode status, string body)[] replies)
            {
                _listener.Prefixes.Add(url);
                _listener.Start();
                Task.Run(async () =>
                {
                    foreach (var (status, body) in replies)
                    {
                        var context = await _listener.GetContextAsync();
                        var bytes = Encoding.UTF8.GetBytes(body);
                        context.Response.StatusCode = (int)status;
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }
    }
}
