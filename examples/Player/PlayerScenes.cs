// The scenes of the build, as the player's scene files would hold them (scenes are engine data, not code): each
// build callback creates the scene's objects with their serialized fields set before Awake. A field the scene sets
// to one of its objects gets a plain object made for it; the inspector's wirings (each button's click and each
// toggle's change to the handler the game's code names) are set as the scene file sets them, a prefab's as persistent
// calls, which its copies carry to their own components.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Lobby.Chest_Buttons;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Store;
using Assets.Scripts.Managers;
using Assets.Scripts.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.StateMachine.States;
using Assets.Scripts.StateMachine.Tutorial_States;
using Assets.Scripts.StateMachine.UnitPreviewStates;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Lobby;
using Assets.Scripts.UI.MetaTopBar;
using Assets.Scripts.UI.Social;
using Assets.Scripts.UI.ScoreIndication;
using Assets.Scripts.Utils;
using Cobra.Scripts.UI.Leaderboards;
using Cobra.Scripts.UI.Store;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TutorialStates = Assets.Scripts.StateMachine.Tutorial_States;

public static class PlayerScenes
{
    private const int FieldDepth = 3;

    public static void Register()
    {
        EngineLoop.RegisterScene(Scenes.Preloader, "Preloader", BuildPreloader);
        EngineLoop.RegisterScene(Scenes.Lobby, "Lobby", BuildLobby);
        EngineLoop.RegisterScene(Scenes.SharedElements, "SharedElements", BuildSharedElements);
        EngineLoop.RegisterScene(Scenes.TutorialElements, "TutorialElements", BuildTutorialElements);
        EngineLoop.RegisterScene(Scenes.TouchTrap, "TouchTrap", BuildTouchTrap);
        EngineLoop.RegisterScene(Scenes.ArmorySprites, "ArmorySprites", BuildArmorySprites);
        EngineLoop.RegisterScene(Scenes.UnlockChest, "UnlockChest", BuildUnlockChest);
        EngineLoop.RegisterScene(Scenes.LobbyScreenExtras, "LobbyScreenExtras", BuildLobbyScreenExtras);
        EngineLoop.RegisterScene(Scenes.StoreAnimations, "StoreAnimations", BuildStoreAnimations);
        EngineLoop.RegisterScene(Scenes.Store, "Store", BuildStore);

        // The round's scenes, which the flow loads for the rounds (and the tutorial round).
        EngineLoop.RegisterScene(Scenes.Game, "Game", BuildGame);
        EngineLoop.RegisterScene(Scenes.ScoreScreen, "ScoreScreen", BuildScoreScreen);

        // The tutorial's completion popup and the lobby's extra panels.
        EngineLoop.RegisterScene(Scenes.TutorialCompletionPopup, "TutorialCompletionPopup", BuildTutorialCompletionPopup);
    }

    // Scene 0: the loading screen and its flow.
    private static void BuildPreloader(Scene scene)
    {
        var canvas = Inactive("PreloaderCanvas", null);
        canvas.AddComponent<Canvas>();
        Add<PreloaderFlow>(canvas, ("_canvasGroup", canvas.AddComponent<CanvasGroup>()));
        canvas.SetActive(true);
    }

    // Loaded by the preloader before it logs in and never unloaded: the touch trap and the meta top bar (balance,
    // screen buttons and their notification badges), which the login already updates and which shows over the lobby.
    private static void BuildTouchTrap(Scene scene)
    {
        var overlay = Inactive("TouchTrapCanvas", null);
        overlay.AddComponent<Canvas>();
        Inactive("TouchTrap", overlay.transform).AddComponent<Image>();
        var topBar = Inactive("MetaTopBar", overlay.transform);
        var topBarManager = Add<MetaTopBarUIManager>(topBar);
        foreach (MetaScreenType screen in Enum.GetValues(typeof(MetaScreenType)))
        {
            NewButton(topBar, screen + "Button", () => topBarManager.OnClickedMetaScreenButton((int)screen));
        }
        foreach (var currency in new[] { StoreItemType.Coins, StoreItemType.Gems })
            NewButton(topBar, currency + "Button", () => topBarManager.OnClickedCurrencyButton((int)currency));
        Pointable(topBar.transform.Find(MetaScreenType.Armory + "Button").gameObject, HandpointerPositionType.MetaArmoryButton);
        Pointable(topBar.transform.Find(MetaScreenType.Lobby + "Button").gameObject, HandpointerPositionType.MetaLobbyButton);

        // The notification dots start hidden: the game shows each one once it counts something for it.
        var dots = Add<MetaTopBarNotificationManager>(topBar);
        foreach (var dot in new[] { "_monsterUprgadesNotification", "_monsterNewNotification", "_armyUprgadesNotification", "_armyNewNotification", "_chestsNotification" })
            Get<NotificationUI>(dots, dot).gameObject.SetActive(false);
        Add<DisplayNameManager>(topBar);
        // Its rank images are keyed by arena: one for each of the meta server's arenas (1-10).
        SetFieldValue(Art(Add<SpriteManager>(topBar)), "_rankImageData", Enumerable.Range(1, 10).Select(arena => new RankImageData { Rank = arena, RankImage = Blank() }).ToArray());
        Add<UISoundManager>(topBar);
        topBar.SetActive(true);
        overlay.SetActive(true);
    }

    // Scene 1 (Scenes.Type.Menu): the lobby screen.
    private static void BuildLobby(Scene scene)
    {
        var canvas = Inactive("LobbyCanvas", null);
        canvas.AddComponent<Canvas>();
        var lobbyUiManager = Add<LobbyUiManager>(Inactive("LobbyUiManager", canvas.transform));
        Get<Button>(lobbyUiManager.EnterNameCanvas, "_confirmButton").onClick.AddListener(lobbyUiManager.EnterNameCanvas.OnClickedSaveName);
        lobbyUiManager.EnterNameCanvas.gameObject.SetActive(false); // shown by the lobby when the player has no name
        NewButton(lobbyUiManager.gameObject, "DebugButton", lobbyUiManager.ShowDebugPanel);
        lobbyUiManager.gameObject.SetActive(true);
        var lobbyUi = Add<LobbyUI>(Inactive("LobbyUI", canvas.transform));
        Get<Button>(lobbyUi, "_playButton").onClick.AddListener(lobbyUi.OnClickedBattle);
        Pointable(Get<Button>(lobbyUi, "_playButton").gameObject, HandpointerPositionType.ClashButton);
        NewButton(lobbyUi.gameObject, "FriendsButton", lobbyUi.OnClickedFriends);
        NewButton(lobbyUi.gameObject, "SettingsButton", lobbyUi.OnClickedSettings);
        lobbyUi.gameObject.SetActive(true);
        // The login's promotional popups (the manager hides itself until one shows; its close button is on its close
        // image) and the blocker it shows while their images load.
        var promo = Add<PromotionalPopupManager>(Inactive("PromotionalPopup", canvas.transform));
        Get<Button>(promo, "_confirmButton").onClick.AddListener(promo.ConfirmClicked);
        Get<Image>(promo, "_closeButtonImage").gameObject.AddComponent<Button>().onClick.AddListener(promo.CloseClicked);
        promo.gameObject.SetActive(true);
        Add<RequestLoadingBlocker>(Inactive("RequestLoadingBlocker", canvas.transform)).gameObject.SetActive(true);
        BuildLobbyScreens(canvas);
        canvas.SetActive(true);
    }

    // Scene 3: what the lobby and the game share, here the popups: the manager over its container, whose shared
    // buttons call the manager, and the basic text and connection lost popups among the container's popups.
    private static void BuildSharedElements(Scene scene)
    {
        var root = Inactive("PopupCanvas", null);
        root.AddComponent<Canvas>();
        var container = Inactive("PopupContainer", root.transform);
        Add<BasicTextPopup>(Inactive("BasicTextPopup", container.transform));
        Add<BeginChestUnlockPopup>(Inactive("BeginChestUnlockPopup", container.transform));
        Add<OpenArmyChestWithGemsPopup>(Inactive("OpenArmyChestWithGemsPopup", container.transform));
        Add<ConnectionLostPopup>(Inactive("ConnectionLostPopup", container.transform));
        var leveledUp = Add<LeveledUpPopup>(Inactive("LeveledUpPopup", root.transform));
        Refill(leveledUp, "PopupContainer", Inactive("PopupContainer", leveledUp.transform).AddComponent<RectTransform>().gameObject);
        NewButton(Get<GameObject>(leveledUp, "PopupContainer"), "ConfirmButton", () => leveledUp.Hide(true));
        Get<GameObject>(leveledUp, "PopupContainer").SetActive(true);
        leveledUp.gameObject.SetActive(true);
        var popupManager = Add<PopupManager>(root, ("_popupContainer", container),
            ("_titleText", Text(container, "Title")), ("_contentText", Text(container, "Content")));
        Wire(popupManager, "_closeButton", popupManager.Close);
        Wire(popupManager, "_confirmButton", popupManager.ConfirmClicked);
        Pointable(Get<GameObject>(popupManager, "_confirmButton"), HandpointerPositionType.PopupConfirmButton);
        Get<Button>(popupManager, "_bodyButton").onClick.AddListener(popupManager.Close);
        Get<Button>(popupManager, "_backgroundBody").onClick.AddListener(popupManager.BackgroundClose);
        var yesNo = Get<GameObject>(popupManager, "_yesNoButtonContainer");
        NewButton(yesNo, "Yes", popupManager.OnYesClicked);
        NewButton(yesNo, "No", popupManager.OnNoClicked);
        container.SetActive(true);
        root.SetActive(true);
    }

    // Scene 5 (MetaScenes.Tutorial): the tutorial's flow controller, whose Animator runs the tutorial's state machine
    // (the controller asset in Resources/Tutorial), with the hand pointer and the narrator popups its steps use.
    private static void BuildTutorialElements(Scene scene)
    {
        var flow = Add<TutorialFlowManager>(Inactive("TutorialFlowManager", null));
        flow.GetComponent<Animator>().runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>("Tutorial/TutorialFlowController");
        flow.gameObject.SetActive(true);
        var canvas = Inactive("TutorialCanvas", null);
        canvas.AddComponent<Canvas>();
        Add<TutorialUiPointers>(Inactive("TutorialUiPointers", canvas.transform)).gameObject.SetActive(true);
        var popups = Add<TutorialPopups>(Inactive("TutorialPopups", canvas.transform));
        Get<Button>(popups, "_backgroundBlockerButton").onClick.AddListener(popups.BackgroundBlockerClicked);
        var narrator = Get<NarratorPopupController>(popups, "_narratorPopupController");
        OnPointer(narrator.gameObject, EventTriggerType.PointerDown, narrator.PopupAreaClicked);
        Get<Animator>(narrator, "_popupAnimator").runtimeAnimatorController = TriggeredStates(("ShowNarratorPopup", "show_popup"), ("CloseNarratorPopup", "close_popup"));
        popups.gameObject.SetActive(true);
        canvas.SetActive(true);
    }

    // Scene 12: the round's score screen, hidden until a round is over: its view (whose animator's pages tell it on
    // entry which page shows) over the leaderboards (four army lines, two monster lines, the stars), the rewards with
    // their stats popup and DNA chain, and the unit and chest art of its lines.
    private static void BuildScoreScreen(Scene scene)
    {
        var screen = Inactive("ScoreScreen", null);
        screen.AddComponent<Canvas>();
        var pages = screen.AddComponent<Animator>();
        pages.runtimeAnimatorController = ScoreScreenPages();
        var leaderboards = Inactive("Leaderboards", screen.transform);
        Add<Assets.Scripts.UI.ScoreScreen.ScoreScreenLeaderboardsView>(leaderboards,
            ("_stars", Enumerable.Range(0, 3).Select(i => Inactive("Star" + i, leaderboards.transform)).ToArray()),
            ("_armyLeaderboards", LeaderboardLines(leaderboards, "Army", 4)), ("_monsterLeaderboards", LeaderboardLines(leaderboards, "Monster", 2)));
        var rewards = Inactive("Rewards", screen.transform);
        var dna = Inactive("DnaChain", rewards.transform);
        dna.AddComponent<Cobra.Scripts.Dna.Views.GameObjectsChain>();
        var rewardsView = Add<Assets.Scripts.UI.ScoreScreen.ScoreScreenRewardsView>(rewards, ("_dnaChainView", Add<Cobra.Scripts.Dna.Views.DnaChainView>(dna)),
            ("_mutationSoldierRenderer", Inactive("MutationSoldier", rewards.transform).AddComponent<MeshRenderer>()));
        NewButton(rewards, "ShowStatisticsButton", rewardsView.OnShowStatisticsButtonClick);
        Add<Assets.Scripts.UI.ScoreScreen.ScoreScreenView>(screen, ("_rootCanvasGameObject", Inactive("Canvas", screen.transform)),
            ("_leaderboardsView", leaderboards.GetComponent<Assets.Scripts.UI.ScoreScreen.ScoreScreenLeaderboardsView>()),
            ("_rewardsView", rewards.GetComponent<Assets.Scripts.UI.ScoreScreen.ScoreScreenRewardsView>()), ("_screenAnimator", pages));
        dna.SetActive(true);
        leaderboards.SetActive(true);
        rewards.SetActive(true);
        screen.SetActive(true);
        Art(Add<ScoreScreenSpriteManager>(Inactive("ScoreScreenSpriteManager", null))).gameObject.SetActive(true);
    }

    private static Assets.Scripts.UI.ScoreScreen.ScoreScreenLeaderboardsItemView[] LeaderboardLines(GameObject leaderboards, string side, int count)
    {
        return Enumerable.Range(0, count).Select(i => Add<Assets.Scripts.UI.ScoreScreen.ScoreScreenLeaderboardsItemView>(Inactive(side + "Line" + i, leaderboards.transform))).ToArray();
    }

    // The score screen's pages: the leaderboards (2 s, or a tap) hold until the rewards are applied and their delay
    // has passed (or a swipe), then the rewards (1 s) hold; a swipe back returns to the leaderboards, the reset to none.
    // Their clips' events: the leaderboards fade the statistics in (0.5 s) and run their texts (1 s), the rewards
    // display the rewarded items (0.5 s).
    private static RuntimeAnimatorController ScoreScreenPages()
    {
        var controller = ScriptableObject.CreateInstance<RuntimeAnimatorController>();
        var layer = new RuntimeAnimatorController.Layer { defaultState = "none" };
        AnimationEvent Event(float time, string function) => new AnimationEvent { time = time, functionName = function };
        RuntimeAnimatorController.State Page(string name, float length, params RuntimeAnimatorController.Transition[] transitions)
        {
            var onEnter = ScriptableObject.CreateInstance<Assets.Scripts.AnimatorScripts.OnEnterStateMachineBehaviour>();
            SetFieldValue(onEnter, "_eventName", name);
            var state = new RuntimeAnimatorController.State { name = name, length = length, behaviours = { onEnter } };
            state.transitions.AddRange(transitions);
            layer.states.Add(state);
            return state;
        }

        RuntimeAnimatorController.Transition To(string destination, params string[] conditions) => new RuntimeAnimatorController.Transition
        {
            destination = destination, canTransitionToSelf = false, hasExitTime = conditions.Length == 0,
            conditions = conditions.Select(parameter => new RuntimeAnimatorController.Condition { parameter = parameter }).ToList(),
        };

        Page("none", 0f);
        Page("leaderboards", 2f, To("leaderboards_hold"), To("leaderboards_hold", "FromLeaderboardsToHold"))
            .events.AddRange(new[] { Event(0.5f, "FadeStatisticsIn"), Event(1f, "RunLeaderboardsStatisticTexts") });
        Page("leaderboards_hold", 0f, To("rewards", "RewardsModelApplied", "RewardsDelayPassed"), To("rewards", "FromLeaderboardsHoldToRewards"));
        Page("rewards", 1f, To("rewards_hold")).events.Add(Event(0.5f, "DisplayRewardItems"));
        Page("rewards_hold", 0f, To("leaderboards", "FromRewardsHoldToLeaderboards"));
        layer.anyStateTransitions.Add(To("leaderboards", "ShowLeaderboards"));
        layer.anyStateTransitions.Add(To("none", "ResetScoreScreenState"));
        controller.layers.Add(layer);
        return controller;
    }

    // Scene 9 (SceneLayer.MenuPopup): the popup that closes the tutorial, on its canvas (its hand pointer's sorting order).
    private static void BuildTutorialCompletionPopup(Scene scene)
    {
        var popup = Add<TutorialCompletionPopup>(Inactive("TutorialCompletionPopup", null));
        popup.gameObject.AddComponent<Canvas>();
        NewButton(popup.gameObject, "CloseButton", popup.Close);
        Pointable(popup.transform.Find("CloseButton").gameObject, HandpointerPositionType.TutorialCompletion);
        popup.gameObject.SetActive(true);
    }

    // What the round's scene holds for the tutorial round: the state machine's tutorial states (run when the client is
    // in the tutorial), the camera rig's cinematics, the waypoints' manager, the go indicator its steps play and the
    // indicators they put over a unit or a building to defend.
    private static void BuildTutorialRound(CobraStateMachine stateMachine, GameObject cameras, GameObject canvas)
    {
        cameras.GetComponentInChildren<Animator>(true).runtimeAnimatorController = CameraCinematics();
        Add<ObjectivePointsManager>(Inactive("ObjectivePointsManager", null)).gameObject.SetActive(true);
        Add<UI.GoIndicatorUI>(Inactive("GoIndicator", canvas.transform)).gameObject.SetActive(true);
        var outOfScreen = Add<Assets.Scripts.UI.OutOfScreenIndicatorManager>(Inactive("OutOfScreenIndicators", canvas.transform));
        var indicator = Prefab<Assets.Scripts.UI.OutOfScreenIndicator>(Inactive("OutOfScreenIndicatorPrefabs", canvas.transform));
        SetFieldValue(indicator, "_monsterIcons", Enum.GetValues(typeof(UnitType)).Cast<UnitType>().Where(type => type.IsMonsterUnitType() || type == UnitType.LootGoblin)
            .Select(type => new Assets.Scripts.UI.OutOfScreenIndicator.MonsterTypeImage { MonsterType = type, MonsterImage = Inactive(type + "Icon", indicator.transform) }).ToArray());
        Refill(outOfScreen, "_outOfScreenIndicatorPrefab", indicator);
        outOfScreen.gameObject.SetActive(true);
        var indicators = Add<Tutorial.Indicators.TutorialIndicatorManager>(Inactive("TutorialIndicators", null));
        var indicatorPrefabs = Inactive("TutorialIndicatorPrefabs", canvas.transform);
        Refill(indicators, "_worldIndicatorPrefab", Prefab<Tutorial.Indicators.TutorialWorldIndiactor>(indicatorPrefabs));
        Refill(indicators, "_defendFollowWorldObject", Prefab<CanvasFollowWorldObject>(indicatorPrefabs, typeof(RectTransform)));
        indicators.gameObject.SetActive(true);
        Networked(typeof(PortalsManager)).gameObject.SetActive(true);
        SetField(stateMachine, "_tutorialStatesHolder", States(stateMachine, "TutorialStates", typeof(TutorialStates.TutorialIdleGameServerState),
            typeof(TutorialStates.TutorialRoundInitializationState), typeof(TutorialStates.TutorialUnitSelectionState),
            typeof(TutorialStates.TutorialRunningState), typeof(GameRoundOverState), typeof(TutorialStates.TutorialRestartRoundState)));
    }

    // The camera rig's cinematics: each trigger plays its shot for a second, which tells the camera manager on its
    // exit (CameraOnExitStateMachineBehaviour) that the cinematic is over; ForceEmpty cuts back to the empty state.
    private static RuntimeAnimatorController CameraCinematics()
    {
        var controller = ScriptableObject.CreateInstance<RuntimeAnimatorController>();
        var layer = new RuntimeAnimatorController.Layer { defaultState = "Empty" };
        layer.states.Add(new RuntimeAnimatorController.State { name = "Empty" });
        layer.anyStateTransitions.Add(new RuntimeAnimatorController.Transition
        {
            destination = "Empty", canTransitionToSelf = false,
            conditions = { new RuntimeAnimatorController.Condition { parameter = "ForceEmpty" } },
        });
        foreach (var shot in new[] { "RoundStartArmy", "RoundStartMonster", "ArmyWon", "MonstersWon" })
        {
            var state = new RuntimeAnimatorController.State { name = shot, length = 1f };
            state.behaviours.Add(ScriptableObject.CreateInstance<Assets.Scripts.AnimatorScripts.CameraOnExitStateMachineBehaviour>());
            state.transitions.Add(new RuntimeAnimatorController.Transition { destination = "Empty", hasExitTime = true });
            layer.states.Add(state);
            layer.states[0].transitions.Add(new RuntimeAnimatorController.Transition
            {
                destination = shot, conditions = { new RuntimeAnimatorController.Condition { parameter = shot } },
            });
        }

        controller.layers.Add(layer);
        return controller;
    }

    // Scene 2: the round. The network manager (no automatic player: the handshake adds it) with its player prefab,
    // the round's state machine with the game's states, and the round's managers. Prefabs are templates kept under
    // an inactive holder (not in play; Instantiate makes live copies of them).
    private static void BuildGame(Scene scene)
    {
        var prefabs = Inactive("Prefabs", null);
        var controller = Template(prefabs, "PlayerController", typeof(PlayerControllerServer), typeof(PlayerControllerClient),
            typeof(UnitSelectionControllerServer), typeof(UnitSelectionControllerClient));
        controller.AddComponent<PlayerScoreAccumulator>(); // the player's score gains, sent to its client
        var proxy = Template(prefabs, "PlayerProxy", typeof(PlayerProxy), typeof(Assets.Scripts.Networking.V2.CobraPlayerEntity),
            typeof(Assets.Scripts.Networking.JoinSquadHandshakeProcess));
        proxy.GetComponent<NetworkIdentity>().localPlayerAuthority = true;
        SetField(proxy.GetComponent<PlayerProxy>(), "_controllerPrefab", controller.GetComponent<NetworkIdentity>());

        // A bot: a player proxy whose controller carries the bot's brain and its own unit selection.
        var botController = Template(prefabs, "BotPlayerController", typeof(PlayerControllerServer), typeof(PlayerControllerClient),
            typeof(BotSelectionController), typeof(UnitSelectionControllerClient), typeof(BotController));
        var botProxy = Template(prefabs, "BotPlayerProxy", typeof(PlayerProxy));
        SetField(botProxy.GetComponent<PlayerProxy>(), "_controllerPrefab", botController.GetComponent<NetworkIdentity>());

        var network = Inactive("NetworkManager", null);
        var manager = Add<WelrenexNetworkManager>(network);
        manager.autoCreatePlayer = false;
        manager.playerPrefab = proxy;
        manager.spawnPrefabs.AddRange(new[] { controller, botController, botProxy });
        // and the networked prefabs of the game's resources the server spawns, which a client builds by their asset ids
        foreach (var folder in new[] { "Units", "Network", "Projectiles", "Spawnables", "Abilities", "Themes" })
            manager.spawnPrefabs.AddRange(Resources.LoadAll<GameObject>(folder).Where(prefab => prefab.GetComponent<NetworkIdentity>() != null));
        Add<ServerLogDumperManager>(network); // the server's log dump to SQS, which starts with the server
        network.SetActive(true);

        Add<GlobalConfigManager>(Inactive("GlobalConfigManager", null)).gameObject.SetActive(true);
        // The round's sounds (every caller is a round object, and its effect volumes read the round's state machine).
        Add<SoundManager>(Inactive("SoundManager", null)).gameObject.SetActive(true);
        Add<WallsController>(Inactive("Walls", null)).gameObject.SetActive(true);
        Add<SegmentUnitSpawnManager>(Inactive("UnitSpawnManager", null)).gameObject.SetActive(true);
        Add<DynamicVariableManager>(Inactive("DynamicVariableManager", null)).gameObject.SetActive(true);
        Add<UnitVisualsManager>(Inactive("UnitVisualsManager", null)).gameObject.SetActive(true); // the units' affiliation colours
        Add<ObjectivePointsManager>(Inactive("ObjectivePointsManager", null)).gameObject.SetActive(true); // the objective points (the mini-map marks them)
        Add<CapturePointManager>(Inactive("CapturePointManager", null)).gameObject.SetActive(true);
        // The camera rig: position pivot (follows the local unit) > rotation pivot (looks down) > distance pivot (back
        // from the target) > shake pivot with the cinematics' animator > the main camera.
        var cameras = Inactive("CameraManager", null);
        var positionPivot = Inactive("PositionPivot", cameras.transform);
        var rotationPivot = Inactive("RotationPivot", positionPivot.transform);
        rotationPivot.transform.localEulerAngles = new Vector3(55f, 0f, 0f);
        var distancePivot = Inactive("DistancePivot", rotationPivot.transform);
        distancePivot.transform.localPosition = Vector3.back * 25f;
        var rig = Inactive("CameraRig", distancePivot.transform);
        rig.AddComponent<Animator>();
        Add<CameraShake>(rig).gameObject.SetActive(true); // the shake pivot (a building falling near the player's unit shakes it)
        var camera = Inactive("MainCamera", rig.transform);
        camera.tag = "MainCamera";
        var view = new Vector3(55f, 0f, 0f);
        Add<CameraManager>(cameras, ("_positionPivot", positionPivot.transform), ("_rotationPivot", rotationPivot.transform), ("_distancePivot", distancePivot.transform),
            ("_shakePivot", rig.transform), ("_camera", camera.AddComponent<Camera>()),
            ("_unitDatas", new List<CameraData> { new CameraData { UnitType = UnitType.Soldier, CameraFollowSpeed = 20f, MonstersInRangeRotation = view, MonstersNotInRangeRotation = view } }));
        new[] { positionPivot, rotationPivot, distancePivot, camera, cameras }.ToList().ForEach(go => go.SetActive(true));
        var stateMachine = Networked<CobraStateMachine>("GameFlow", null);
        SetField(stateMachine, "_gameStatesHolder", States(stateMachine, "GameStates", typeof(GameIdleGameServerState), typeof(GameRoundInitializationState),
            typeof(GameUnitSelectionState), typeof(GameRunningState), typeof(GameRoundOverState), typeof(IntermissionState), typeof(GameRestartRoundState)));

        // The unit preview's states (the armory's preview round on a local host): start, restart with the testing facility, running.
        SetField(stateMachine, "_unitPreviewStatesHolder", States(stateMachine, "UnitPreviewStates", typeof(UnitPreviewServerStartState),
            typeof(UnitPreviewRestartRoundState), typeof(UnitPreviewRunningState)));
        stateMachine.gameObject.SetActive(true);

        Add<AstarPath>(Inactive("A*", null)).gameObject.SetActive(true);
        Add<AgentBehavioralTreeRunner>(Inactive("BehaviorManager", null)).gameObject.SetActive(true); // ticks the bots' trees on the fixed step
        Add<InfluenceMapManager>(Inactive("InfluenceMapManager", null)).gameObject.SetActive(true);
        Add<Assets.Scripts.AI.Influence_Maps.InfluenceMaskManager>(Inactive("InfluenceMaskManager", null)).gameObject.SetActive(true); // the masks of the bots' influence maps
        Add<Assets.Scripts.AI.Prediction.PredictionManager>(Inactive("PredictionManager", null)).gameObject.SetActive(true); // where the artillery bot leads its shots (PredictTarget)
        var managers = new[] { typeof(GameDirector), typeof(MonsterSpawnManager), typeof(NetworkedSegmentManager), typeof(NetworkedBuildingManager),
            typeof(RoundTimeManager), typeof(ScoreManager), typeof(SessionFriendsManager), typeof(NetworkedPlayerStateManager) }.Select(type => Networked(type)).ToList();

        // The round is filled with bots up to four players, who come from the bot prefab.
        var director = (GameDirector)managers[0];
        SetField(director, "_botAmount", 4);
        SetField(director, "_botPlayerPrefab", botProxy.GetComponent<PlayerProxy>());
        managers.ForEach(manager => manager.gameObject.SetActive(true));
        Networked(typeof(Assets.Scripts.Game.Objectives.GameObjectiveNetworkSyncronizer)).gameObject.SetActive(true);
        Networked(typeof(LootGoblinManager)).gameObject.SetActive(true);

        // The effects (Game Scene > Networked Logic > EffectManager): a blank effect prefab for every effect type (the
        // cocoon's, the icicles' and the shields' of the classes the game plays them as) and blank bullet trail materials.
        var effects = (EffectManager)Networked(typeof(EffectManager));
        SetField(effects, "_effectPrefabs", Enum.GetValues(typeof(EffectType)).Cast<EffectType>().Where(type => type != EffectType.None)
            .Select(type => new EffectManager.EffectContainer { Type = type, Prefab = EffectPrefab(prefabs, type) }).ToList());
        foreach (var material in new[] { "_remoteBulletMaterial", "_localBulletMaterial", "_remoteRailBulletMaterial", "_localRailBulletMaterial" })
            SetField(effects, material, new Material((Shader)null));
        // The mechanical units' explosion scales: the manager's default (5) for each mechanical unit the armory offers.
        SetField(effects, "_mechanicalUnitExplosionScales", new[] { UnitType.Artillery, UnitType.Helicopter, UnitType.Humvee, UnitType.JetFighter, UnitType.Mech, UnitType.DummyHelicopter }
            .Select(type => new Assets.Scripts.Utils.UnitTypeScale { UnitType = type, Scale = 5f }).ToList());
        effects.gameObject.SetActive(true);

        // The game's canvas (GameUIManager fades it through the root's CanvasGroup); the top bar's badge counter, which
        // the host's own meta login updates when the round starts without the lobby (-t Host).
        var canvas = Inactive("GameCanvas", null);
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasGroup>();
        var gameUi = Add<GameUIManager>(Inactive("GameUIManager", canvas.transform));
        var squadInvite = Get<InGameSquadInvitePopup>(gameUi, "_inGameSquadInvitePopup");
        SetField(squadInvite, "_buttons", new[] { NewButton(squadInvite.gameObject, "AcceptButton", () => squadInvite.RespondToSquadInvite(true)),
            NewButton(squadInvite.gameObject, "DeclineButton", () => squadInvite.RespondToSquadInvite(false)) });
        squadInvite.gameObject.SetActive(false); // hidden until an invite comes
        NewButton(Get<GameObject>(gameUi, "_returnToLobbyButtonContainer"), "ReturnToLobbyButton", gameUi.ReturnToLobby);
        gameUi.gameObject.SetActive(true);
        Add<MetaTopBarNotificationManager>(Inactive("MetaTopBarNotifications", canvas.transform)).gameObject.SetActive(true);
        // The player's profile and its squad mate's, shown while the squad mate is in the round (its unit from the server).
        var profiles = Add<ProfileUIManager>(Inactive("ProfileUIManager", canvas.transform));
        Get<ProfileUI>(profiles, "_squadMateProfile").gameObject.SetActive(false);
        profiles.gameObject.SetActive(true);
        Add<ScoreIndicationView>(Inactive("ScoreIndication", canvas.transform), ("_comboLevelUpAudioClip", new AudioClip { name = "ComboLevelUp" })).gameObject.SetActive(true); // a blank placeholder clip
        // The score popups: each score the local player's unit gains flies from where it was gained (an icon per score
        // type) to the unit, and the coins they add up to (as a reward's do) fly to it.
        var scorePopup = Prefab<Assets.Scripts.UI.ScoreAnimations.ScoreAnimationObject>(prefabs);
        SetField(scorePopup, "_scoreGainTypeSpritesDictionary", Enum.GetValues(typeof(ScoreGainType)).Cast<ScoreGainType>()
            .Select(type => new Assets.Scripts.UI.ScoreAnimations.ScoreGainIconData { ScoreGainType = type, Color = Color.white }).ToList());
        Add<Assets.Scripts.UI.ScoreAnimations.ScoreAnimationsView>(Inactive("ScoreAnimations", canvas.transform), ("_scoreAnimationObjectPrefab", scorePopup)).gameObject.SetActive(true);
        Add<CoinEmitter>(Inactive("CoinEmitter", null), ("_coinPrefab", Prefab<EmitableCoin>(prefabs))).gameObject.SetActive(true);
        // The acid over the army player's screen (a crawler's AcidCoverCloud shows it through a target RPC).
        Add<AcidCover>(Inactive("AcidCover", canvas.transform)).gameObject.SetActive(true);
        var mountButton = Add<MountableUnitButton>(Inactive("MountableUnitButton", canvas.transform));
        Wire(mountButton, "_buttonGameobject", mountButton.Clicked);
        Get<GameObject>(mountButton, "_buttonGameobject").SetActive(false); // shown when a mountable unit is near
        mountButton.gameObject.SetActive(true);

        // The unit selection: the armory's screen (scene 8, which the network manager loads), which the player's unit
        // selection controller shows in its selection mode, and the countdown to the start as the unit the server chose.
        var starting = Inactive("StartingGameUI", canvas.transform);
        Add<StartingGameUIController>(starting, ("_gameStartingTimer", Text(starting, "Timer").gameObject.AddComponent<TimerText>())).gameObject.SetActive(true);
        var controls = Add<ControlManager>(Inactive("ControlManager", canvas.transform));
        Get<GameObject>(controls, "_mobileControls").AddComponent<Canvas>();
        // The three ability buttons of the controls (each shows its ability's cooldown and a spawn ability's count).
        SetField(controls, "_abilityButtons", Enumerable.Range(0, 3)
            .Select(i => Add<AbilityCooldownButton>(Inactive("AbilityButton" + i, controls.transform), ("_buttonIndex", i))).ToArray());
        Get<AbilityCooldownButton[]>(controls, "_abilityButtons").ToList().ForEach(button =>
        {
            OnPointer(button.gameObject, EventTriggerType.PointerDown, button.Clicked); // held: pressed while the pointer is down
            OnPointer(button.gameObject, EventTriggerType.PointerUp, button.Released);
            button.gameObject.SetActive(true);
        });
        Pointable(controls.MovementJoystick.gameObject, HandpointerPositionType.Joystick);
        Pointable(controls.AbilityButtons[0].gameObject, HandpointerPositionType.MainAbilityButton);
        Pointable(controls.AbilityButtons[1].gameObject, HandpointerPositionType.SecondaryAbilityButton);
        controls.gameObject.SetActive(true);
        canvas.SetActive(true);
        BuildTutorialRound(stateMachine, cameras, canvas);
    }

    private static Assets.Scripts.FX.BaseEffect EffectPrefab(GameObject holder, EffectType type)
    {
        switch (type)
        {
            case EffectType.Cocoon: return Prefab<CocoonController>(holder);
            case EffectType.Icicles: return Prefab<IciclesEffect>(holder);
            case EffectType.UnitShield:
            case EffectType.MechShield: return Prefab<PersonalShieldEffect>(holder);
            default: return Prefab<Assets.Scripts.FX.BaseEffect>(holder);
        }
    }

    // A holder of the state machine's states: each state a networked object under it.
    private static StatesHolder States(CobraStateMachine stateMachine, string name, params Type[] states)
    {
        var go = Inactive(name, stateMachine.transform);
        var holder = Add<StatesHolder>(go, ("_states", states.Select(type => (BaseNetworkedGameState)Networked(type, go.transform)).ToArray()));
        foreach (var state in holder.States)
            state.gameObject.SetActive(true);
        go.SetActive(true);
        return holder;
    }

    // A prefab: an object under the (inactive) prefab holder with a NetworkIdentity and the given components.
    private static GameObject Template(GameObject holder, string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(holder.transform, false);
        go.AddComponent<NetworkIdentity>();
        foreach (var type in components)
            Fill(go.GetComponent(type) ?? go.AddComponent(type), FieldDepth);
        return go;
    }

    // A scene object with a NetworkIdentity (spawned when the server starts) and the networked component, still inactive.
    private static T Networked<T>(string name, Transform parent) where T : Component
    {
        var go = Inactive(name, parent);
        go.AddComponent<NetworkIdentity>();
        return Add<T>(go);
    }

    private static Component Networked(Type type, Transform parent = null)
    {
        var go = Inactive(type.Name, parent);
        go.AddComponent<NetworkIdentity>();
        var component = go.AddComponent(type);
        Fill(component, FieldDepth);
        return component;
    }

    private static void SetField(Component component, string field, object value)
    {
        FieldOf(component.GetType(), field).SetValue(component, value);
    }
    #region Lobby screens

    // The lobby's screens: the armory's upgrade popup (the armory itself is scene 8's), the chest slots and daily chest buttons, and the other
    // meta screens the top bar switches (store, leaderboards). Prefabs are templates under an inactive holder.
    private static void BuildLobbyScreens(GameObject canvas)
    {
        var prefabs = Inactive("Prefabs", canvas.transform);
        var upgradePopup = Add<UpgradeAbilityPopup>(Inactive("UpgradeAbilityPopup", canvas.transform));
        NewButton(upgradePopup.gameObject, "UpgradeButton", upgradePopup.Upgrade);
        Pointable(upgradePopup.transform.Find("UpgradeButton").gameObject, HandpointerPositionType.UpgradePopupConfirmButton);
        NewButton(upgradePopup.gameObject, "CloseButton", upgradePopup.Close);
        upgradePopup.gameObject.SetActive(true);

        // The chests: the army chest slots (buttons made from a prefab) and the daily chest buttons, each clicking its handler.
        var chestSlot = Prefab<ArmyChestButton>(prefabs);
        OnClick(Get<Button>(chestSlot, "_chestButton"), chestSlot.Clicked);
        var chestRow = Add<ArmyChestButtonRow>(Inactive("ArmyChestButtonRow", canvas.transform), ("_armyChestButtonPrefab", chestSlot));
        chestRow.gameObject.SetActive(true);

        DailyChest<FreeChestButton>(canvas, b => b.Clicked);
        DailyChest<CrownChestButton>(canvas, b => b.Clicked);
        DailyChest<MonsterChestButton>(canvas, b => b.Clicked);

        // The top bar's other screens: the store, the leaderboards.
        var store = Add<StoreScreenView>(Inactive("StoreScreen", canvas.transform));
        Refill(store, "_storeGroup3or5ItemsPrefab", StoreGroup<StoreItems3Or5GroupView>(prefabs));
        Refill(store, "_storeGroup6ItemsPrefab", StoreGroup<StoreItems6GroupView>(prefabs));
        // Its scroll list: a viewport 1000 high whose content, top-aligned, stacks the groups (each 400 high) one under
        // another, fitted to them; the scroll-to point 100 under the viewport's top.
        ScrollList(Get<ScrollRect>(store, "_storeScrollRect"), Get<RectTransform>(store, "_storeScrollListContent"));
        Get<Transform>(store, "_itemsScrollToPoint").localPosition = new Vector3(0, -100, 0);
        // Its popups (hidden until an item's tap shows one), each with its confirm and close buttons.
        foreach (var popup in new BaseStorePopupView[] { store.NotEnoughResourcePopup, store.ConfirmCoinsPurchasePopup, store.GetChestPopup })
        {
            NewButton(popup.gameObject, "ConfirmButton", popup.OnConfirmButtonClicked);
            NewButton(popup.gameObject, "CloseButton", popup.OnPopupCloseButtonClick);
            popup.gameObject.SetActive(false);
        }
        store.gameObject.SetActive(true);
        Add<GlobalLeaderboards>(Inactive("GlobalLeaderboards", canvas.transform)).gameObject.SetActive(true);
        var leaderboards = Inactive("LeaderboardsScreen", canvas.transform);
        var tab = Add<LeaderboardsTableTab>(Inactive("LocalTab", leaderboards.transform));
        tab.gameObject.AddComponent<Button>().onClick.AddListener(tab.TabClick);
        tab.gameObject.SetActive(true);
        var view = Add<LeaderboardsScreenView>(leaderboards, ("_leaderboardsTabs", new[] { tab }),
            ("_rowPrefab", Prefab<LeaderboardsTableRow>(prefabs, typeof(RectTransform)).gameObject), ("_localPlayerRowPrefab", Prefab<LeaderboardsTableRow>(prefabs, typeof(RectTransform)).gameObject));
        // Each row (100 high) has its top and bottom points on its edges, its centre point at its centre.
        foreach (var row in prefabs.GetComponentsInChildren<LeaderboardsTableRow>(true).Concat(new[] { Get<LeaderboardsTableRow>(view, "_topFrozenRow"), Get<LeaderboardsTableRow>(view, "_bottomFrozenRow") }))
        {
            SetFieldValue(row, "_firstPlacesTextures", new[] { Blank(), Blank(), Blank() });
            row.TopPointTransform.localPosition = new Vector3(0, 50, 0);
            row.BottomPointTransform.localPosition = new Vector3(0, -50, 0);
        }

        // Its table is a scroll list of the rows, the detection points at its viewport's top, centre and bottom.
        var table = ScrollList(Get<ScrollRect>(view, "_leaderboardsTableScrollRect"), Get<RectTransform>(view, "_listItemsContentParent"));
        foreach (var (point, y) in new[] { ("_topTableDetectionPointTransform", 0f), ("_centerTableDetectionPointTransform", -500f), ("_bottomTableDetectionPointTransform", -1000f) })
        {
            Get<Transform>(view, point).SetParent(table, false);
            Get<Transform>(view, point).localPosition = new Vector3(0, y, 0);
        }

        foreach (var frozenRow in new[] { "_topFrozenRowContainer", "_bottomFrozenRowContainer" })
            Wire(view, frozenRow, view.OnStickedRowClicked);

        leaderboards.SetActive(true);
    }

    // A scroll list: the scroll rect's own RectTransform is its viewport, 1000 high, whose content, top-aligned, stacks
    // its children one under another, fitted to them. Returns the viewport.
    private static RectTransform ScrollList(ScrollRect scrollRect, RectTransform content)
    {
        var viewport = (RectTransform)scrollRect.transform;
        viewport.pivot = new Vector2(0.5f, 1f);
        viewport.sizeDelta = new Vector2(800, 1000);
        content.SetParent(viewport, false);
        content.pivot = new Vector2(0.5f, 1f);
        content.gameObject.AddComponent<VerticalLayoutGroup>();
        content.gameObject.AddComponent<ContentSizeFitter>();
        scrollRect.content = content;
        return viewport;
    }

    // A store group prefab whose item prefabs are the store's item views.
    private static GameObject StoreGroup<T>(GameObject prefabs) where T : BaseStoreItemsGroupView
    {
        var group = Prefab<T>(prefabs, typeof(RectTransform));
        ((RectTransform)group.transform).sizeDelta = new Vector2(800, 400);
        return group.gameObject;
    }

    private static void DailyChest<T>(GameObject canvas, Func<T, UnityAction> onClick) where T : Component
    {
        var go = Inactive(typeof(T).Name, canvas.transform);
        go.AddComponent<Button>();
        var button = Add<T>(go);
        go.GetComponent<Button>().onClick.AddListener(onClick(button));
        go.SetActive(true);
    }

    // Scene 7: the chest opening screen. Its animators play the opening (the chest, the cards, the summary board, which
    // the cards' animator also plays) and tell the screen, through their states' exit events, when each part is done.
    private static void BuildUnlockChest(Scene scene)
    {
        var ui = Add<ChestUnlockUi>(Inactive("ChestUnlockUi", null));
        Get<Animator>(ui, "_chestAnimator").runtimeAnimatorController = ExitEvents(("In", "ChestOpenComplete"));
        Get<Animator>(ui, "_uiAnimator").runtimeAnimatorController = ExitEvents(("In", "InExit"));
        var cards = Get<Animator>(ui, "_focusCardAnimator");
        cards.runtimeAnimatorController = ExitEvents(("In", "CloseCycle OpenExit"), ("SummaryIn", "SummaryInExit"), ("SummaryOut", "SummaryOutExit"));
        Refill(ui, "_summaryAnimator", cards);
        Wire(ui, "_fullscreenButton", ui.OnClick);
        ui.gameObject.SetActive(true);
    }

    // A controller whose trigger sends it through states that it leaves one a frame, each with its exit event (an
    // OnExitStateMachineBehaviour), then back to idle.
    private static RuntimeAnimatorController ExitEvents(params (string trigger, string exitEvents)[] sequences)
    {
        var controller = ScriptableObject.CreateInstance<RuntimeAnimatorController>();
        var layer = new RuntimeAnimatorController.Layer { defaultState = "Idle" };
        layer.states.Add(new RuntimeAnimatorController.State { name = "Idle" });
        foreach (var (trigger, exitEvents) in sequences)
        {
            var events = exitEvents.Split(' ');
            for (var i = 0; i < events.Length; i++)
            {
                var onExit = ScriptableObject.CreateInstance<Assets.Scripts.AnimatorScripts.OnExitStateMachineBehaviour>();
                SetFieldValue(onExit, "_eventName", events[i]);
                var state = new RuntimeAnimatorController.State { name = trigger + i, behaviours = { onExit } };
                state.transitions.Add(new RuntimeAnimatorController.Transition { destination = i + 1 < events.Length ? trigger + (i + 1) : "Idle", hasExitTime = true });
                layer.states.Add(state);
            }

            layer.anyStateTransitions.Add(new RuntimeAnimatorController.Transition
            {
                destination = trigger + 0, canTransitionToSelf = false,
                conditions = { new RuntimeAnimatorController.Condition { parameter = trigger } },
            });
        }

        controller.layers.Add(layer);
        return controller;
    }

    // A controller that waits idle until a trigger sends it to that trigger's state, a quarter-second clip, and back.
    private static RuntimeAnimatorController TriggeredStates(params (string trigger, string state)[] states)
    {
        var controller = ScriptableObject.CreateInstance<RuntimeAnimatorController>();
        var layer = new RuntimeAnimatorController.Layer { defaultState = "Idle" };
        layer.states.Add(new RuntimeAnimatorController.State { name = "Idle" });
        foreach (var (trigger, state) in states)
        {
            layer.states.Add(new RuntimeAnimatorController.State
            {
                name = state, length = 0.25f, transitions = { new RuntimeAnimatorController.Transition { destination = "Idle", hasExitTime = true } },
            });
            layer.anyStateTransitions.Add(new RuntimeAnimatorController.Transition
            {
                destination = state, conditions = { new RuntimeAnimatorController.Condition { parameter = trigger } },
            });
        }

        controller.layers.Add(layer);
        return controller;
    }

    // A controller of one clip with its events (each a function at its time, in seconds): played on entry, or, given
    // triggers, from an idle state each time the first is set, back to idle on the second.
    private static RuntimeAnimatorController Clip(float length, (float time, string function)[] events, string play = null, string stop = null)
    {
        var controller = ScriptableObject.CreateInstance<RuntimeAnimatorController>();
        var layer = new RuntimeAnimatorController.Layer { defaultState = play == null ? "Clip" : "Idle" };
        var clip = new RuntimeAnimatorController.State { name = "Clip", length = length };
        clip.events.AddRange(events.Select(e => new AnimationEvent { time = e.time, functionName = e.function }));
        layer.states.Add(clip);
        if (play != null)
        {
            layer.states.Add(new RuntimeAnimatorController.State { name = "Idle" });
            foreach (var (trigger, destination) in new[] { (play, "Clip"), (stop, "Idle") })
                layer.anyStateTransitions.Add(new RuntimeAnimatorController.Transition
                {
                    destination = destination, conditions = { new RuntimeAnimatorController.Condition { parameter = trigger } },
                });
        }

        controller.layers.Add(layer);
        return controller;
    }

    private static void SetFieldValue(object target, string field, object value)
    {
        FieldOf(target.GetType(), field).SetValue(target, value);
    }

    // Scene 10: the lobby's extra screens: waiting for a game or a squad, settings (its texts), friends, the loot
    // goblin popup, the debug panel (each hides itself until shown).
    private static void BuildLobbyScreenExtras(Scene scene)
    {
        var canvas = Inactive("LobbyExtrasCanvas", null);
        canvas.AddComponent<Canvas>();
        var waiting = Add<WaitingCanvas>(Inactive("WaitingCanvas", canvas.transform));
        Get<Button>(waiting, "_cancelSquadInviteButton").onClick.AddListener(waiting.OnClickedCancelSquadInvite);
        waiting.gameObject.SetActive(true);
        var settings = Inactive("SettingsPanel", canvas.transform);
        var settingsPanel = Add<SettingsPanelUI>(settings, ("_nameText", Text(settings, "Name")), ("_socialNetworkNameText", Text(settings, "SocialNetworkName")),
            ("_socialNetworkButtonText", Text(settings, "SocialNetworkButton")));
        Get<Toggle>(settingsPanel, "_musicToggleButton").onValueChanged.AddListener(on => settingsPanel.ToggleMusic());
        Get<Toggle>(settingsPanel, "_soundToggleButton").onValueChanged.AddListener(on => settingsPanel.ToggleSound());
        Get<Button>(settingsPanel, "_socialConnectButton").onClick.AddListener(settingsPanel.SocialConnectClicked);
        Get<Button>(settingsPanel, "_facebookConnectButton").onClick.AddListener(settingsPanel.OnClickedFacebookButton);
        NewButton(settings, "ChangeNameButton", settingsPanel.OnClickedChangeName);
        NewButton(settings, "SupportButton", settingsPanel.OnClickedSupport);
        NewButton(settings, "TermsOfServiceButton", settingsPanel.OnClickedTermsOfService);
        NewButton(settings, "PrivacyPolicyButton", settingsPanel.OnClickedPrivacyPolicy);
        NewButton(settings, "CloseButton", settingsPanel.CloseSettingsPanel);
        settings.SetActive(true);
        var debugPanel = Add<global::UI.DebugPanelUI>(Inactive("DebugPanel", canvas.transform));
        foreach (var (toggle, handler) in new (string, UnityAction)[] { ("_qaServerToggle", debugPanel.ToggleQaServer), ("_devServerToggle", debugPanel.ToggleDevServer),
            ("_debugArmoryToggle", debugPanel.ToggleArmoryDebug), ("_connectLocalToggle", debugPanel.ToggleConnectLocal),
            ("_monitorPerformanceToggle", debugPanel.ToggleMonitorPerformance), ("_monsterOverrideToggle", debugPanel.ToggleMonsterOverride), ("_tutorialToggle", debugPanel.ToggleTutorial) })
            Get<Toggle>(debugPanel, toggle).onValueChanged.AddListener(on => handler());
        NewButton(debugPanel.gameObject, "CloseButton", debugPanel.CloseDebugPanel);
        debugPanel.gameObject.SetActive(true);
        var prefabs = Inactive("Prefabs", canvas.transform);
        var row = Prefab<FriendRowElement>(prefabs, typeof(RectTransform));
        row.RectTransform.sizeDelta = new Vector2(800, 100);
        OnClick(Get<Button>(row, "_joinGameButton"), row.JoinGame);
        OnClick(Get<Button>(row, "_inviteSquadButton"), row.SendSquadInvite);
        OnClick(Get<Button>(row, "_deleteFriendButton"), row.OnClickRemove);
        var request = Get<GameObject>(row, "_friendRequestContainer");
        OnClick(NewButton(request, "AcceptButton", null), row.AcceptFriendRequest);
        OnClick(NewButton(request, "RejectButton", null), row.RejectFriendRequest);
        OnClick(NewButton(request, "BlockButton", null), row.BlockFriendRequest);
        var list = Inactive("FriendList", canvas.transform).AddComponent<RectTransform>();
        list.sizeDelta = new Vector2(800, 500);
        var friends = Add<FriendsPanel>(Inactive("FriendsPanel", canvas.transform), ("_rowPrefab", row), ("_friendList", Add<FriendsDynamicScrollList>(list.gameObject)));
        list.gameObject.SetActive(true);
        Get<Button>(friends, "_deleteFriendsButton").gameObject.AddComponent<Image>();
        Get<Button>(friends, "_deleteFriendsButton").onClick.AddListener(friends.OnClickedTrash);
        Get<Button>(friends, "_facebookButton").onClick.AddListener(friends.OnClickedFacebookButton);
        NewButton(friends.gameObject, "InviteButton", friends.OnInviteClicked);
        friends.gameObject.SetActive(true);
        var lootGoblinPopup = Add<LootGoblinPopup>(Inactive("LootGoblinPopup", canvas.transform));
        NewButton(lootGoblinPopup.gameObject, "OpenButton", lootGoblinPopup.OnButtonClicked);
        lootGoblinPopup.gameObject.SetActive(true);
        canvas.SetActive(true);
    }

    // Scene 11: the store's purchase animations.
    private static void BuildStoreAnimations(Scene scene)
    {
        Add<StoreAnimationsManager>(Inactive("StoreAnimationsManager", null)).gameObject.SetActive(true);
    }

    // Scene 4 (SceneLayer.Shop): the older store screen, its buttons made from their prefabs, and the special offers' timer.
    private static void BuildStore(Scene scene)
    {
        var canvas = Inactive("StoreCanvas", null);
        canvas.AddComponent<Canvas>();
        var prefabs = Inactive("Prefabs", canvas.transform);
        var timer = Inactive("SpecialOfferTimer", canvas.transform);
        Add<StoreUiManager>(Inactive("StoreUiManager", canvas.transform), ("_internalStoreButtonPrefab", Prefab<InternalStoreButton>(prefabs)),
            ("_specialOfferStoreButtonPrefab", Prefab<SpecialOfferStoreButton>(prefabs)), ("_iapStoreButtonPrefab", Prefab<IAPStoreButton>(prefabs)),
            ("_specialOfferTimer", Add<SpecialOfferTimer>(timer, ("_text", timer.AddComponent<Text>())))).gameObject.SetActive(true);
        timer.SetActive(true);
        canvas.SetActive(true);
    }

    // Scene 8 (SceneType.ArmoryUI): the armory's art (a blank placeholder sprite for every ability and unit) and the
    // armory's screen, one for the lobby and the round: the scene stays loaded from the lobby into the game (only the
    // return to the preloader unloads it), and the armory follows the game scene's events while it is the active one.
    private static void BuildArmorySprites(Scene scene)
    {
        var go = Inactive("ArmorySpriteManager", null);
        Art(Add<ArmorySpriteManager>(go));
        go.SetActive(true);
        var canvas = Inactive("ArmoryCanvas", null);
        canvas.AddComponent<Canvas>();
        var prefabs = Inactive("Prefabs", canvas.transform);
        var armory = Add<ArmoryUiManager>(Inactive("Armory", canvas.transform));
        var unitButton = Prefab<ArmoryUnitButton>(prefabs, typeof(LayoutElement));
        OnClick(unitButton.GetComponent<Button>(), unitButton.OnClicked);
        Refill(Get<Component>(armory, "_armoryUnitButtonRow"), "_armoryUnitButtonPrefab", unitButton);
        var abilityButton = Prefab<ArmoryAbilityButton>(prefabs, typeof(Button));
        OnClick(abilityButton.GetComponent<Button>(), abilityButton.OnClicked);
        OnClick(Get<Button>(abilityButton, "_upgradeButton"), abilityButton.OnUpgradeClicked);
        OnClick(Get<Button>(abilityButton, "_previewButton"), abilityButton.OnPreviewClicked);
        SetFieldValue(abilityButton, "_armoryAbilityAttributesPlaceHolder", AttributePlaces(abilityButton, false));
        Refill(Get<Component>(armory, "_armoryAbilityButtonRow"), "_armoryUnitButtonPrefab", abilityButton);
        var abilityDisplay = Get<ArmoryAbilityDisplay>(armory, "_abilityDisplayPrefab");
        OnClick(abilityDisplay.gameObject.AddComponent<Button>(), abilityDisplay.OnClickedChange);
        var upgraded = Get<UpgradedScreen>(armory, "_upgradedScreen");
        upgraded.gameObject.AddComponent<Button>().onClick.AddListener(upgraded.OnClick);
        // Its show clip runs the bar to the cards left (0.5 s), then shows the attributes (1 s), whose places (hidden
        // until it shows them) each run their value up from zero as their own clip starts.
        upgraded.GetComponent<Animator>().runtimeAnimatorController = Clip(1f, new[] { (0.5f, "RunProgressBarUpdatedNumber"), (1f, "ShowAttributes") }, "ShowUpgradedScreen", "HideUpgradedScreen");
        SetFieldValue(upgraded, "_armoryAbilityAttributesPlaceHolder", AttributePlaces(upgraded, true));
        // The side tab closes the ability row back to the units; the monster toggle shows in the round's unit selection only.
        Get<RectTransform>(armory, "_sideTabRect").gameObject.AddComponent<Button>().onClick.AddListener(armory.OnSelectedUnitTypeChangedClicked);
        Get<Toggle>(armory, "_monsterOverrideToggle").gameObject.SetActive(false);
        SetFieldValue(Get<Component>(armory, "_armoryUnitDisplay"), "_displayData", Enum.GetValues(typeof(UnitType)).Cast<UnitType>().Select(unit => new UnitDisplayData { UnitType = unit }).ToArray());
        Get<Button>(armory, "_bigButton").onClick.AddListener(armory.OnSelectOrPreviewButtonClicked);
        Pointable(Get<Button>(armory, "_bigButton").gameObject, HandpointerPositionType.ArmorySelectButton);
        armory.gameObject.SetActive(true);
        canvas.SetActive(true);
    }

    // An ability's four attribute places under the holder given, hidden until it shows them; on the upgraded screen each
    // runs its value up from zero as its clip starts.
    private static ArmoryAbilityAttribute[] AttributePlaces(Component holder, bool runFromZero)
    {
        return Enumerable.Range(0, 4).Select(i =>
        {
            var attribute = Add<ArmoryAbilityAttribute>(Inactive("Attribute" + i, holder.transform));
            if (runFromZero)
                attribute.GetComponent<Animator>().runtimeAnimatorController = Clip(0.5f, new[] { (0f, "RunAttributeValueFromZero") });
            return attribute;
        }).ToArray();
    }

    // The art a sprite manager holds: each array of image entries gets one entry per value of the entry's enum field
    // (two entries when it has none), every sprite a blank placeholder.
    private static T Art<T>(T manager) where T : Component
    {
        foreach (var field in SerializedFields(typeof(T)))
        {
            var entryType = field.FieldType.GetElementType();
            if (entryType == null || entryType.IsValueType || entryType.GetConstructor(Type.EmptyTypes) == null)
            {
                continue;
            }

            var keyField = entryType.GetFields().FirstOrDefault(f => f.FieldType.IsEnum);
            var keys = keyField != null ? Enum.GetValues(keyField.FieldType) : new object[2];
            var entries = Array.CreateInstance(entryType, keys.Length);
            for (var i = 0; i < keys.Length; i++)
            {
                var entry = Activator.CreateInstance(entryType);
                keyField?.SetValue(entry, keys.GetValue(i));
                foreach (var spriteField in entryType.GetFields().Where(f => f.FieldType == typeof(Sprite)))
                {
                    spriteField.SetValue(entry, Blank());
                }

                entries.SetValue(entry, i);
            }

            field.SetValue(manager, entries);
        }

        return manager;
    }

    private static Sprite Blank()
    {
        return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
    }

    #endregion

    #region Scene objects

    // A prefab the scene refers to: an active object (with the components it holds besides T) under an inactive holder,
    // so only its instances wake.
    private static T Prefab<T>(GameObject holder, params Type[] with) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.SetParent(holder.transform, false);
        foreach (var type in with)
        {
            go.AddComponent(type);
        }

        var prefab = Add<T>(go);
        if (prefab is BaseStoreItemsGroupView)
        {
            Refill(prefab, "_chestItemPrefab", StoreItem<StoreChestItemView>(holder, item => item.ItemViewClick));
            Refill(prefab, "_abilityItemPrefab", StoreItem<StoreAbilityItemView>(holder, item => item.ItemViewClick));
            Refill(prefab, "_coinsItemPrefab", StoreItem<StoreCoinsItemView>(holder, item => item.ItemViewClick));
            Refill(prefab, "_gemsItemPrefab", StoreItem<StoreGemsItemView>(holder, item => item.ItemViewClick));
        }

        return prefab;
    }

    // A store item's prefab: the item view, a tap on which buys it.
    private static T StoreItem<T>(GameObject holder, Func<T, UnityAction> onClick) where T : BaseStoreItemView
    {
        var item = Prefab<T>(holder, typeof(RectTransform), typeof(Button));
        OnClick(item.GetComponent<Button>(), onClick(item));
        return item;
    }

    // Sets a field that Add filled with an object made for it, which goes away.
    private static void Refill(Component component, string field, UnityEngine.Object value)
    {
        var made = FieldOf(component.GetType(), field).GetValue(component);
        UnityEngine.Object.DestroyImmediate(made as GameObject ?? ((Component)made).gameObject);
        FieldOf(component.GetType(), field).SetValue(component, value is Component part && FieldOf(component.GetType(), field).FieldType == typeof(GameObject) ? part.gameObject : value);
    }

    private static GameObject Inactive(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }

        return go;
    }

    private static TextAdapter Text(GameObject parent, string name)
    {
        var go = Inactive(name, parent.transform);
        go.AddComponent<Text>();
        var adapter = go.AddComponent<TextAdapter>();
        go.SetActive(true);
        return adapter;
    }

    private static Button NewButton(GameObject parent, string name, UnityAction onClick)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        var button = go.AddComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }

    // A prefab's button wired in the inspector to a handler of the prefab's own component: each copy's button calls its copy's.
    private static void OnClick(Button button, UnityAction handler)
    {
        UnityEventTools.AddPersistentListener(button.onClick, handler);
    }

    // The tutorial's hand pointer target on a UI element (added while the element is still asleep).
    private static void Pointable(GameObject element, HandpointerPositionType position)
    {
        Add<TutorialUiPointable>(element, ("_handpointerPositionType", position));
    }

    // The object in a GameObject field of the component becomes a button whose click calls the handler.
    private static void Wire(Component component, string field, UnityAction onClick)
    {
        Get<GameObject>(component, field).AddComponent<Button>().onClick.AddListener(onClick);
    }

    // The scene's EventTrigger on the object calls the handler on the pointer's event (down or up).
    private static void OnPointer(GameObject go, EventTriggerType type, UnityAction handler)
    {
        var entry = new EventTrigger.Entry { eventID = type };
        entry.callback.AddListener(_ => handler());
        (go.GetComponent<EventTrigger>() ?? go.AddComponent<EventTrigger>()).triggers.Add(entry);
    }

    internal static T Get<T>(Component component, string field) where T : class
    {
        return (T)FieldOf(component.GetType(), field).GetValue(component);
    }

    // Adds the component to an (inactive) object, sets the given serialized fields and fills the others as a scene
    // file holds them: no serialized string, array or list is null, a serializable class is made, and an engine-object
    // field refers to an object of the scene (a child made for it, its own fields filled the same way).
    private static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
    {
        var component = go.GetComponent<T>() ?? go.AddComponent<T>();
        foreach (var (field, value) in fields)
        {
            FieldOf(typeof(T), field).SetValue(component, value);
        }

        Fill(component, FieldDepth);
        return component;
    }

    private static void Fill(Component component, int depth)
    {
        foreach (var field in SerializedFields(component.GetType()))
        {
            if (field.GetValue(component) == null)
            {
                field.SetValue(component, Made(field.FieldType, component.transform, field.Name.TrimStart('_'), depth));
            }
        }
    }

    private static object Made(Type type, Transform parent, string name, int depth)
    {
        if (type == typeof(string))
        {
            return string.Empty;
        }

        if (type.IsArray)
        {
            return Array.CreateInstance(type.GetElementType(), 0);
        }

        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
        {
            return Activator.CreateInstance(type);
        }

        if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
        {
            if (depth == 0 || type.IsAbstract)
            {
                return null;
            }

            var go = Inactive(name, parent);
            object made = go;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                made = type == typeof(RectTransform) ? go.AddComponent<RectTransform>() : go.transform;
            }
            else if (type != typeof(GameObject))
            {
                if (type == typeof(TextAdapter))
                {
                    go.AddComponent<Text>();
                }

                var component = go.AddComponent(type);
                if (IsGameType(type))
                {
                    Fill(component, depth - 1);
                }

                made = component;
            }

            go.SetActive(true);
            return made;
        }

        if (!typeof(UnityEngine.Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type) && type.IsClass
            && type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(Type.EmptyTypes) != null)
        {
            return Activator.CreateInstance(type);
        }

        return null;
    }

    private static bool IsGameType(Type type)
    {
        return type.Assembly == typeof(PreloaderFlow).Assembly;
    }

    private static IEnumerable<FieldInfo> SerializedFields(Type type)
    {
        for (var t = type; t != null && IsGameType(t); t = t.BaseType)
        {
            foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if ((field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false)
                    && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                {
                    yield return field;
                }
            }
        }
    }

    private static FieldInfo FieldOf(Type type, string name)
    {
        for (var t = type; t != null; t = t.BaseType)
        {
            var field = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (field != null)
            {
                return field;
            }
        }

        throw new MissingFieldException(type.Name, name);
    }

    #endregion
}
