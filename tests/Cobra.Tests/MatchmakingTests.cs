using Assets.Scripts.Managers;
using Assets.Scripts.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Cobra.Tests
{
    // Matchmaking from the lobby's Battle button.
    public class MatchmakingTests : LobbyTest
    {
        // The Battle button asks the meta server for a game server (v1/matchmake); the client loads the Game scene and
        // connects to the address and port it was given, in the session it was put in. No game server listens there (a
        // dedicated server runs its own Game scene, which can't stand beside the client's in one process), so the
        // connection attempt times out: the connection lost popup shows, and its OK takes the game back to the
        // preloader, which logs in again and opens the lobby.
        [Fact]
        public void BattleConnectsToTheMatchmadeGameServerAndALostConnectionLeadsBackToTheLobby()
        {
            MetaServer.GameServerPort = 7941;
            EnterLobby();
            var disconnected = false;
            WelrenexNetworkManager.ClientDisconnectedFromServer += () => disconnected = true;

            Field<Button>(UnityEngine.Object.FindObjectOfType<LobbyUI>(), "_playButton").onClick.Invoke();
            RunUntil(() => WelrenexNetworkManager.Instance != null && WelrenexNetworkManager.IsClient, "the client's start");

            Assert.Contains("v1/matchmake", MetaServer.ReceivedPaths);
            Assert.Equal(Scenes.Game, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal(MetaServer.GameServerAddress, WelrenexNetworkManager.Instance.networkAddress);
            Assert.Equal(7941, WelrenexNetworkManager.Instance.networkPort);
            Assert.StartsWith("gsess-", WelrenexNetworkManager.GameSessionId);
            RunUntil(() => disconnected, "the failed connection");

            var popup = UnityEngine.Object.FindObjectOfType<ConnectionLostPopup>();
            Assert.True(popup.IsDisplayed);
            PressConfirm();
            RunUntil(PlayerStart.IsLobbyUp, "the lobby again");
        }
    }
}
