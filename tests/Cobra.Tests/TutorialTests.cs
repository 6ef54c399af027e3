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
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Cobra.Tests
{
    // The tutorial's flow from the login, its lobby phases (run by the tutorial controller's state
    // machine) and the progress it saves on the meta server. The game phases run in a tutorial round.
    public class TutorialTests : LaunchTest
    {
        private const int Completed = 999;

        // The steps' hand pointers that found no element (TutorialUiPointers warns of each).
        private readonly System.Collections.Generic.List<string> _pointersWithoutElement = new System.Collections.Generic.List<string>();

        public TutorialTests()
        {
            Application.logMessageReceived += (message, stack, type) => { if (message.StartsWith("Unable to ActivateUiPointer")) _pointersWithoutElement.Add(message); };
        }

        private static bool InStep<T>() where T : TutorialStepBehaviour => TutorialStepBehaviour.Instance is T;

        private static Button PlayButton => Field<Button>(MonoSingleton<LobbyUI>.instance, "_playButton");

        private string Saved(string phase) => (string)MetaServer.GetPlayer(SystemInfo.deviceUniqueIdentifier)[phase];

        // The first game phase: a new player's login goes to the tutorial round, whose host runs the tutorial
        // states on the tutorial's segment (PlayTheFirstGamePhase); the closing popup saves the phase on the meta server.
        // The login after it resumes the tutorial in the lobby, where the tutorial chest the phase's save
        // gave is opened and an ability upgraded (PlayTheFirstLobbyPhase): the chest gone, the upgrade saved.
        [Fact]
        public void TheFirstGamePhaseTrainsTheSoldierThenTheFirstLobbyPhaseOpensItsChestAndUpgrades()
        {
            PlayTheFirstGamePhase();
            PlayTheFirstLobbyPhase();
            var player = MetaServer.GetPlayer(SystemInfo.deviceUniqueIdentifier);
            Assert.Empty(player["Chests"]);
            Assert.Equal(2, (int)player["Items"].Single(i => (string)i["Id"] == "M16")["Level"]);
        }

        // After the upgrade phase, the next lobby phase asks for a name, points at Battle and saves itself when
        // Battle is pressed, which starts the next tutorial round.
        // The third game phase (defend the city), as a new player with a rare soldier ability (the stand-in's new
        // player holds a spare RailGun): the tutorial round of the third segment spawns the dummy monster and shows the
        // unit selection, where the steps point at the soldier, its main ability display and the epic ability, whose
        // equipping is saved on the meta server, then at SELECT, which spawns the soldier with it (PlayTheDefendTheCityPhase).
        [Fact]
        public void TheDefendTheCityPhaseIsPlayedWithTheEpicAbilityAndSaved()
        {
            MetaServer.StartingSpareItems = new[] { "RailGun" };
            PlayTheFirstGamePhase();
            PlayTheFirstLobbyPhase();
            PlayTheSecondLobbyPhase();
            Assert.Equal("Ranger", Saved("Name"));
            Assert.Equal(LobbyTutorialPhase.WaitingForGamePhaseCompletion, TutorialFlowManager.CurrentTutorialLobbyPhase);
            Assert.Equal(ClientStateType.Tutorial, GameManager.ClientState);

            RunUntil(InStep<GamePhaseDefendCitySelectEpicAbilityDisplay>, "the epic ability display step");
            var armory = MonoSingleton<ArmoryUiManager>.instance;
            armory.MainAbilityDisplay.GetComponent<Button>().onClick.Invoke();
            RunUntil(InStep<GamePhaseDefendCitySelectEpicAbility>, "the select epic ability step");
            armory.ArmoryAbilityButtonRow.GetBaseArmoryButton(AbilityType.RailGun).GetComponent<Button>().onClick.Invoke();
            RunUntil(() => (string)MetaServer.GetPlayer(SystemInfo.deviceUniqueIdentifier)["EquippedItems"]
                .Single(u => (string)u["UnitType"] == "Soldier")["Abilities"][0] == "RailGun", "the saved equipment");
            PlayTheDefendTheCityPhase();
        }

        // The fourth game phase (play the monster), and the end of the tutorial, as a brand-new player plays it all:
        // after the city's defence (without an epic ability) the next tutorial round (the fourth segment) makes the
        // player a Bruiser, whose first step waits out its spawn lock. The monster walks right past the waypoint, swipes
        // down the buildings there, burns the army the next step spawns with its flame breath (the step's ability),
        // swipes the helicopter down, then turns and swipes down the city's last building: the monsters' win saves the
        // phase, and then the game phases as done, which goes back to the preloader, whose login opens the lobby's last
        // tutorial phase.
        [Fact]
        public void ThePlayTheMonsterPhaseIsWonAndSavedThenTheLastLobbyPhaseEndsTheTutorial()
        {
            PlayTheFirstGamePhase();
            PlayTheFirstLobbyPhase();
            PlayTheSecondLobbyPhase();
            PlayTheDefendTheCityPhase();
            RunUntil(InStep<GamePhasePlayMonsterInitialize>, "the play the monster phase");
            RunUntil(() => PlayerControllerClient.Me.Unit != null, "the player's unit");
            var monster = PlayerControllerClient.Me.Unit;
            Assert.Equal(UnitType.Bruiser, monster.Type);
            Assert.Equal(GameTutorialPhase.PlayMonster, TutorialFlowManager.CurrentTutorialGamePhase);

            RunUntil(InStep<GamePhasePlayMonsterReachWaypoint>, "the waypoint step");
            Stick(Vector2.right);
            RunUntil(InStep<GamePhasePlayMonsterDestroyBuildings>, "the waypoint");
            Stick(Vector2.zero);
            Hold(0, true); // the swipe
            RunUntil(InStep<GamePhasePlayMonsterDestroyArmyUsingAbility>, "the buildings down");
            Hold(0, false);
            Hold(1, true); // the flame breath
            RunUntil(InStep<GamePhasePlayMonsterDestroyHelicopter>, "the army burnt");
            Hold(1, false);
            Hold(0, true);
            RunUntil(() => !InStep<GamePhasePlayMonsterDestroyHelicopter>(), "the helicopter down");
            Hold(0, false);
            Assert.Equal(1, Object.FindObjectsOfType<Building>().Count(b => b.DestructionValueType == DestructionValueType.Normal && b.Damageable.IsAlive));

            var saves = MetaServer.ReceivedPaths.Count(path => path == "v1/update_tutorial_phase");
            Stick(Vector2.left); // turns to the last building, behind it
            EngineLoop.RunFrames(5);
            Stick(Vector2.zero);
            Hold(0, true);
            RunUntil(() => Saved("TutorialGamePhase") == Completed.ToString(), "the monsters' win and the saved phase");
            Hold(0, false);
            Assert.Equal(UnitMetaType.Monster, GameObjectiveManager.LastSideWon);
            RunUntil(() => MetaServer.ReceivedPaths.Count(path => path == "v1/update_tutorial_phase") == saves + 2, "the game phases saved as done");
            Assert.Equal(GameTutorialPhase.Completed, TutorialFlowManager.CurrentTutorialGamePhase);

            // Back in the lobby, the last lobby phase shows the completion popup and the closing narrator popup, then
            // saves the lobby phases as done, which ends the tutorial: the regular game, Battle on, no tutorial scene.
            RunUntil(() => PlayerStart.IsLoaded(Scenes.Preloader), "the preloader");
            RunUntil(InStep<LobbyPhaseTutorialCompletionPopup>, "the completion popup step");
            Assert.False(PlayButton.interactable);
            RunUntil(() => MonoSingleton<TutorialCompletionPopup>.instance != null, "the completion popup");
            var pointer = Field<RectTransform>(MonoSingleton<TutorialUiPointers>.instance, "_handpointerContainer");
            RunUntil(() => pointer.parent == MonoSingleton<TutorialCompletionPopup>.instance.transform.Find("CloseButton"), "the hand pointer on the popup's button");
            PressButton(MonoSingleton<TutorialCompletionPopup>.instance, "CloseButton");
            RunUntil(() => GameManager.ClientState == ClientStateType.Regular, "the end of the tutorial");
            EngineLoop.RunFrames(3);

            Assert.Equal(Completed.ToString(), Saved("TutorialLobbyPhase"));
            Assert.Equal(Completed.ToString(), Saved("TutorialGamePhase"));
            Assert.False(PlayerStart.IsLoaded(MetaScenes.Tutorial));
            Assert.True(PlayButton.interactable);
            Assert.Empty(_pointersWithoutElement);
        }

        // A new player's first tutorial round, played through the round's controls: the narrator's popups tapped
        // through, the joystick pushed left to the waypoint, the main ability's button held (walking on at the monster)
        // until the monster is at half its life, then the grenade's button and a tap on the monster (the step's hand
        // pointer following it on screen) until it dies: the closing popup.
        private void PlayTheFirstGamePhase()
        {
            Launch(tutorialEnabled: true);
            RunUntil(InStep<GamePhaseWelcomeToGamePopupStep>, "the welcome popup");
            EngineLoop.DeltaTime = 0.25f; // the round's frames a quarter second, as the round tests run them
            var popups = MonoSingleton<TutorialPopups>.instance;
            var narrator = Field<NarratorPopupController>(popups, "_narratorPopupController");
            RunUntil(() => narrator.IsPopupVisible, "the welcome popup shown");
            RunUntil(() => Tap() && InStep<GamePhaseSpawnSoldierAndMonster>(), "the soldier and the monster");
            Assert.False(Field<Image>(popups, "_backgroundBlockerImage").enabled); // the touch the last popup's step waits for closed it
            RunUntil(() => !narrator.IsPopupVisible, "the narrator popup closed");
            RunUntil(InStep<GamePhaseIntroduceJoystickAndMoveToWaypointStep>, "the joystick step");
            // The idle state's client enter hid the fire controls and the return to the lobby (later steps show them);
            // the step's hand pointer is on the joystick.
            var controls = MonoSingleton<ControlManager>.instance;
            Assert.False(Field<GameObject>(controls, "_fireControls").activeSelf);
            Assert.False(Field<GameObject>(MonoSingleton<GameUIManager>.instance, "_returnToLobbyButtonContainer").activeSelf);
            Assert.Equal(controls.MovementJoystick.transform, Field<RectTransform>(MonoSingleton<TutorialUiPointers>.instance, "_handpointerContainer").parent);

            var soldier = PlayerControllerClient.Me.Unit;
            var monster = UnitManager.MonsterUnits.Single();
            Assert.Equal(UnitType.DummyMonster, monster.Type);
            Stick(Vector2.left);
            RunUntil(InStep<GamePhaseIntroduceMainAbilityAndDamageMonsterStep>, "the waypoint");
            Assert.True(soldier.transform.position.x < 0f && monster.transform.position.x < soldier.transform.position.x);
            Hold(0, true); // on toward the monster, firing
            RunUntil(InStep<GamePhaseIntroduceSecondaryAbilityAndKillMonsterStep>, "half the monster's life");
            Hold(0, false);
            Stick(Vector2.zero);
            Assert.True(monster.Damageable.LifeRatio <= 0.5f && monster.Damageable.IsAlive);

            Grenade();
            var pointer = Field<RectTransform>(MonoSingleton<TutorialUiPointers>.instance, "_handpointerContainer");
            Assert.True(Vector2.Distance(Camera.main.WorldToScreenPoint(monster.transform.position), pointer.position) < 5f, "the hand pointer on the monster");
            RunUntil(() =>
            {
                UnityEngine.Input.SetMousePosition(Camera.main.WorldToScreenPoint(monster.transform.position));
                return Tap() && (InStep<GamePhaseCompletedFirstPhasePopupStep>() || !Grenade());
            }, "the monster killed by grenades");
        }

        // The first round's closing popup tapped, which saves the phase and goes back to the preloader, whose login
        // resumes the tutorial in the lobby (no tutorial round) with its first phase: the tutorial chest
        // unlocked, opened with gems and its cards shown, then the armory's upgrade of the soldier's main ability, saved
        // with the upgrade phase (Battle off meanwhile).
        private void PlayTheFirstLobbyPhase()
        {
            RunUntil(() => Tap() && Saved("TutorialGamePhase") == "1", "the saved phase");
            RunUntil(() => PlayerStart.IsLoaded(Scenes.Preloader), "the preloader");
            RunUntil(InStep<LobbyPhaseTutorialChestPointerStep>, "the lobby's first tutorial phase");
            Assert.Equal(ClientStateType.Tutorial, GameManager.ClientState);
            Assert.False(PlayerStart.IsLoaded(Scenes.Game));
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
            RunUntil(() => { Field<GameObject>(opening, "_fullscreenButton").GetComponent<Button>().onClick.Invoke(); return InStep<LobbyPhaseMetaArmoryPointerStep>(); }, "the armory pointer step");
            Assert.Equal("1", Saved("TutorialLobbyPhase"));
            Assert.False(PlayButton.interactable);

            MonoSingleton<MetaTopBarUIManager>.instance.transform.Find(MetaScreenType.Armory + "Button").GetComponent<Button>().onClick.Invoke();
            RunUntil(InStep<LobbyPhaseSelectUpgradeableAbilityPointerStep>, "the select ability step");
            var armory = MonoSingleton<ArmoryUiManager>.instance;
            armory.MainAbilityDisplay.GetComponent<Button>().onClick.Invoke();
            RunUntil(InStep<LobbyPhasePerformUpgradeAbilityPointerStep>, "the perform upgrade step");
            var upgrade = armory.ArmoryAbilityButtonRow.GetComponentsInChildren<ArmoryAbilityButton>().First(b => b.name.EndsWith("(Clone)"));
            Field<Button>(upgrade, "_upgradeButton").onClick.Invoke();
            RunUntil(InStep<Tutorial.Phases.Lobby_Phase_1.LobbyPhaseUpgradeAbilityPopupStep>, "the upgrade popup step");
            PressButton(UpgradeAbilityPopup.Instance, "UpgradeButton");
            RunUntil(() => Saved("TutorialLobbyPhase") == "2", "the saved upgrade phase");
        }

        // The upgrade's screen tapped away, which starts the lobby's next tutorial phase: back to the lobby's screen, the
        // name set, then Battle (on again), which saves the phase and starts the next tutorial round.
        private void PlayTheSecondLobbyPhase()
        {
            RunUntil(() => { UpgradedScreen.instance.GetComponent<Button>().onClick.Invoke(); return InStep<LobbyPhaseReturnToLobbyScreen>(); }, "the return to the lobby step");
            MonoSingleton<MetaTopBarUIManager>.instance.transform.Find(MetaScreenType.Lobby + "Button").GetComponent<Button>().onClick.Invoke();
            RunUntil(InStep<LobbyPhaseSetName>, "the set name step");
            Assert.True(PlayButton.interactable);
            var nameCanvas = MonoSingleton<LobbyUiManager>.instance.EnterNameCanvas;
            Field<InputField>(nameCanvas, "_nameInputField").text = "Ranger";
            Field<Button>(nameCanvas, "_confirmButton").onClick.Invoke();
            RunUntil(InStep<LobbyPhaseClickBattle>, "the click Battle step");
            PlayButton.onClick.Invoke();
            RunUntil(() => Saved("TutorialLobbyPhase") == "998" && PlayerStart.IsLoaded(Scenes.Game) && !PlayerStart.IsLoaded(Scenes.Lobby), "the saved phase and the round");
            EngineLoop.RunFrames(2); // the game's scene loading ends a frame after its last unload
            EngineLoop.DeltaTime = 0.25f;
        }

        // The defend-the-city round from its unit selection on: SELECT spawns the soldier for the mini-map step, which
        // walks left to the waypoint; the monster's tutorial tree walks it over the next points, then comes at the
        // soldier and, raging (its inferno rage), swipes it dead; the soldier respawns to defend the hero buildings,
        // the monster's health guard is lifted and the soldier's shots kill it, which saves the phase and ends the
        // round, whose restart begins the next phase.
        private void PlayTheDefendTheCityPhase()
        {
            RunUntil(InStep<GamePhaseDefendCitySelectUnit>, "the select unit step");
            Assert.Equal(UnitType.DummyMonster, UnitManager.MonsterUnits.Single().Type);
            var armory = MonoSingleton<ArmoryUiManager>.instance;
            Field<Button>(armory, "_bigButton").onClick.Invoke();
            RunUntil(InStep<GamePhaseDefendCityIntroduceMiniMapAndMoveToWaypoint>, "the mini-map step");
            var soldier = PlayerControllerClient.Me.Unit;
            Assert.Equal(UnitType.Soldier, soldier.Type);
            Assert.False(armory.IsVisible);

            Stick(Vector2.left);
            RunUntil(InStep<GamePhaseDefendCitySpectateMonster>, "the waypoint");
            Stick(Vector2.zero);
            var monster = UnitManager.MonsterUnits.Single();
            RunUntil(InStep<GamePhaseDefendCityMonsterKillsPlayer>, "the monster's walk over its points");
            RunUntil(() => monster.TemporalStatModifiers.GetTemporalStatModifierCurrentValue(TemporalStatModifierType.DamageDone) > 1f, "the monster's inferno rage");
            RunUntil(() => InStep<GamePhaseDefendCityDestroyMonsterAttackingHeroBuildings>() && PlayerControllerClient.Me.Unit != soldier
                && PlayerControllerClient.Me.Unit.Damageable.IsInvulnerable, "the respawned soldier defending the hero buildings");
            Assert.False(soldier.Damageable.IsAlive);
            var defender = PlayerControllerClient.Me.Unit;
            Hold(0, true); // firing, walking up to the monster until it is in reach
            RunUntil(() =>
            {
                var toMonster = monster.transform.position - defender.transform.position;
                var blocked = Physics.Raycast(defender.transform.position + Vector3.up, toMonster, out var hit, toMonster.magnitude)
                    && hit.collider.GetComponentInParent<BaseUnit>() != monster; // a hero building between them: around it
                var way = blocked ? Vector3.Cross(Vector3.up, toMonster) : toMonster;
                var aimed = Vector3.Angle(defender.transform.forward, toMonster) < 5f;
                Stick(blocked || toMonster.magnitude > 6f || !aimed ? new Vector2(way.x, way.z).normalized : Vector2.zero);
                return Saved("TutorialGamePhase") == "3";
            }, "the monster shot down and the saved phase");
            Hold(0, false);
            Stick(Vector2.zero);
            Assert.False(monster.Damageable.IsAlive);
            RunUntil(InStep<GamePhasePlayMonsterInitialize>, "the next phase's round");
        }

        // Presses the grenade's button (and lets it go): the grenade waits for a tap.
        private static bool Grenade()
        {
            Hold(1, true);
            EngineLoop.Frame();
            Hold(1, false);
            EngineLoop.Frame();
            return true;
        }

        // A tap on the screen (what the narrator's popups wait for).
        private static bool Tap()
        {
            UnityEngine.Input.SetMouseButton(0, true);
            EngineLoop.Frame();
            UnityEngine.Input.SetMouseButton(0, false);
            return true;
        }

        // Saving a phase while the meta server is down shows the tutorial error popup, whose OK goes back to the
        // preloader, which logs in again: the new player's phase is as it was saved, so the first round starts again.
        [Fact]
        public void APhaseThatCannotBeSavedShowsTheErrorPopupAndRestarts()
        {
            PlayTheFirstGamePhase();
            MetaServer.Stop();
            RunUntil(() => Tap() && ShownPopup == "TutorialCompletionError", "the error popup");
            MetaServer.Start(MetaServer.Port);
            PressConfirm();
            RunUntil(() => PlayerStart.IsLoaded(Scenes.Preloader), "the preloader");
            RunUntil(InStep<GamePhaseWelcomeToGamePopupStep>, "the first round again");

            Assert.Equal("0", Saved("TutorialGamePhase"));
        }

        private static T Field<T>(object target, string field) =>
            (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }
}
