using System.Linq;
using Assets.Scripts.Facebook;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Lobby;
using Assets.Scripts.UI.Social;
using Assets.Scripts.Utils;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

namespace Cobra.Tests
{
    // Friends, joining a friend, squad invites over the realtime stand-in, Facebook and game services.
    public class SocialTests : LobbyTest
    {
        private const string FriendDevice = "friend-device";

        private string _friend;

        // The lobby, with a friend who is online in the lobby on another device.
        private void EnterLobbyWithAFriend()
        {
            EnterLobby();
            _friend = MetaServer.AddPlayer(FriendDevice, "Buddy");
            MetaServer.MakeFriends(_friend, SystemInfo.deviceUniqueIdentifier);
        }

        private static FriendsPanel OpenFriends()
        {
            MonoSingleton<LobbyUI>.instance.transform.Find("FriendsButton").GetComponent<Button>().onClick.Invoke();
            RunUntil(() => Rows.Length > 0 || MetaServerStandInAnswered, "the friends list");
            return MonoSingleton<FriendsPanel>.instance;
        }

        private static bool MetaServerStandInAnswered => MonoSingleton<FriendsPanel>.instance != null
            && !Field<GameObject>(MonoSingleton<FriendsPanel>.instance, "_loadingGameObject").activeSelf;

        private static FriendRowElement[] Rows => Object.FindObjectsOfType<FriendRowElement>();

        private static FriendRowElement Row(string name) => Rows.Single(r => Field<TextAdapter>(r, "_name").text == name);

        private JObject AsFriend(string endpoint, JObject request) => AsPlayer(_friend, endpoint, request);

        [Fact]
        public void FriendsPanelListsFriendsAndAcceptsARequest()
        {
            EnterLobbyWithAFriend();
            var ally = MetaServer.AddPlayer("ally-device", "Ally");
            MetaServer.AddFriendRequest(ally, SystemInfo.deviceUniqueIdentifier);
            OpenFriends();
            Assert.Equal(new[] { "Ally", "Buddy" }, Rows.Select(r => Field<TextAdapter>(r, "_name").text).OrderBy(n => n));
            Assert.True(Field<GameObject>(Row("Ally"), "_friendRequestContainer").activeSelf);

            Field<GameObject>(Row("Ally"), "_friendRequestContainer").transform.Find("AcceptButton").GetComponent<Button>().onClick.Invoke();
            RunUntil(() => MetaServer.GetPlayer(ally)["Social"] != null && MetaServer.ReceivedPaths.Count(p => p == "v1/get_friends") == 2, "the list refreshed");
            EngineLoop.RunFrames(2);

            Assert.False(Field<GameObject>(Row("Ally"), "_friendRequestContainer").activeSelf);
            Assert.Equal("Online", Field<TextAdapter>(Row("Ally"), "_playerStatus").text);
        }

        [Fact]
        public void RemovedFriendLeavesBothLists()
        {
            EnterLobbyWithAFriend();
            var panel = OpenFriends();
            Field<Button>(panel, "_deleteFriendsButton").onClick.Invoke();
            Field<Button>(Row("Buddy"), "_deleteFriendButton").onClick.Invoke();
            RunUntil(() => ShownPopup == "RemoveFriend", "the remove friend popup");

            PressButton(Field<GameObject>(MonoSingleton<PopupManager>.instance, "_yesNoButtonContainer").transform, "Yes");
            RunUntil(() => MetaServer.ReceivedPaths.Count(p => p == "v1/get_friends") == 2, "the list refreshed");
            EngineLoop.RunFrames(2);

            Assert.Empty(Rows);
            Assert.Equal(0, (int)MetaServer.GetPlayer(SystemInfo.deviceUniqueIdentifier)["Social"]["OnlineFriends"]);
        }

        [Fact]
        public void JoiningAFriendInAGameConnectsToItsSession()
        {
            EnterLobbyWithAFriend();
            MetaServer.SendToGame(_friend);
            OpenFriends();

            Field<Button>(Row("Buddy"), "_joinGameButton").onClick.Invoke();
            RunUntil(() => WelrenexNetworkManager.GameSessionId != null, "the friend's game session");

            Assert.Equal(WelrenexNetworkManager.GameSessionId, (string)MetaServer.GetPlayer(_friend)["GameSessionId"] ?? WelrenexNetworkManager.GameSessionId);
            RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == Scenes.Game && !PlayerStart.IsLoaded(Scenes.Lobby), "the game scene");
            EngineLoop.RunFrames(2); // the game's scene loading ends a frame after its last unload
        }

        [Fact]
        public void JoiningAFriendInTheLobbyOffersASquadInviteAndTheFriendsRefusalClosesTheWait()
        {
            EnterLobbyWithAFriend();
            OpenFriends();

            Field<Button>(Row("Buddy"), "_joinGameButton").onClick.Invoke();
            RunUntil(() => ShownPopup == "JoinFriendInLobby", "the invite to squad popup");
            PressButton(Field<GameObject>(MonoSingleton<PopupManager>.instance, "_yesNoButtonContainer").transform, "Yes");
            RunUntil(() => MonoSingleton<WaitingCanvas>.instance != null && MonoSingleton<WaitingCanvas>.instance.gameObject.activeSelf, "waiting for the friend");
            Assert.False(MonoSingleton<FriendsPanel>.instance.gameObject.activeSelf);

            AsFriend("v1/squad_message", new JObject { ["PublicId"] = (string)MetaServer.GetPlayer(SystemInfo.deviceUniqueIdentifier)["PublicId"], ["Reason"] = 3 });
            RunUntil(() => ShownPopup == "SquadRequestRejected", "the rejection over the realtime channel");

            Assert.False(MonoSingleton<WaitingCanvas>.instance.gameObject.activeSelf);
        }

        // An invite that reaches the player in a game (here the armory's preview round): the game's popup answers it.
        private InGameSquadInvitePopup InviteArrivingInAGame()
        {
            EnterLobbyWithAFriend();
            EnterPreviewRound();
            AsFriend("v1/squad_invite", new JObject { ["PublicId"] = (string)MetaServer.GetPlayer(SystemInfo.deviceUniqueIdentifier)["PublicId"] });
            var popup = Field<InGameSquadInvitePopup>(MonoSingleton<GameUIManager>.instance, "_inGameSquadInvitePopup");
            RunUntil(() => popup.gameObject.activeSelf && Field<bool>(popup, "_isActive"), "the squad invite popup");
            Assert.Equal(string.Format(Field<string>(popup, "_textFormat"), "Buddy"), Field<TextAdapter>(popup, "_inviteText").text);
            return popup;
        }

        [Fact]
        public void SquadInviteRefusedInAGameTellsTheMetaServerAndStaysInTheGame()
        {
            var popup = InviteArrivingInAGame();

            Field<Button[]>(popup, "_buttons")[1].onClick.Invoke(); // decline
            RunUntil(() => MetaServer.ReceivedPaths.Contains("v1/squad_message") && !popup.gameObject.activeSelf, "the refusal");

            Assert.Equal(3, (int)AsFriend("v1/get_friends", new JObject())["Friends"].Single()["Status"]); // online, in no squad
            Assert.Equal(Assets.Scripts.Types.GameStateType.Running, Assets.Scripts.StateMachine.CobraStateMachine.Instance.GameState);
        }

        private static SettingsPanelUI OpenSettings()
        {
            MonoSingleton<LobbyUI>.instance.transform.Find("SettingsButton").GetComponent<Button>().onClick.Invoke();
            RunUntil(() => MonoSingleton<SettingsPanelUI>.instance != null && MonoSingleton<SettingsPanelUI>.instance.gameObject.activeSelf, "the settings");
            return MonoSingleton<SettingsPanelUI>.instance;
        }

        [Fact]
        public void FacebookConnectReloadsTheGameAndLogsInWithTheFacebookUser()
        {
            Facebook.Unity.FB.TestReset();
            Facebook.Unity.FB.TestSetLoggedInUser("1001", "fb-token");
            Facebook.Unity.FB.TestSetGraphAnswer("me", "{\"id\":\"1001\",\"name\":\"Face Book\"}");
            PlayerPrefUtil.SetWasLoggedInToFacebook(false);
            try
            {
                EnterLobby();

                Field<Button>(OpenSettings(), "_facebookConnectButton").onClick.Invoke();
                RunUntil(() => MetaServer.ReceivedPaths.Count(p => p == "v2/login") == 2, "the second login");
                RunUntil(PlayerStart.IsLobbyUp, "the lobby again");

                Assert.True(FacebookWrapper.IsLoggedInToFacebook);
                Assert.Single(MetaServer.PlayerIds);
                Assert.Equal("1001", MetaServer.FacebookIdOf(SystemInfo.deviceUniqueIdentifier));
            }
            finally
            {
                // the device forgets the Facebook user (kept in the player prefs file) for the tests after this one
                Facebook.Unity.FB.TestReset();
                PlayerPrefUtil.SetWasLoggedInToFacebook(false);
            }
        }

        [Fact]
        public void FacebookConnectWithoutASignedInUserChangesNothing()
        {
            Facebook.Unity.FB.TestReset();
            PlayerPrefUtil.SetWasLoggedInToFacebook(false);
            EnterLobby();

            Field<Button>(OpenSettings(), "_facebookConnectButton").onClick.Invoke();
            EngineLoop.RunFrames(10);

            Assert.False(FacebookWrapper.IsLoggedInToFacebook);
            Assert.Equal(1, MetaServer.ReceivedPaths.Count(p => p == "v2/login"));
        }

        [Fact]
        public void GameServicesSignInFailureShowsItsPopup()
        {
            EnterLobby();
            Field<Button>(OpenSettings(), "_socialConnectButton").onClick.Invoke();
            RunUntil(() => ShownPopup == "SocialLoginFail", "the failed to connect popup");

            Assert.True(Field<Button>(MonoSingleton<SettingsPanelUI>.instance, "_socialConnectButton").interactable);
        }

        // A player signed in to Play Games connects from the settings: the game keeps the user, reloads, and its
        // next login names it; disconnecting forgets it.
        [Fact]
        public void GameServicesConnectLogsInWithTheUserAndDisconnectForgetsIt()
        {
            GooglePlayGames.PlayGamesPlatform.TestSetSignedInUser("g-2002", "Play Player");
            try
            {
                EnterLobby();
                Field<Button>(OpenSettings(), "_socialConnectButton").onClick.Invoke();
                RunUntil(() => MetaServer.ReceivedPaths.Count(p => p == "v2/login") == 2, "the second login");
                RunUntil(PlayerStart.IsLobbyUp, "the lobby again");

                Assert.Equal("g-2002", Assets.Scripts.Managers.CobraSocialGameServicesManager.LocalUser.Id);
                Assert.Equal("g-2002", MetaServer.GameServicesIdOf(SystemInfo.deviceUniqueIdentifier));

                Field<Button>(OpenSettings(), "_socialConnectButton").onClick.Invoke(); // now its disconnect button
                RunUntil(() => MetaServer.ReceivedPaths.Count(p => p == "v2/login") == 3, "the login after disconnecting");
                RunUntil(PlayerStart.IsLobbyUp, "the lobby again");

                Assert.Null(Assets.Scripts.Managers.CobraSocialGameServicesManager.LocalUser);
                Assert.Null(MetaServer.GameServicesIdOf(SystemInfo.deviceUniqueIdentifier));
            }
            finally
            {
                GooglePlayGames.PlayGamesPlatform.TestSetSignedInUser(null, null); // nobody signed in for the tests after this one
            }
        }

        // Inviting friends shares the login's invite link: the Android share intent (text/plain with the link),
        // through a chooser, started from the game's activity.
        [Fact]
        public void InvitingFriendsSharesTheLoginsInviteLink()
        {
            EnterLobby();
            var panel = OpenFriends();
            string shared = null;
            panel.InviteFriendClicked += url => shared = url;

            panel.transform.Find("InviteButton").GetComponent<Button>().onClick.Invoke();

            var link = MetaServer.Url + "invite/" + (string)MetaServer.GetPlayer(SystemInfo.deviceUniqueIdentifier)["PublicId"];
            Assert.Equal(link, shared);
            var activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            var started = activity.TestCalls.Last();
            Assert.Equal("startActivity", started.Key);
            var chooser = (AndroidJavaObject)started.Value[0];
            var intent = (AndroidJavaObject)chooser.TestArgs[0];
            Assert.Contains(intent.TestCalls, call => call.Key == "setType" && (string)call.Value[0] == "text/plain");
            Assert.Contains(intent.TestCalls, call => call.Key == "putExtra" && (string)call.Value[1] == link + "\nBe my friend on Monster Blasters!");
        }
    }
}
