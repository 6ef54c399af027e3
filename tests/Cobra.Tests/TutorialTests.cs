using System.Linq;
using System.Reflection;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Managers;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Tutorial.Types;
using Assets.Scripts.Tutorial.Phases.Lobby_Phase_1;
using Assets.Scripts.Lobby.Chest_Buttons;
using Assets.Scripts.Types;
using Assets.Scripts.UI;
using Assets.Scripts.UI.MetaTopBar;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Networking.Meta.Types;
using Tutorial.Phases.Lobby_Phase_2;
using Assets.Scripts.Tutorial.Phases.Game_Phase_1;
using Tutorial.Phases.Game_Phase_3;
using Tutorial.Phases.Game_Phase_4;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Networking.V2.Player;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Types;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Cobra.Tests
{
    // Jobs I50-I54: the tutorial's flow from the login, its lobby phases (run by the tutorial controller's state
    // machine) and the progress it saves on the meta server. The game phases run in a tutorial round.
    public class TutorialTests : LaunchTest
    {
        private const int Completed = 999;

        private static TutorialFlowManager Flow => MonoSingleton<TutorialFlowManager>.instance;

        private static bool InStep<T>() where T : TutorialStepBehaviour => TutorialStepBehaviour.Instance is T;

        private static Button PlayButton => Field<Button>(MonoSingleton<LobbyUI>.instance, "_playButton");

        private string Saved(string phase) => (string)MetaServer.GetPlayer(SystemInfo.deviceUniqueIdentifier)[phase];

        // A player who has played the first tutorial round and upgraded an ability comes back to the lobby.
        private void LaunchIntoTheLobby(LobbyTutorialPhase lobbyPhase, int gamePhase)
        {
            MetaServer.StartingLobbyPhase = (int)lobbyPhase;
            MetaServer.StartingGamePhase = gamePhase;
            Launch(tutorialEnabled: true);
            RunUntil(() => PlayerStart.IsLobbyUp() && PlayerStart.IsLoaded(MetaScenes.Tutorial), "the lobby with the tutorial");
        }

        // I50: the login resumes the tutorial from the phases the meta server saved: the lobby opens (not a tutorial
        // round) with the tutorial on and starts the next lobby phase, the upgrade, during which Battle stays off.
        [Fact]
        public void TheLoginResumesTheTutorialInTheLobbyFromTheSavedPhases()
        {
            LaunchIntoTheLobby(LobbyTutorialPhase.UnlockTutorialChest, (int)GameTutorialPhase.PlaySoldier);
            RunUntil(InStep<LobbyPhaseMetaArmoryPointerStep>, "the armory pointer step");

            Assert.Equal(ClientStateType.Tutorial, GameManager.ClientState);
            Assert.Equal(LobbyTutorialPhase.UpgradeAbility, TutorialFlowManager.CurrentTutorialLobbyPhase);
            Assert.Equal(GameTutorialPhase.PlaySoldier, TutorialFlowManager.CurrentTutorialGamePhase);
            Assert.False(PlayerStart.IsLoaded(Scenes.Game));
            Assert.False(PlayButton.interactable);
        }

        // I54: after the upgrade phase is saved (as its last step does), the next lobby phase asks for a name, points at
        // Battle and saves itself when Battle is pressed, which starts the next tutorial round.
        [Fact]
        public void TheLobbyPhaseAfterTheUpgradeSetsTheNameAndSavesItselfOnBattle()
        {
            LaunchIntoTheLobby(LobbyTutorialPhase.UpgradeAbility, (int)GameTutorialPhase.PlaySoldier);
            RunUntil(InStep<LobbyPhaseSetName>, "the set name step");
            Assert.True(PlayButton.interactable);

            var nameCanvas = MonoSingleton<LobbyUiManager>.instance.EnterNameCanvas;
            Field<InputField>(nameCanvas, "_nameInputField").text = "Ranger";
            nameCanvas.OnClickedSaveName();
            RunUntil(InStep<LobbyPhaseClickBattle>, "the click Battle step");
            PlayButton.onClick.Invoke();
            RunUntil(() => Saved("TutorialLobbyPhase") == "998" && PlayerStart.IsLoaded(Scenes.Game) && !PlayerStart.IsLoaded(Scenes.Lobby), "the saved phase and the round");
            EngineLoop.RunFrames(2); // the game's scene loading ends a frame after its last unload

            Assert.Equal("Ranger", Saved("Name"));
            Assert.Equal(LobbyTutorialPhase.WaitingForGamePhaseCompletion, TutorialFlowManager.CurrentTutorialLobbyPhase);
            Assert.Equal(ClientStateType.Tutorial, GameManager.ClientState);
        }

        // I51, the first game phase: a new player's login goes to the tutorial round, whose host runs the tutorial
        // states on the tutorial's segment: the narrator's popups (tapped through), the soldier and the training monster
        // spawned at their spawn points, the joystick step (the soldier walks left past the waypoint), the main ability
        // step (walking on at the monster, its shots take it to half its life), the secondary ability step (until the
        // monster dies: the debug panel's kill stands in for the grenade's throw) and the closing popup, which saves
        // the phase on the meta server and goes back to the preloader, whose login (the phase saved) opens the lobby's
        // first tutorial phase.
        // I53, that phase: the tutorial chest the phase's save gave is pointed at: its unlock begins, then the chest
        // (tapped again) is opened with gems and its cards shown; the phase is saved and the next one points at the
        // armory, the ability and its upgrade, which is saved on the meta server with the upgrade phase.
        [Fact]
        public void TheFirstGamePhaseTrainsTheSoldierThenTheFirstLobbyPhaseOpensItsChestAndUpgrades()
        {
            StaticConfigurationManager.SharedConfiguration.DebugMode = true;
            try
            {
                Launch(tutorialEnabled: true);
                RunUntil(InStep<GamePhaseWelcomeToGamePopupStep>, "the welcome popup");
                EngineLoop.DeltaTime = 0.25f; // the round's frames a quarter second, as the round tests run them
                RunUntil(() => Tap() && InStep<GamePhaseSpawnSoldierAndMonster>(), "the soldier and the monster");
                RunUntil(InStep<GamePhaseIntroduceJoystickAndMoveToWaypointStep>, "the joystick step");

                var soldier = PlayerControllerClient.Me.Unit;
                var monster = UnitManager.MonsterUnits.Single();
                Assert.Equal(UnitType.DummyMonster, monster.Type);
                var left = new PlayerInputCommandInput(270, short.MaxValue);
                RunUntil(() => Input(soldier, left) && InStep<GamePhaseIntroduceMainAbilityAndDamageMonsterStep>(), "the waypoint");
                Assert.True(soldier.transform.position.x < 0f && monster.transform.position.x < soldier.transform.position.x);
                left.IsFire1 = true; // on toward the monster, firing
                RunUntil(() => Input(soldier, left) && InStep<GamePhaseIntroduceSecondaryAbilityAndKillMonsterStep>(), "half the monster's life");
                Assert.True(monster.Damageable.LifeRatio <= 0.5f && monster.Damageable.IsAlive);

                PlayerControllerClient.Me.OwningProxy.CallCmdForceKillMonsters();
                RunUntil(InStep<GamePhaseCompletedFirstPhasePopupStep>, "the completed phase popup");
                RunUntil(() => Tap() && Saved("TutorialGamePhase") == "1", "the saved phase");
                RunUntil(() => PlayerStart.IsLoaded(Scenes.Preloader), "the preloader");
                RunUntil(InStep<LobbyPhaseTutorialChestPointerStep>, "the lobby's first tutorial phase");
            }
            finally
            {
                StaticConfigurationManager.SharedConfiguration.DebugMode = false;
            }

            var chest = MonoSingleton<ArmyChestButtonRow>.instance[0];
            Field<Button>(chest, "_chestButton").onClick.Invoke();
            RunUntil(InStep<LobbyPhaseBeginUnlockTutorialChestPopupStep>, "the begin unlock step");
            PressConfirm();
            RunUntil(() => chest.IsBeingUnlocked && InStep<LobbyPhaseTutorialChestPointerStep>(), "the chest unlocking");
            Field<Button>(chest, "_chestButton").onClick.Invoke();
            RunUntil(InStep<LobbyPhaseUnlockTutorialChestWithGemsPopupStep>, "the unlock with gems step");
            PressConfirm();
            RunUntil(InStep<LobbyPhaseTutorialChestUnlockingStep>, "the chest opening step");
            var opening = MonoSingleton<ChestUnlockUi>.instance;
            RunUntil(() => { opening.OnClick(); return InStep<LobbyPhaseMetaArmoryPointerStep>(); }, "the armory pointer step");
            Assert.Equal("1", Saved("TutorialLobbyPhase"));
            Assert.Empty(MetaServer.GetPlayer(SystemInfo.deviceUniqueIdentifier)["Chests"]);

            MonoSingleton<MetaTopBarUIManager>.instance.transform.Find(MetaScreenType.Armory + "Button").GetComponent<Button>().onClick.Invoke();
            RunUntil(InStep<LobbyPhaseSelectUpgradeableAbilityPointerStep>, "the select ability step");
            var armory = MonoSingleton<ArmoryUiManager>.instance;
            armory.MainAbilityDisplay.OnClickedChange();
            RunUntil(InStep<LobbyPhasePerformUpgradeAbilityPointerStep>, "the perform upgrade step");
            armory.ArmoryAbilityButtonRow.GetComponentsInChildren<ArmoryAbilityButton>().First(b => b.name.EndsWith("(Clone)")).OnUpgradeClicked();
            RunUntil(InStep<Tutorial.Phases.Lobby_Phase_1.LobbyPhaseUpgradeAbilityPopupStep>, "the upgrade popup step");
            UpgradeAbilityPopup.Instance.Upgrade();
            RunUntil(() => Saved("TutorialLobbyPhase") == "2", "the saved upgrade phase");

            var player = MetaServer.GetPlayer(SystemInfo.deviceUniqueIdentifier);
            Assert.Equal(2, (int)player["Items"].Single(i => (string)i["Id"] == "M16")["Level"]);
        }

        // I52, the third game phase (defend the city): a player back from the first round with a rare soldier ability
        // (here a spare RailGun) presses Battle; the tutorial round of the third segment spawns the dummy monster and shows
        // the unit selection, where the steps point at the soldier, its main ability display and the epic ability, whose
        // equipping is saved on the meta server, then at SELECT, which spawns the soldier with it for the mini-map step.
        // The soldier walks left to the waypoint; the monster's tutorial tree walks it over the next points, then comes at
        // the soldier, whose death (the dummy has no abilities to strike with: the test kills it) ends the attack; the
        // soldier respawns to defend the hero buildings, the monster's health guard is lifted and the RailGun's shots kill
        // it, which saves the phase and ends the round, whose restart begins the next phase.
        [Fact]
        public void TheDefendTheCityPhaseIsPlayedWithTheEpicAbilityAndSaved()
        {
            MetaServer.StartingSpareItems = new[] { "RailGun" };
            IntoTheNextTutorialRound(GameTutorialPhase.PlaySoldier);
            RunUntil(InStep<GamePhaseDefendCitySelectEpicAbilityDisplay>, "the epic ability display step");
            Assert.Equal(UnitType.DummyMonster, UnitManager.MonsterUnits.Single().Type);

            var armory = MonoSingleton<ArmoryUiManager>.instance;
            armory.MainAbilityDisplay.OnClickedChange();
            RunUntil(InStep<GamePhaseDefendCitySelectEpicAbility>, "the select epic ability step");
            armory.ArmoryAbilityButtonRow.GetBaseArmoryButton(AbilityType.RailGun).OnClicked();
            RunUntil(InStep<GamePhaseDefendCitySelectUnit>, "the select unit step");
            RunUntil(() => (string)MetaServer.GetPlayer(SystemInfo.deviceUniqueIdentifier)["EquippedItems"]
                .Single(u => (string)u["UnitType"] == "Soldier")["Abilities"][0] == "RailGun", "the saved equipment");

            Field<Button>(armory, "_bigButton").onClick.Invoke();
            RunUntil(InStep<GamePhaseDefendCityIntroduceMiniMapAndMoveToWaypoint>, "the mini-map step");
            var soldier = PlayerControllerClient.Me.Unit;
            Assert.Equal(UnitType.Soldier, soldier.Type);
            Assert.NotNull(soldier.Abilities.GetAbilityByType(AbilityType.RailGun));
            Assert.False(armory.IsVisible);

            var left = new PlayerInputCommandInput(270, short.MaxValue);
            RunUntil(() => Input(soldier, left) && InStep<GamePhaseDefendCitySpectateMonster>(), "the waypoint");
            var monster = UnitManager.MonsterUnits.Single();
            RunUntil(InStep<GamePhaseDefendCityMonsterKillsPlayer>, "the monster's walk over its points");
            RunUntil(() => Vector3.Distance(monster.transform.position, soldier.transform.position) <= 3.5f, "the monster at the soldier");
            soldier.Damageable.Kill(); // stands in for the monster's blows: the dummy has no abilities
            RunUntil(() => InStep<GamePhaseDefendCityDestroyMonsterAttackingHeroBuildings>() && PlayerControllerClient.Me.Unit != soldier
                && PlayerControllerClient.Me.Unit.Damageable.IsInvulnerable, "the respawned soldier defending the hero buildings");
            var defender = PlayerControllerClient.Me.Unit;
            EngineLoop.Frame(); // its weapon's start
            RunUntil(() => Input(defender, new PlayerInputCommandInput(short.MaxValue, (monster.transform.position - defender.transform.position).AsShortAngle()) { IsFire1 = true })
                && Saved("TutorialGamePhase") == "3", "the monster shot down and the saved phase");
            RunUntil(InStep<GamePhasePlayMonsterInitialize>, "the next phase's round");
        }

        // I52, the fourth game phase (play the monster): after the city's defence the next tutorial round (the fourth
        // segment) makes the player a Bruiser, whose first step waits out its spawn lock. The monster walks right past the
        // waypoint, swipes down the buildings there, burns the army the next step spawns with its flame breath (the step's
        // ability), swipes the helicopter down, then turns and swipes down the city's last building: the monsters' win
        // saves the phase, and then the game phases as done, which goes back to the preloader, whose login opens the
        // lobby's last tutorial phase.
        [Fact]
        public void ThePlayTheMonsterPhaseIsWonAndSavedThenTheLastLobbyPhaseEndsTheTutorial()
        {
            IntoTheNextTutorialRound(GameTutorialPhase.DefendCity);
            RunUntil(InStep<GamePhasePlayMonsterInitialize>, "the play the monster phase");
            RunUntil(() => PlayerControllerClient.Me.Unit != null, "the player's unit");
            var monster = PlayerControllerClient.Me.Unit;
            Assert.Equal(UnitType.Bruiser, monster.Type);
            Assert.Equal(GameTutorialPhase.PlayMonster, TutorialFlowManager.CurrentTutorialGamePhase);

            var swipe = new PlayerInputCommandInput(short.MaxValue, short.MaxValue) { IsFire1 = true };
            var flame = new PlayerInputCommandInput(short.MaxValue, short.MaxValue) { IsFire2 = true };
            RunUntil(InStep<GamePhasePlayMonsterReachWaypoint>, "the waypoint step");
            RunUntil(() => Input(monster, new PlayerInputCommandInput(90, short.MaxValue)) && InStep<GamePhasePlayMonsterDestroyBuildings>(), "the waypoint");
            RunUntil(() => Input(monster, swipe) && InStep<GamePhasePlayMonsterDestroyArmyUsingAbility>(), "the buildings down");
            RunUntil(() => Input(monster, flame) && InStep<GamePhasePlayMonsterDestroyHelicopter>(), "the army burnt");
            RunUntil(() => Input(monster, swipe) && !InStep<GamePhasePlayMonsterDestroyHelicopter>(), "the helicopter down");
            Assert.Equal(1, Object.FindObjectsOfType<Building>().Count(b => b.DestructionValueType == DestructionValueType.Normal && b.Damageable.IsAlive));

            var saves = MetaServer.ReceivedPaths.Count(path => path == "v1/update_tutorial_phase");
            for (var tick = 0; tick < 5; tick++)
                Input(monster, new PlayerInputCommandInput(270, short.MaxValue)); // turns to the last building, behind it
            RunUntil(() => Input(monster, swipe) && Saved("TutorialGamePhase") == Completed.ToString(), "the monsters' win and the saved phase");
            Assert.Equal(UnitMetaType.Monster, GameObjectiveManager.LastSideWon);
            RunUntil(() => MetaServer.ReceivedPaths.Count(path => path == "v1/update_tutorial_phase") == saves + 2, "the game phases saved as done");
            Assert.Equal(GameTutorialPhase.Completed, TutorialFlowManager.CurrentTutorialGamePhase);

            // Back in the lobby, the last lobby phase shows the completion popup and the closing narrator popup, then
            // saves the lobby phases as done, which ends the tutorial: the regular game, Battle on, no tutorial scene.
            RunUntil(() => PlayerStart.IsLoaded(Scenes.Preloader), "the preloader");
            RunUntil(InStep<LobbyPhaseTutorialCompletionPopup>, "the completion popup step");
            Assert.False(PlayButton.interactable);
            RunUntil(() => MonoSingleton<TutorialCompletionPopup>.instance != null, "the completion popup");
            MonoSingleton<TutorialCompletionPopup>.instance.Close();
            RunUntil(() => GameManager.ClientState == ClientStateType.Regular, "the end of the tutorial");
            EngineLoop.RunFrames(3);

            Assert.Equal(Completed.ToString(), Saved("TutorialLobbyPhase"));
            Assert.Equal(Completed.ToString(), Saved("TutorialGamePhase"));
            Assert.False(PlayerStart.IsLoaded(MetaScenes.Tutorial));
            Assert.True(PlayButton.interactable);
        }

        // A player with the given game phases done comes back, sets the name and presses Battle: the next tutorial round.
        private void IntoTheNextTutorialRound(GameTutorialPhase saved)
        {
            LaunchIntoTheLobby(LobbyTutorialPhase.WaitingForGamePhaseCompletion, (int)saved);
            RunUntil(InStep<LobbyPhaseSetName>, "the set name step");
            var nameCanvas = MonoSingleton<LobbyUiManager>.instance.EnterNameCanvas;
            Field<InputField>(nameCanvas, "_nameInputField").text = "Ranger";
            nameCanvas.OnClickedSaveName();
            RunUntil(InStep<LobbyPhaseClickBattle>, "the click Battle step");
            PlayButton.onClick.Invoke();
            EngineLoop.DeltaTime = 0.25f;
        }

        // A tap on the screen (what the narrator's popups wait for).
        private static bool Tap()
        {
            UnityEngine.Input.SetMouseButton(0, true);
            EngineLoop.Frame();
            UnityEngine.Input.SetMouseButton(0, false);
            return true;
        }

        // The player's input for this frame, as the host's unit takes it.
        private static bool Input(BaseUnit unit, PlayerInputCommandInput input)
        {
            unit.HandleInput(input, true);
            return true;
        }

        // Saving a phase while the meta server is down shows the tutorial error popup, whose OK goes back to the
        // preloader, which logs in again (the phase stays as it was saved).
        [Fact]
        public void APhaseThatCannotBeSavedShowsTheErrorPopupAndRestarts()
        {
            LaunchIntoTheLobby(LobbyTutorialPhase.UnlockTutorialChest, (int)GameTutorialPhase.PlaySoldier);
            RunUntil(InStep<LobbyPhaseMetaArmoryPointerStep>, "the upgrade phase");
            MetaServer.Stop();

            Flow.CompleteCurrentLobbyPhase();
            RunUntil(() => ShownPopup == "TutorialCompletionError", "the error popup");
            Assert.False(PlayButton.interactable);
            MetaServer.Start(MetaServer.Port);
            PressConfirm();
            RunUntil(() => PlayerStart.IsLoaded(Scenes.Preloader), "the preloader");
            RunUntil(PlayerStart.IsLobbyUp, "the lobby again");

            Assert.Equal("1", Saved("TutorialLobbyPhase"));
        }

        private static T Field<T>(object target, string field) =>
            (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }
}
