using System;
using System.Reflection;
using Assets.Scripts.Data;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Units;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using Types;
using MideRel.Utils;
using StateMachine.Base;
using UnityEngine.SceneManagement;
using AnalyticsService;
using MetaServer;
using SqsService;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Cobra.Tests
{
    // Base of the tests that launch the game as the Player does (PlayerStart): a fresh meta server stand-in, the
    // settings pointed at it, the scenes of the build and the preloader booted on a phone. The stand-in keeps one
    // address for the whole run, as the game reads its endpoint once.
    public abstract class LaunchTest : EngineTest, IDisposable
    {
        private static int s_port;
        private static int s_seed;

        protected readonly MetaServerStandIn MetaServer = new MetaServerStandIn(++s_seed);

        // The analytics service and SQS: one of each for the whole run (the game keeps their addresses once read).
        protected static readonly AnalyticsStandIn Analytics = new AnalyticsStandIn().Start();
        protected static readonly SqsStandIn Sqs = new SqsStandIn().Start();

        protected LaunchTest()
        {
            MetaServer.Start(s_port);
            s_port = MetaServer.Port;
        }

        public void Dispose()
        {
            MetaServer.Stop();
        }

        protected void Launch(bool tutorialEnabled = false)
        {
            Configure(tutorialEnabled);
            PlayerStart.Boot();
        }

        // The settings of every launch, as the Player sets them: the meta server stand-in, and analytics and SQS (whose
        // records start empty).
        protected void Configure(bool tutorialEnabled = false)
        {
            EngineLoop.Platform = RuntimePlatform.Android; // the phone the Player boots
            PlayerStart.Configure(MetaServer, tutorialEnabled);
            PlayerStart.ConfigureServices(Analytics, Sqs);
            Analytics.Clear();
            Sqs.Clear();
        }

        // What -t Host does: a fresh device (no meta login yet), the Game scene, then the host. With the lobby's screens:
        // the scenes a round entered from the lobby has (below).
        protected void StartHost(bool withLobbysScreens = false)
        {
            LoadGameScene(withLobbysScreens);
            WelrenexNetworkManager.Instance.Host();
        }

        protected void LoadGameScene(bool withLobbysScreens = false)
        {
            Configure();
            // What PreloaderFlow.Awake does before it loads the Game scene under -t.
            GameManager.ClientState = ClientStateType.Regular;
            JBMonoHelper.HelperGameObject.StartCoroutine(DynamicAbilityMetadataManager.InitData());
            EngineLoop.DeltaTime = 0.25f;
            PlayerScenes.Register();
            if (withLobbysScreens)
            {
                // What the lobby loads for a round (Scenes.LoadScene: the popups, the score screen, the round), and the
                // top bar the preloader loaded.
                Scenes.LoadScene(CobraSceneType.Game);
                RunUntil(() => SceneManager.GetActiveScene().buildIndex == Scenes.Game, "the game's scenes");
                SceneUtil.TryLoadSceneAdditive(Scenes.Type.TouchTrap, false);
            }
            else
                SceneManager.LoadScene(Scenes.Game);
            EngineLoop.Frame();
            if (!SpawnLocks)
                foreach (var field in new[] { "_monsterSpawnInputLockTime", "_armyUnitSpawnDelay", "_armySpawnInvulnerabilityTime" })
                    SetField(GlobalConfigManager.instance, field, 0);
        }

        // Whether the round keeps the game's spawn locks (GlobalConfigManager's: a monster's input locked 9.5 s, an army
        // unit's 2 s, then shielded 3 s). The round tests set them to 0 in the scene, as only the spawn tests wait them out.
        protected bool SpawnLocks;

        // What the armory's unit selection does when the host's player picks a unit with its equipped items; returns
        // the unit the server spawns for it.
        protected static BaseUnit PlayAs(UnitType type)
        {
            RunUntil(() => CobraStateMachine.Instance.GameState == GameStateType.UnitSelection && PlayerControllerClient.Me.UnitSelectionControllerClient.IsShowingUnitSelection, "the unit selection");
            PlayerControllerClient.Me.UnitSelectionControllerClient.SelectUnit(type, PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(type));
            RunUntil(() => PlayerControllerClient.Me.Unit != null, "the player's unit");
            return PlayerControllerClient.Me.Unit;
        }

        protected static void RunUntil(Func<bool> done, string what)
        {
            Assert.True(PlayerStart.RunUntil(done, 1000), "Not reached: " + what);
        }

        // The name of the basic text popup on screen, if one is.
        protected static string ShownPopup
        {
            get
            {
                var popup = UnityEngine.Object.FindObjectOfType<BasicTextPopup>();
                return popup != null && popup.IsDisplayed ? popup.Name : null;
            }
        }

        // Pushes the movement joystick toward the direction on screen given (zero: lets it go).
        protected static void Stick(Vector2 direction)
        {
            var stick = MonoSingleton<ControlManager>.instance.MovementJoystick;
            if (direction == Vector2.zero)
                ((UnityEngine.EventSystems.IEndDragHandler)stick).OnEndDrag(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            else
                ((UnityEngine.EventSystems.IBeginDragHandler)stick).OnBeginDrag(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { position = (Vector2)stick.transform.position + direction });
        }

        // A pointer's down (pressed) or up on the controls' ability button of the index given: the button is held between.
        protected static void Hold(int button, bool pressed)
        {
            var trigger = MonoSingleton<ControlManager>.instance.AbilityButtons[button].GetComponent<UnityEngine.EventSystems.EventTrigger>();
            var pointer = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
            if (pressed)
                trigger.OnPointerDown(pointer);
            else
                trigger.OnPointerUp(pointer);
        }

        // Taps the button of the name given under the object.
        protected static void PressButton(Component parent, string name)
        {
            parent.transform.Find(name).GetComponent<Button>().onClick.Invoke();
        }

        // Presses the popups' shared OK button.
        protected static void PressConfirm()
        {
            var confirm = (GameObject)typeof(PopupManager).GetField("_confirmButton", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(MonoSingleton<PopupManager>.instance);
            Assert.True(confirm.activeInHierarchy);
            confirm.GetComponent<Button>().onClick.Invoke();
        }
    }
}
