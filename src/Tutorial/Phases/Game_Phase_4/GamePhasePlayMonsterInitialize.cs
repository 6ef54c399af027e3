using System;
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Assets.Scripts.World;
using MideRel.Extensions;
using RSG;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Tutorial.Phases.Game_Phase_4
{
    /// <summary>
    /// This game step initializes the tutorial phase, Setting our monster player according to the tutorial needs
    /// </summary>
    public class GamePhasePlayMonsterInitialize : TutorialStepBehaviour
    {
        #region Inspector

        [Tooltip("The time we wait, after unit has reached the minimum allowed health ratio, before marking the unit as vulnerable again")]
        [Range(5, 15)]
        [SerializeField] 
        private float _waitDurationBeforeMarkingUnitAsVulnerable = 10f;
        /// <summary>
        /// A fraction from 0 to 1. With the defaults, 0.3 of 2000 health is 600.
        /// </summary>
        [Tooltip("The minimum allowd health ratio of the monster player unit")]
        [Range(0, 1)] 
        [SerializeField]
        private float _monsterPlayerMinimumAllowedHealthRatio = 0.3f;
        [Tooltip("The amount of health the monster player should start with")]
        [Range(200, 3000)]  [SerializeField] 
        private float _monsterPlayerHealthAmount = 2000f;
        [Tooltip("The smash ability cooldown")]
        [Range(0, 12)]  
        [SerializeField] 
        private float _smashAbilityCooldownTime = 5f;

        #endregion

        /// <summary>
        /// Called when the step is entered
        /// </summary>
        protected override IPromise<StepResult> OnStepEnter()
        {
            // Resolved only by the spawn input lock timer below, independently of the unit spawn
            // callback.
            Promise<StepResult> promise = new Promise<StepResult>();
            
            //Subscribing to game win. We need to subscribe to this in order to stop declare victory after we have completed our game...
            GameObjectiveManager.ObjectiveCompletedServer += OnObjectiveCompletedServer;
            // Both handlers are removed in OnActiveSceneChanged, not in ClearEventsListeners. They
            // outlive this step until the scene changes.
            SceneManager.activeSceneChanged += OnActiveSceneChanged;

            //This will make sure the big portal cinematic will be shown to the player after we spawn.
            SetPortalsInvulnerability();

            //We hide the meta top bar to make sure it is not visible in game phase
            MonoSingleton<MetaTopBarUIManager>.instance.SetVisibility(false);

            //We spawn a dummy to make sure all navmesh modifiers and nav mesh settings are initialized
            BaseUnit dummySoldierUnit = TutorialUtil.SpawnDummyUnit(UnitType.DummySoldier, true);
            // One of each dummy type is spawned so navmesh setup covers both. Both are destroyed
            // right after.
            BaseUnit dummyHelicopterUnit = TutorialUtil.SpawnDummyUnit(UnitType.DummyHelicopter, true);
            
            //We destroy the spawned test dummy units
            NetworkServer.Destroy(dummySoldierUnit.gameObject);
            // NetworkServer.Destroy removes the objects on the server and on connected clients.
            NetworkServer.Destroy(dummyHelicopterUnit.gameObject);
            
            //We make sure the minimap is visible
            MonoSingleton<GameUIManager>.instance.SetMiniMap(true);
            
            //Spawning the player 
            PlayerControllerClient.Me.ServerController.SpawnUnit(new UnitEquippedItems(UnitType.Bruiser), null).Done((BaseUnit unit) =>
            {
                // Setup waits for the spawn promise because it reads
                // PlayerControllerClient.Me.Unit and its abilities.
                SetupTutorialMonsterPlayer();
            });
            
            //Initaiting the monster spawn cinematic
            MonoSingleton<CameraManager>.instance.InitiateMonsterSpawnCinematicSequence();
            //We mark this phase as finished when the player unit is spawned and he is controllable
            WaitFor(PlayerControllerClient.Me.Unit.SpawnController.GetSpawnInputLockTime()).Done(() => { promise.Resolve(StepResult.Success); });
            
            return promise;
        }

        /// <summary>
        /// Called when our active scene has changed, we use this to unsubscribe from a monster round win...
        /// </summary>
        /// <param name="arg0"></param>
        /// <param name="scene"></param>
        private void OnActiveSceneChanged(Scene arg0, Scene scene)
        {
            // Unhooks both handlers on the first scene change, so neither fires in a later scene.
            GameObjectiveManager.ObjectiveCompletedServer -= OnObjectiveCompletedServer;
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;  
        }

        /// <summary>
        /// Called when one of the players has won the game
        /// </summary>
        /// <param name="unitMetaType">The type of the player who won</param>
        private void OnObjectiveCompletedServer(UnitMetaType unitMetaType)
        {
            //We need to ignore object completed from none players
            if (unitMetaType == UnitMetaType.None)
            {
                return;
            }

            // Unsubscribed first, so a second completion event cannot end the round or complete
            // the phase again.
            GameObjectiveManager.ObjectiveCompletedServer -= OnObjectiveCompletedServer;
            
            CobraStateMachine.Instance.SetGlobalState(GameStateType.RoundOver, false);
            MonoSingleton<TutorialFlowManager>.instance.CompleteCurrentGamePhase();
        }

        /// <summary>
        /// Sets the portals invulnerability - make all portals invulnerable
        /// </summary>
        private void SetPortalsInvulnerability()
        {
            var portals = PortalsManager.Instance.AvailablePortals;
            // A null or empty list leaves every portal untouched.
            if (portals.IsNullOrEmpty()) { return; }

            for (int i = 0; i < portals.Count; ++i)
            {
                var portal = portals[i];
                portal.Building.Damageable.SetInvulnerability(true);
            }
        }
        
        /// <summary>
        /// Called when our game player has been spawned - we use this to setup our game player units parameters
        /// </summary>
        private void SetupTutorialMonsterPlayer()
        {
            //We set the ability cooldown time
            int abilityIndex = AbilityUtil.GetMainAbilityIndex(PlayerControllerClient.Me.Unit.Type.IsArmyUnitType());
            
            BaseAbility ability = PlayerControllerClient.Me.Unit.Abilities.GetAbilityByIndex(abilityIndex);

            // Only a BaseMonsterDamageAbility gets the tutorial cooldown; other main abilities
            // keep their own.
            BaseMonsterDamageAbility monsterAbility = ability as BaseMonsterDamageAbility;
            if (monsterAbility != null)
            {
                monsterAbility.Cooldown.CooldownTime = _smashAbilityCooldownTime;
                // Reset comes after the new CooldownTime is set, so it runs with the tutorial
                // value.
                monsterAbility.Cooldown.Reset();
            }
            
            //Init Player's health
            PlayerControllerClient.Me.Unit.Damageable.InitDynamicLife(UnitMetaType.Army, _monsterPlayerHealthAmount);

            //Adding unit health controller s owe can mark unit as vulnerable when it takes damage
            PlayerControllerClient.Me.Unit.gameObject.AddComponent<TutorialHealthController>().Setup(_monsterPlayerMinimumAllowedHealthRatio, _waitDurationBeforeMarkingUnitAsVulnerable, true);
        }

        /// <summary>
        /// Called when the step exits with success
        /// </summary>
        protected override void OnStepExitSuccess()
        {
            //We make sure the movement joystick fire maneuver input are available
            MonoSingleton<ControlManager>.instance.SetMovementJoystick(true);
            // Controls are enabled on exit, which happens only after the spawn input lock wait has
            // passed.
            MonoSingleton<ControlManager>.instance.SetFireControls(true);

            //We make sure the user can only use the first ability in the tutorial 
            MonoSingleton<ControlManager>.instance.SetAbilityButtons(false);
            // All ability buttons are disabled first, then index 0 alone is enabled. Reversing the
            // order would leave every button off.
            MonoSingleton<ControlManager>.instance.SetAbilityButton(0, true);
        }

        /// <summary>
        /// Called when the step exits with fail
        /// </summary>
        protected override void OnStepExitFailed()
        {
        }

        /// <summary>
        /// Called every frame while this step is being executed
        /// </summary>
        protected override void OnStepUpdate()
        {
        }

        /// <summary>
        /// This method should be used to clear any events listeners from this step behaviour
        /// </summary>
        protected override void ClearEventsListeners()
        {
        }
    }
}
