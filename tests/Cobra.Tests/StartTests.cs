using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Cobra.Tests
{
    // The client's start, from the preloader through the login to the lobby (or the tutorial).
    public class StartTests : LaunchTest
    {
        private static string DeviceId => SystemInfo.deviceUniqueIdentifier;

        [Fact]
        public void BootRegistersForPushAndLoadsTheAbilityMetadata()
        {
            UTNotifications.Manager.TestSetRegistrationId("FCM", "push-token");
            Launch();
            RunUntil(PlayerStart.IsLobbyUp, "the lobby");

            Assert.Equal("push-token", NotificationManager.DeviceToken);
            Assert.Contains("v2/update_device_token", MetaServer.ReceivedPaths);
            Assert.Equal(UnitType.Soldier, DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(AbilityType.M16).UnitType);
        }

        [Fact]
        public void MaintenanceShowsItsPopupAndDoesNotLogIn()
        {
            MetaServer.MaintenanceMode = true;
            Launch();
            RunUntil(() => ShownPopup == "MaintenanceMode", "the maintenance popup");

            Assert.Equal("Game under maintenance", MonoSingleton<PopupManager>.instance.TitleText.text);
            Assert.DoesNotContain("v2/login", MetaServer.ReceivedPaths);
        }

        [Fact]
        public void LoginWithANewDeviceMakesAPlayer()
        {
            Launch();
            RunUntil(() => MetaServer.GetPlayer(DeviceId) != null
                && MetaServerWrapper.LoginResponse?.SessionToken == (string)MetaServer.GetPlayer(DeviceId)["SessionToken"], "the login");

            Assert.Single(MetaServer.PlayerIds);
            Assert.Equal(MetaServer.PlayerIds[0], MetaServerWrapper.LoginResponse.PlayerId);
        }

        [Fact]
        public void LoginLoadsTheLobby()
        {
            Launch();
            RunUntil(PlayerStart.IsLobbyUp, "the lobby");

            Assert.NotNull(MonoSingleton<LobbyUiManager>.instance);
            Assert.Equal(ClientStateType.Regular, GameManager.ClientState);
        }

        // A returning player with a name goes to the lobby without the name prompt, and sees the message from HQ its
        // login carries.
        [Fact]
        public void ReturningNamedPlayerSeesTheMessageFromHqAndNoNamePrompt()
        {
            MetaServer.AddPlayer(DeviceId, "Old Hand");
            MetaServer.SetClientMessage(DeviceId, "Double coins this weekend!");
            Launch();
            RunUntil(() => ShownPopup == "ClientMessage", "the message from HQ");

            Assert.Equal("Message from HQ", MonoSingleton<PopupManager>.instance.TitleText.text);
            Assert.Equal("Double coins this weekend!", MonoSingleton<PopupManager>.instance.ContentText.text);
            RunUntil(PlayerStart.IsLobbyUp, "the lobby");
            Assert.False(MonoSingleton<LobbyUiManager>.instance.EnterNameCanvas.gameObject.activeInHierarchy);
        }

        [Fact]
        public void LoginWithTheTutorialNotDoneGoesToTheTutorialRound()
        {
            Launch(tutorialEnabled: true);
            RunUntil(() => SceneManager.GetActiveScene().buildIndex == Scenes.Game && !PlayerStart.IsLoaded(Scenes.Preloader), "the tutorial round");
            EngineLoop.RunFrames(2); // the game's scene loading ends a frame after its last unload

            Assert.True(PlayerStart.IsLoaded(MetaScenes.Tutorial));
            Assert.Equal(ClientStateType.Tutorial, GameManager.ClientState);
            Assert.False(PlayerStart.IsLoaded(Scenes.Lobby));
        }

        [Fact]
        public void PlayerStateHoldsTheLoginsData()
        {
            MetaServer.StartingCash = 1234;
            Launch();
            RunUntil(PlayerStart.IsLobbyUp, "the lobby");

            var player = MetaServer.GetPlayer(DeviceId);
            Assert.Equal((string)player["PlayerId"], PlayerMetaStateClientManager.PlayerId);
            Assert.Equal(1234, PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash);
            Assert.Equal(new[] { AbilityType.M16, AbilityType.Grenade, AbilityType.StimPack },
                PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(UnitType.Soldier).Abilities);
        }

        [Fact]
        public void ServerDownShowsFailedToConnectAndOkLogsInOnceItIsUp()
        {
            MetaServer.Stop();
            Launch();
            RunUntil(() => ShownPopup == "PreloaderLoginHTTPFailure", "the failed to connect popup");
            Assert.Equal("Failed to connect", MonoSingleton<PopupManager>.instance.TitleText.text);

            MetaServer.Start(MetaServer.Port);
            PressConfirm();
            RunUntil(PlayerStart.IsLobbyUp, "the lobby");

            Assert.Single(MetaServer.PlayerIds);
        }

        [Fact]
        public void OutdatedGameVersionAsksForAnUpdateInsteadOfTheLobby()
        {
            MetaServer.MinGameVersion = 2;
            Launch();
            RunUntil(() => ShownPopup == "LoginFailed_OldGameVersion", "the new game version popup");

            Assert.False(PlayerStart.IsLoaded(Scenes.Lobby));
        }
    }
}
