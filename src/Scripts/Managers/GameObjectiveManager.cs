namespace Assets.Scripts.Managers
{
    using System;
    using System.Runtime.CompilerServices;
    using Assets.Scripts.Game.Objectives;
    using Assets.Scripts.LevelDesign;
    using Assets.Scripts.Types;
    using Assets.Scripts.Utils;
    using global::Game.Objectives;
    using global::Game.Types;
    using global::Game.Utils;
    using RSG;
    using UnityEngine;
    using UnityEngine.SceneManagement;

    /// <summary>
    /// Manager to handle all game objectives during the <see cref="GameStateType.Running"/> state.
    /// This includes starting, initializing and disposing of objectives for every new round.
    /// Also registers events for progress and completion of objectives.
    /// Dev note: <see cref="GameObjectiveManager"/> is static for now since we do not need anything more "heavy", like a NetworkManager implementation.
    /// <seealso cref="IGameObjective"/> for the concrete objectives.
    /// </summary>
    public static class GameObjectiveManager
    {
        /// <summary>
        /// A static constructor runs once, on first use of this class. These two handlers are never
        /// removed, so they stay subscribed for the rest of the application's lifetime.
        /// </summary>
        static GameObjectiveManager()
        {
            SceneManager.activeSceneChanged += SceneManagerOnActiveSceneChanged;

            Assets.Scripts.StateMachine.CobraStateMachine.GameStateChanged += CobraStateMachineOnGameStateChanged;
        }

        private static void CobraStateMachineOnGameStateChanged(GameStateType gameStateType)
        {
            // Disposes the previous round's objectives before the next round creates new ones.
            if (gameStateType == GameStateType.RoundInitialization)
            {
                CleanupObjectives();
            }
        }

        /// <summary>
        /// Invoked when any of the objectives has been completed on the server.
        /// </summary>
        public static event Action<UnitMetaType> ObjectiveCompletedServer;

        /// <summary>
        /// Invoked when a monster objective has progressed on the server.
        /// </summary>
        public static event Action<UnitMetaType, int, int> ObjectiveStepProgressedServer;

        /// <summary>
        /// Invoked after objective progress on the server.
        /// </summary>
        public static event Action<UnitMetaType, float> ObjectiveProgressedServer;

        /// <summary>
        /// Invoked at the beginning of each round, after objectives were initialised and all events were hooked.
        /// </summary>
        public static event Action NewObjectivesStarted;

        /// <summary>
        /// Returns which faction won or lost the round, according to <see cref="UnitMetaType"/>
        /// </summary>
        public static UnitMetaType LastSideWon { get; private set; }

        /// <summary>
        /// The current <see cref="IGameObjective"/> used by monsters.
        /// </summary>
        public static IGameObjective MonsterObjective { get; private set; }

        /// <summary>
        /// The current <see cref="IGameObjective"/> used by the Army.
        /// </summary>
        public static IGameObjective ArmyObjective { get; private set; }


        private static void SceneManagerOnActiveSceneChanged(Scene arg0, Scene scene)
        {
            // Leaving a scene drops the timer hook and all listeners from the old scene. Otherwise
            // they would keep being called after their objects are gone.
            RoundTimeManager.TimeEndedOnServer -= OnTimeEndedOnServer;
            CleanupObjectives();
            ObjectiveCompletedServer = null;
            ObjectiveProgressedServer = null;
            NewObjectivesStarted = null;
        }

        private static void CleanupObjectives()
        {
            if (ArmyObjective != null)
            {
                ArmyObjective.Dispose();
            }
            if (MonsterObjective != null)
            {
                MonsterObjective.Dispose();
            }
            // Nulling both references means a second cleanup, with no new round in between,
            // disposes nothing.
            ArmyObjective = null;
            MonsterObjective = null;
        }

        /// <summary>
        /// Returns true if validation passed, false otherwise.
        /// </summary>
        /// <param name="segmentData">The <see cref="SegmentData"/> to validate against.</param>
        private static bool ValidateSegmentObjectiveData(SegmentData segmentData)
        {
            // Any missing piece sends the caller to the fallback objectives instead of a partial
            // setup.
            if(segmentData == null)
            {
                Debug.LogWarning($"unable to ValidateSegmentObjectiveData because segmentData is null");
                return false;
            }
            if (segmentData.ArmyObjectiveData == null)
            {
                Debug.LogWarningFormat($"unable to ValidateSegmentObjectiveData because ArmyObjectiveData is null");
                return false;
            }
            if (segmentData.MonsterObjectiveData == null)
            {
                Debug.LogWarningFormat($"unable to ValidateSegmentObjectiveData because MonsterObjectiveData is null");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets up an army and a monster objective as final <see cref="GameObjectiveType"/>.
        /// Those are called "fallback" because they are used as last resort when anything goes wrong with parsing the level designers data.
        /// The fallback objectives should never be expected to be in the released game.
        /// </summary>
        private static void SetupFallbackObjectives()
        {
            // These fallback types are also used directly when InitializeObjectives is called with
            // forceFallbackObjectives.
            ArmyObjective = GameObjectivesFactory.GetGameObjective(GameObjectiveType.KillAllMonsters);
            MonsterObjective = GameObjectivesFactory.GetGameObjective(GameObjectiveType.DestroyDefensePoint);
        }

        private static void TryLoadSegmentObjectivesData()
        {
            var segmentData = SegmentManager.CurrentSegmentData;
            if (!ValidateSegmentObjectiveData(segmentData))
            {
                Debug.LogWarningFormat($"ValidateSegmentObjectiveData failed, initializing fallback game objectives");
                SetupFallbackObjectives();
                return;
            }

            // Both objectives are created from their data's Type before either receives its data.
            // A factory result that does not match the data's type is not checked here.
            ArmyObjective = GameObjectivesFactory.GetGameObjective(segmentData.ArmyObjectiveData.Type);
            MonsterObjective = GameObjectivesFactory.GetGameObjective(segmentData.MonsterObjectiveData.Type);
            ArmyObjective.SetupGameObjectiveData(segmentData.ArmyObjectiveData);
            MonsterObjective.SetupGameObjectiveData(segmentData.MonsterObjectiveData);
        }

        private static void InternalInitializeObjectives()
        {
            // Progress is reset to zero for both sides on every peer, before Init, so listeners
            // start each round from an empty state.
            ObjectiveProgressedServer.SafeInvoke(UnitMetaType.Monster, 0f);
            ObjectiveProgressedServer.SafeInvoke(UnitMetaType.Army, 0f);
            var isClient = WelrenexNetworkManager.IsClient;
            var isServer = WelrenexNetworkManager.IsServer;
            ArmyObjective.Init(isClient, isServer, UnitMetaType.Army);
            MonsterObjective.Init(isClient, isServer, UnitMetaType.Monster);
            
            // Only DestroyCityGameObjective exposes MaxSteps, so the 0-of-MaxSteps step event is
            // raised only for that monster objective.
            var destroyCityGameObjective = MonsterObjective as DestroyCityGameObjective;
            if (destroyCityGameObjective != null)
            {
                ObjectiveStepProgressedServer.SafeInvoke(UnitMetaType.Monster, 0, destroyCityGameObjective.MaxSteps);
            }

            // The completion handlers are hooked after Init. ServerSetup and NewObjectivesStarted
            // follow, so listeners of NewObjectivesStarted see fully hooked objectives.
            MonsterObjective.ObjectiveComplete += OnMonsterObjectiveComplete;
            ArmyObjective.ObjectiveComplete += OnArmyObjectiveComplete;

            ServerSetup(isServer);
            NewObjectivesStarted.SafeInvoke();
        }

        /// <summary>
        /// Must be called after we receive the segment data
        /// </summary>
        public static void InitializeObjectives(bool forceFallbackObjectives = false)
        {
            // Skips waiting for the segment and initializes in the same call.
            if(forceFallbackObjectives)
            {
                SetupFallbackObjectives();
                //init immediatelly
                InternalInitializeObjectives();
                return;
            }
            //wait until segment completely loads
            SegmentManager.WhenSegmentSpawned().Then(() =>
            {
                TryLoadSegmentObjectivesData();
            }).Done(InternalInitializeObjectives);
        }

        private static void ServerSetup(bool isServer)
        {
            if (!isServer)
            {
                return;
            }
            // Removing before adding keeps exactly one subscription, however many rounds call
            // ServerSetup.
            RoundTimeManager.TimeEndedOnServer -= OnTimeEndedOnServer;
            RoundTimeManager.TimeEndedOnServer += OnTimeEndedOnServer;

            // Objective progress is forwarded only on the server. Clients only ever see the zero
            // resets from InternalInitializeObjectives.
            MonsterObjective.ObjectiveProgressedServer += OnMonsterObjectiveProgressedServer;
            ArmyObjective.ObjectiveProgressedServer += OnArmyObjectiveProgressedServer;
        }

        /// <summary>
        /// Invoked when the army objective progressed.
        /// </summary>
        private static void OnArmyObjectiveProgressedServer(float progress)
        {
            ObjectiveProgressedServer.SafeInvoke(UnitMetaType.Army, progress);
        }

        /// <summary>
        /// Invoked when the monster objective progressed.
        /// </summary>
        /// <param name="progress">The curent objective progress.</param>
        private static void OnMonsterObjectiveProgressedServer(float progress)
        {
            ObjectiveProgressedServer.SafeInvoke(UnitMetaType.Monster, progress);
        }

        /// <summary>
        /// The round timer just expired.
        /// Complete the objective and declare the army the winner.
        /// </summary>
        private static void OnTimeEndedOnServer()
        {
            CompleteObjective(UnitMetaType.Army);
        }

        /// <summary>
        /// Invoked when the army objective completed. End the round and declare the army the winner
        /// </summary>
        /// <param name="currentStep">The army's current step.</param>
        /// <param name="maxStep">The army's objective max step.</param>
        private static void OnArmyObjectiveComplete(int currentStep, int maxStep)
        {
            // ObjectiveComplete fires once per step, and only the final step (currentStep ==
            // maxStep) ends the round.
            if (currentStep != maxStep)
            {
                return;
            }
            CompleteObjective(UnitMetaType.Army);
        }

        /// <summary>
        /// Invoked when a monster objective step is completed.
        /// If it is the final step, we complete the objective and end the round, declaring the monster win.
        /// </summary>
        /// <param name="currentStep">The monster's current step.</param>
        /// <param name="maxStep">The monster's objective max step.</param>
        private static void OnMonsterObjectiveComplete(int currentStep, int maxStep)
        {
            // Every monster step is reported, including the final one, before the completion
            // check.
            ObjectiveStepProgressedServer.SafeInvoke(UnitMetaType.Monster, currentStep, maxStep);

            if (currentStep != maxStep)
            {
                return;
            }

            CompleteObjective(UnitMetaType.Monster);
        }

        private static void CompleteObjective(UnitMetaType winningSide)
        {
            // The winner is stored before notifying, so handlers can read LastSideWon.
            LastSideWon = winningSide;
            ObjectiveCompletedServer.SafeInvoke(winningSide);
            // to avoid duplicated complete from Gods Return when Army objective is down , we need to call here 
            ObjectiveCompletedServer = null;
            MonsterObjective.Dispose();
            ArmyObjective.Dispose();
        }
    }
}
