using System.Linq;
using System.Reflection;
using Assets.Scripts.Lobby;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Lobby.Chest_Buttons;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.UI.MetaTopBar;
using Assets.Scripts.UI.PromotionalPopup;
using Cobra.Scripts.UI.Leaderboards;
using Cobra.Scripts.UI.Store;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

namespace Cobra.Tests
{
    // Base of the tests that start in the lobby: the launch up to the lobby, the top bar's buttons, the player on the
    // meta server stand-in and the client's state of it.
    public abstract class LobbyTest : LaunchTest, System.IDisposable
    {
        // Scene loads a test's last step started end before the next test resets the engine (the game keeps its
        // pending loads across scenes).
        public new void Dispose()
        {
            EngineLoop.RunFrames(3);
            base.Dispose();
        }

        protected JObject Player => MetaServer.GetPlayer(SystemInfo.deviceUniqueIdentifier);

        protected static PlayerMetaStateManager State => PlayerMetaStateClientManager.ClientInstance;

        // What another player's own client sends to the meta server.
        protected JObject AsPlayer(string player, string endpoint, JObject request)
        {
            request["SessionToken"] = (string)MetaServer.GetPlayer(player)["SessionToken"];
            using var client = new System.Net.Http.HttpClient();
            var answer = client.PostAsync(MetaServer.Url + endpoint + "/", new System.Net.Http.StringContent(request.ToString(), System.Text.Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
            return JObject.Parse(answer.Content.ReadAsStringAsync().Result);
        }

        protected void EnterLobby()
        {
            EngineLoop.LogToConsole = System.Environment.GetEnvironmentVariable("COBRA_LOG") == "1";
            Launch();
            RunUntil(PlayerStart.IsLobbyUp, "the lobby");
            EngineLoop.RunFrames(2);
        }

        protected static void PressTopBar(MetaScreenType screen)
        {
            MonoSingleton<MetaTopBarUIManager>.instance.transform.Find(screen + "Button").GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);
        }

        protected static T Field<T>(object target, string name)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (field != null) return (T)field.GetValue(target);
            }
            throw new System.MissingFieldException(target.GetType().Name, name);
        }

        protected static string PopupTitle => MonoSingleton<PopupManager>.instance?.TitleText.text;

        // The armory's ability row for the soldier's primary slot: the buttons the row made for its abilities (M16, RailGun).
        protected static ArmoryAbilityButton[] OpenPrimaryAbilityRow()
        {
            PressTopBar(MetaScreenType.Armory);
            var armory = MonoSingleton<ArmoryUiManager>.instance;
            Assert.Equal(Assets.Scripts.Units.UnitType.Soldier, armory.CurrentDisplayedUnitType);
            armory.MainAbilityDisplay.GetComponent<Button>().onClick.Invoke();
            return armory.ArmoryAbilityButtonRow.GetComponentsInChildren<ArmoryAbilityButton>().Where(b => b.name.EndsWith("(Clone)")).ToArray();
        }

        // From the lobby into the armory's preview round (the soldier on a local host), as the armory's big button leads.
        protected static void EnterPreviewRound()
        {
            PressTopBar(MetaScreenType.Armory);
            Field<Button>(MonoSingleton<ArmoryUiManager>.instance, "_bigButton").onClick.Invoke();
            RunUntil(() => CobraStateMachine.Instance != null && CobraStateMachine.Instance.GameState == GameStateType.Running, "the preview round");
        }
    }

    // The lobby's meta screens, from the buttons the player presses to the meta server stand-in.
    public class LobbyTests : LobbyTest
    {

        [Fact]
        public void TopBarSwitchesTheMetaScreens()
        {
            EnterLobby();
            var lobby = MonoSingleton<LobbyUiManager>.instance;

            PressTopBar(MetaScreenType.Armory);
            Assert.True(MonoSingleton<ArmoryUiManager>.instance.IsVisible);
            Assert.False(lobby.gameObject.activeSelf);

            PressTopBar(MetaScreenType.Store);
            var store = Object.FindObjectOfType<StoreScreenView>();
            Assert.True(store.IsVisible);
            Assert.False(MonoSingleton<ArmoryUiManager>.instance.IsVisible);

            PressTopBar(MetaScreenType.LeaderBoard);
            Assert.False(store.IsVisible);
            var leaderboard = Field<Text>(Object.FindObjectOfType<GlobalLeaderboards>(), "_leaderboardTemporaryText");
            RunUntil(() => leaderboard.text.StartsWith("#1 "), "the leaderboard from the meta server");

            PressTopBar(MetaScreenType.Lobby);
            Assert.True(lobby.gameObject.activeSelf);
            Assert.Null(Object.FindObjectOfType<GlobalLeaderboards>());
        }

        [Fact]
        public void NewPlayerSavesTheNameOfTheEnterNameCanvas()
        {
            EnterLobby();
            var canvas = MonoSingleton<LobbyUiManager>.instance.EnterNameCanvas;
            var input = Field<InputField>(canvas, "_nameInputField");
            Assert.True(canvas.gameObject.activeInHierarchy);
            Assert.NotEmpty(input.text); // a generated name to start from

            input.text = "MagneticChameleon737"; // as long as a generated name gets: its longest adjective, noun and number
            Field<Button>(canvas, "_confirmButton").onClick.Invoke();
            RunUntil(() => !canvas.gameObject.activeSelf, "the name saved");

            Assert.Equal("MagneticChameleon737", (string)Player["Name"]);
            Assert.Equal("MagneticChameleon737", MetaServerWrapper.LoginResponse.Name);
        }

        [Fact]
        public void NameTooShortOrRefusedStaysOnTheCanvas()
        {
            EnterLobby();
            var canvas = MonoSingleton<LobbyUiManager>.instance.EnterNameCanvas;
            var input = Field<InputField>(canvas, "_nameInputField");
            var confirm = Field<Button>(canvas, "_confirmButton");

            input.text = " ab ";
            confirm.onClick.Invoke();
            EngineLoop.RunFrames(5);
            Assert.DoesNotContain("v1/set_name", MetaServer.ReceivedPaths);

            input.text = "Bob!!"; // the client lets punctuation through, the meta server refuses it
            confirm.onClick.Invoke();
            Assert.False(confirm.interactable);
            RunUntil(() => confirm.interactable, "the refusal");

            Assert.True(canvas.gameObject.activeSelf);
            Assert.Null((string)Player["Name"]);
            Assert.Null(MetaServerWrapper.LoginResponse.Name);
        }

        [Fact]
        public void UpgradingAnAbilityTakesItsPriceAndRaisesItsLevel()
        {
            EnterLobby();
            var button = OpenPrimaryAbilityRow()[0];
            Assert.True(Field<Button>(button, "_upgradeButton").interactable);
            Assert.Equal(new[] { "1000", "20" }, RowAttributes(button)); // M16's damage (shown x100) and range at level 1

            Field<Button>(button, "_upgradeButton").onClick.Invoke();
            Assert.True(UpgradeAbilityPopup.Instance.gameObject.activeSelf);
            PressButton(UpgradeAbilityPopup.Instance, "UpgradeButton");
            RunUntil(() => State.GetArmoryItemDataById(AbilityType.M16).Level == 2, "the upgrade");
            var damage = Field<ArmoryAbilityAttribute[]>(UpgradedScreen.instance, "_armoryAbilityAttributesPlaceHolder")[0];
            RunUntil(() => damage.gameObject.activeInHierarchy && Field<TMPro.TextMeshProUGUI>(damage, "_valueText").text == "1050", "the upgraded screen's damage (10 at level 2, shown x100)");

            Assert.Equal(900, State.PlayerData.Cash);
            Assert.Equal(900, (int)Player["PlayerData"]["Cash"]);
            Assert.Equal(2, (int)Player["Items"].Single(i => (string)i["Id"] == "M16")["Level"]);
            Assert.Equal(new[] { "1050", "21" }, RowAttributes(button));
        }

        // The values an ability's row shows in its attribute places.
        private static string[] RowAttributes(ArmoryAbilityButton button)
        {
            return Field<ArmoryAbilityAttribute[]>(button, "_armoryAbilityAttributesPlaceHolder").Where(place => place.gameObject.activeSelf)
                .Select(place => Field<TMPro.TextMeshProUGUI>(place, "_valueText").text).ToArray();
        }

        [Fact]
        public void UpgradeWithoutEnoughCoinsIsRefusedAndChangesNothing()
        {
            MetaServer.StartingCash = 50;
            EnterLobby();
            var button = OpenPrimaryAbilityRow()[0];
            Assert.False(Field<Button>(button, "_upgradeButton").interactable);

            Field<Button>(button, "_upgradeButton").onClick.Invoke(); // pressed anyway: the meta server refuses it
            PressButton(UpgradeAbilityPopup.Instance, "UpgradeButton");
            RunUntil(() => MetaServer.ReceivedPaths.Contains("v1/upgrade_item"), "the upgrade request");
            EngineLoop.RunFrames(10);

            Assert.Equal(1, State.GetArmoryItemDataById(AbilityType.M16).Level);
            Assert.Equal(50, State.PlayerData.Cash);
            Assert.Equal(1, (int)Player["Items"].Single(i => (string)i["Id"] == "M16")["Level"]);
        }

        [Fact]
        public void ArmyChestUnlocksThenOpensWithGems()
        {
            MetaServer.StartingArmyChests = new[] { "Rare" };
            EnterLobby();
            var chest = MonoSingleton<ArmyChestButtonRow>.instance[0];
            Assert.Equal(ChestType.Rare, chest.ChestData.ChestType);
            var chestButton = Field<Button>(chest, "_chestButton");
            Assert.Equal("08:00:00", Field<TMPro.TextMeshProUGUI>(chest, "_lockedText").text); // a rare chest's unlock time
            Assert.Equal(1, PlayerMetaStateClientManager.ChestsAvailable); // the free chest only: the locked one isn't ready

            chestButton.onClick.Invoke();
            RunUntil(() => PopupTitle == "Begin unlocking chest?", "the unlock popup");
            Assert.Equal("It will take 8 Hours to unlock", MonoSingleton<PopupManager>.instance.ContentText.text);
            PressConfirm();
            RunUntil(() => chest.IsBeingUnlocked, "the chest unlocking");
            Assert.NotNull(Player["Chests"][0]["OpenEndTime"]);

            chestButton.onClick.Invoke();
            RunUntil(() => PopupTitle == "Open chest with gems?", "the open with gems popup");
            int cardsBefore = State.GetArmoryItemDataById(AbilityType.M16).Amount;
            PressConfirm();
            RunUntil(() => chest.ChestData == null, "the chest opened");

            Assert.True(State.PlayerData.Gems < 50);
            Assert.Equal((int)Player["PlayerData"]["Gems"], State.PlayerData.Gems);
            Assert.Empty(Player["Chests"]);
            RunUntil(() => MonoSingleton<ChestUnlockUi>.instance != null && MonoSingleton<ChestUnlockUi>.instance.gameObject.activeInHierarchy, "the chest opening screen");
        }

        [Fact]
        public void ChestStillLockedCannotBeClaimedAndOpeningWithoutGemsAsksForTheShop()
        {
            MetaServer.StartingArmyChests = new[] { "Legendary", "Basic" };
            MetaServer.StartingGems = 0;
            EnterLobby();
            var row = MonoSingleton<ArmyChestButtonRow>.instance;

            Field<Button>(row[0], "_chestButton").onClick.Invoke();
            RunUntil(() => PopupTitle == "Begin unlocking chest?", "the unlock popup");
            PressConfirm();
            RunUntil(() => row[0].IsBeingUnlocked, "the chest unlocking");

            // Another chest while one unlocks: only opening it with gems is offered, and there are none.
            Field<Button>(row[1], "_chestButton").onClick.Invoke();
            RunUntil(() => PopupTitle == "Open chest with gems?", "the open with gems popup");
            PressConfirm();
            RunUntil(() => ShownPopup == "NotEnoughGemsPopup", "the not enough gems popup");
            Assert.DoesNotContain("v1/force_claim_chest", MetaServer.ReceivedPaths);
            PressConfirm(); // to the shop
            Assert.Equal(MetaScreenType.Store, MonoSingleton<MetaTopBarUIManager>.instance.CurrentMetaScreenType);

            Assert.NotNull(row[1].ChestData);
            Assert.Equal(2, Player["Chests"].Count());
        }

        [Fact]
        public void FreeChestIsClaimedAndOpenedCardByCardThenWaitsForItsTimer()
        {
            EnterLobby();
            var free = Object.FindObjectOfType<FreeChestButton>().GetComponent<Button>();
            Assert.True(free.interactable);

            free.onClick.Invoke();
            RunUntil(() => !free.interactable, "the free chest claimed");
            RunUntil(() => ChestOpeningShown, "the chest opening screen");
            Assert.False(MonoSingleton<Assets.Scripts.UI.LobbyUI>.instance.gameObject.activeSelf);

            // The player taps through the chest's cards to the summary, then back to the lobby.
            var opening = MonoSingleton<ChestUnlockUi>.instance;
            for (int tap = 0; tap < 40 && !MonoSingleton<Assets.Scripts.UI.LobbyUI>.instance.gameObject.activeSelf; tap++)
            {
                Field<GameObject>(opening, "_fullscreenButton").GetComponent<Button>().onClick.Invoke();
                EngineLoop.RunFrames(3);
            }

            Assert.True(MonoSingleton<Assets.Scripts.UI.LobbyUI>.instance.gameObject.activeSelf);
            Assert.False(Field<GameObject>(opening, "_chestUnlockContainer").activeSelf);

            Assert.Equal(0, (int)Player["FreeChest"]["Amount"]);
            Assert.True(State.PlayerData.Cash > 1000);
            Assert.Equal(1, MetaServer.ReceivedPaths.Count(p => p == "v1/claim_free_chest"));
        }

        private static bool ChestOpeningShown => MonoSingleton<ChestUnlockUi>.instance != null && MonoSingleton<ChestUnlockUi>.instance.gameObject.activeInHierarchy;

        [Fact]
        public void CrownAndMonsterChestsAreClaimedOnceEarned()
        {
            MetaServer.StartingCrownPoints = 10;
            MetaServer.StartingMonsterWins = 1;
            EnterLobby();
            var crown = Object.FindObjectOfType<CrownChestButton>().GetComponent<Button>();
            var monster = Object.FindObjectOfType<MonsterChestButton>().GetComponent<Button>();
            Assert.True(crown.interactable);

            crown.onClick.Invoke();
            RunUntil(() => ChestOpeningShown, "the crown chest opened");
            Assert.Equal(0, (int)Player["CrownChest"]["Points"]);
            Assert.False(crown.interactable);

            monster.onClick.Invoke();
            RunUntil(() => (int)Player["MonsterChest"]["Wins"] == 0, "the monster chest claimed");
            RunUntil(() => !monster.interactable, "the monster chest button done");
        }

        [Fact]
        public void CrownChestWithTooFewPointsCannotBeClaimed()
        {
            MetaServer.StartingCrownPoints = 9;
            EnterLobby();
            var crown = Object.FindObjectOfType<CrownChestButton>().GetComponent<Button>();
            Assert.False(crown.interactable);

            crown.onClick.Invoke(); // pressed anyway
            EngineLoop.RunFrames(5);
            Assert.DoesNotContain("v1/claim_crown_chest", MetaServer.ReceivedPaths);
        }

        [Fact]
        public void LootGoblinChestIsClaimedFromItsPopup()
        {
            MetaServer.StartingLootGoblinChest = true;
            EnterLobby();
            RunUntil(() => MonoSingleton<LootGoblinPopup>.instance != null && MonoSingleton<LootGoblinPopup>.instance.gameObject.activeSelf, "the loot goblin popup");

            MonoSingleton<LootGoblinPopup>.instance.transform.Find("OpenButton").GetComponent<Button>().onClick.Invoke();
            RunUntil(() => ChestOpeningShown, "the loot goblin chest opened");

            Assert.False(MonoSingleton<LootGoblinPopup>.instance.gameObject.activeSelf);
            Assert.False((bool)Player["HasLGChest"]);
        }

        [Fact]
        public void EquippingAnotherAbilityInTheArmorySendsTheUnitsSlotsToTheMetaServer()
        {
            MetaServer.StartingSpareItems = new[] { "RailGun" };
            EnterLobby();

            OpenPrimaryAbilityRow()[1].GetComponent<Button>().onClick.Invoke();
            RunUntil(() => MetaServer.ReceivedPaths.Contains("v1/set_equipped_items"), "the equipment sent");
            EngineLoop.RunFrames(5);

            var soldier = Player["EquippedItems"].Single(u => (string)u["UnitType"] == "Soldier");
            Assert.Equal(new[] { "RailGun", "Grenade", "StimPack" }, soldier["Abilities"].Select(a => (string)a));
            Assert.Equal(AbilityType.RailGun, State.GetEquippedItems(Assets.Scripts.Units.UnitType.Soldier)[0]);
        }

        [Fact]
        public void AnAbilityNotOwnedIsOnlyPreviewedInTheArmory()
        {
            EnterLobby();

            OpenPrimaryAbilityRow()[1].GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrames(5);

            Assert.DoesNotContain("v1/set_equipped_items", MetaServer.ReceivedPaths);
            Assert.Equal(AbilityType.M16, State.GetEquippedItems(Assets.Scripts.Units.UnitType.Soldier)[0]);
        }

        [Fact]
        public void LeaderboardsListThePlayersByRankWithThePlayersOwnRow()
        {
            EnterLobby();
            MetaServer.StartingArena = 3;
            MetaServer.AddPlayer("rival-device", "Rival"); // 800 rank points, ahead of the new player's 0

            PressTopBar(MetaScreenType.LeaderBoard);
            var view = Object.FindObjectOfType<LeaderboardsScreenView>();
            RunUntil(() => Field<System.Collections.Generic.IList<LeaderboardsTableRow>>(view, "_rows")?.Count == 2, "the leaderboard's rows");

            var rows = Field<System.Collections.Generic.IList<LeaderboardsTableRow>>(view, "_rows");
            Assert.Equal("Rival", Field<Text>(rows[0], "_playerNicknameText").text);
            Assert.Equal("800", Field<TMPro.TextMeshProUGUI>(rows[0], "_scoreOrRankPointsText").text);
            Assert.True(rows[1].IsLocalPlayer);
            Assert.Equal("0", Field<TMPro.TextMeshProUGUI>(rows[1], "_scoreOrRankPointsText").text);
            Assert.False(Field<GameObject>(view, "_dnaLoader").activeSelf);
        }

        // Below the top fifty, the player's own row follows the players just above it, at their places.
        [Fact]
        public void LeaderboardsShowThePlayersJustAboveAPlayerBelowTheTopFifty()
        {
            EnterLobby();
            MetaServer.StartingArena = 3;
            for (var rival = 1; rival <= 52; rival++)
                MetaServer.AddPlayer("rival-device-" + rival, "Rival" + rival); // all ahead of the new player, in this order

            PressTopBar(MetaScreenType.LeaderBoard);
            var view = Object.FindObjectOfType<LeaderboardsScreenView>();
            RunUntil(() => Field<System.Collections.Generic.IList<LeaderboardsTableRow>>(view, "_rows")?.Count == 53, "the leaderboard's rows");

            var rows = Field<System.Collections.Generic.IList<LeaderboardsTableRow>>(view, "_rows");
            Assert.Equal(new[] { "Rival50", "Rival51", "Rival52" }, rows.Skip(49).Take(3).Select(row => Field<Text>(row, "_playerNicknameText").text));
            Assert.Equal(new[] { "50", "51", "52", "53" }, rows.Skip(49).Select(row => Field<TMPro.TextMeshProUGUI>(row, "_takenPlaceText").text));
            Assert.True(rows[52].IsLocalPlayer);
        }

        [Fact]
        public void PreviewFromTheArmoryRunsTheUnitInASandboxRoundOnALocalHost()
        {
            EnterLobby();
            EnterPreviewRound();
            var player = PlayerControllerClient.Me.ServerController;
            RunUntil(() => player.Unit != null && Object.FindObjectsOfType<World.TrainingTarget>().Length == 5, "the soldier and its training targets");

            Assert.Equal(Assets.Scripts.Units.UnitType.Soldier, player.Unit.Type);
            Assert.NotNull(player.Unit.Abilities.GetAbilityByType(AbilityType.M16));
            Assert.True(NetworkServer.active && NetworkClient.active);
            Assert.Equal(ClientStateType.UnitPreview, Assets.Scripts.Managers.GameManager.ClientState);
            Assert.False(MonoSingleton<ArmoryUiManager>.instance.IsVisible);

            Field<GameObject>(MonoSingleton<GameUIManager>.instance, "_returnToLobbyButtonContainer").GetComponentInChildren<Button>().onClick.Invoke(); // back to the armory, without the popup a round asks with
            RunUntil(() => MonoSingleton<ArmoryUiManager>.instance.IsVisible && !PlayerStart.IsLoaded(Scenes.Game), "the armory again");
            Assert.Equal(ClientStateType.Regular, Assets.Scripts.Managers.GameManager.ClientState);
            Assert.Null(ShownPopup);
        }

        // With another unit the player owns: the helicopter picked in the armory is previewed; it stands at the
        // testing facility's army spawn point and its training targets at the block's monster spawn point.
        [Fact]
        public void HelicopterPreviewedStandsAtTheTestingFacilitysSpawnPoint()
        {
            EnterLobby();
            PressTopBar(MetaScreenType.Armory);
            MonoSingleton<ArmoryUiManager>.instance.ArmoryUnitButtonRow.GetBaseArmoryButton(Assets.Scripts.Units.UnitType.Helicopter).GetComponent<Button>().onClick.Invoke();
            Field<Button>(MonoSingleton<ArmoryUiManager>.instance, "_bigButton").onClick.Invoke();
            RunUntil(() => CobraStateMachine.Instance != null && CobraStateMachine.Instance.GameState == GameStateType.Running, "the preview round");
            var player = PlayerControllerClient.Me.ServerController;
            RunUntil(() => player.Unit != null && Object.FindObjectsOfType<World.TrainingTarget>().Length == 5, "the helicopter and its training targets");

            var spawns = Object.FindObjectsOfType<Assets.Scripts.UnitSpawn.UnitSpawnPoint>();
            Assert.Equal(Assets.Scripts.Units.UnitType.Helicopter, player.Unit.Type);
            Assert.Equal(spawns.Single(spawn => spawn.UnitMetaType == UnitMetaType.Army).Center, player.Unit.transform.position);
            var targetSpawn = spawns.Single(spawn => spawn.UnitMetaType == UnitMetaType.Monster).Center;
            Assert.All(Object.FindObjectsOfType<World.TrainingTarget>(), target => Assert.Equal(targetSpawn, target.transform.position));
        }

        [Fact]
        public void ArenaReachedSinceTheLastLoginShowsTheLeveledUpPopup()
        {
            MetaServer.StartingArena = 2;
            EnterLobby();
            RunUntil(() => MonoSingleton<LeveledUpPopup>.instance != null
                && Field<TMPro.TextMeshProUGUI>(MonoSingleton<LeveledUpPopup>.instance, "ArenaName").text == "Class 2", "the leveled up popup");

            Assert.Equal(2, PlayerMetaStateClientManager.Arena);
            Assert.True(Field<GameObject>(MonoSingleton<LeveledUpPopup>.instance, "SecondNewUnitContainer").activeSelf); // the units of arena 2
            Assert.NotNull(Field<Image>(MonoSingleton<LeveledUpPopup>.instance, "Rank").sprite); // arena 2's rank image
            var blocker = Field<GameObject>(MonoSingleton<LeveledUpPopup>.instance, "BackgroundBlocker");
            Assert.True(blocker.activeSelf);

            PressButton(Field<GameObject>(MonoSingleton<LeveledUpPopup>.instance, "PopupContainer").transform, "ConfirmButton");
            Assert.False(blocker.activeSelf);
        }

        [Fact]
        public void FreeChestComesBackWhenItsTimerEnds()
        {
            MetaServer.FreeChestSeconds = 3; // from the login: time enough to claim the chest on a busy machine
            EnterLobby();
            var free = Object.FindObjectOfType<FreeChestButton>().GetComponent<Button>();
            free.onClick.Invoke();
            RunUntil(() => !free.interactable, "the free chest claimed");

            RunUntil(() => MetaServer.ReceivedPaths.Contains("v1/reprocess_chests"), "the timer's end asking the meta server again");
            RunUntil(() => free.interactable, "the free chest back");
            Assert.True((int)Player["FreeChest"]["Amount"] >= 1);
        }

        // The login's promotional popup shows over the lobby with its images and button text; its confirm
        // takes the player to the store at the gems.
        [Fact]
        public void PromotionalPopupShowsInTheLobbyAndItsConfirmOpensTheStoreAtTheGems()
        {
            MetaServer.AddPlayer(SystemInfo.deviceUniqueIdentifier, "Promo Fan");
            MetaServer.SetPromotionalPopups(SystemInfo.deviceUniqueIdentifier, new { Id = "gem_sale", Type = PromotionalPopupType.InGameRedirect,
                RedirectionType = InGameRedirectionType.GemsStore, ButtonText = "Get gems" });
            EnterLobby();
            var popup = MonoSingleton<PromotionalPopupManager>.instance;
            RunUntil(() => popup.gameObject.activeSelf && Field<CanvasGroup>(popup, "_contentCanvasGroup").alpha == 1f, "the promotional popup");
            Assert.NotNull(Field<Image>(popup, "_backgroundImage").sprite);
            Assert.NotNull(Field<Image>(popup, "_buttonImage").sprite);
            Assert.Equal("Get gems", Field<TMPro.TextMeshProUGUI>(popup, "_buttonText").text);

            ScreenNavigationData navigation = null;
            MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += (screen, by, data) => navigation = data;
            Field<Button>(popup, "_confirmButton").onClick.Invoke();
            RunUntil(() => !popup.gameObject.activeSelf, "the popup closed");
            Assert.Equal(MetaScreenType.Store, MonoSingleton<MetaTopBarUIManager>.instance.CurrentMetaScreenType);
            Assert.Equal(InGameRedirectionType.GemsStore, ((PromoPopupNavigationData)navigation).TargetRedirection);
            Assert.True(Object.FindObjectOfType<StoreScreenView>().IsVisible);
        }
    }
}
