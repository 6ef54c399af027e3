using System;
using System.Collections.Generic;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_4
{
    /// <summary>
    /// This game tutorial spawns dummy bots on game start. Spwned Helicopters and Soldiers that will be respawnable on being killed
    /// </summary>
    public class GamePhasePlayMonsterSetupRespawnableUnits : TutorialStepBehaviour
    {
        #region Inspector

        [Tooltip("The amount of Helicopter bot units we should spawn")]
        [SerializeField] 
        private int _amountOfHelicopterBots = 3;
        [Tooltip("The amount of Soldier bot units we should spawn")]
        [SerializeField]
        private int _amountOfSoldierBots = 3;
        [Tooltip("The minimum respawn time for the bots")]
        [Range(2, 5)]
        [SerializeField] 
        private float _minimumRespawnTime = 5; 
        [Range(7, 12)]
        [Tooltip("The maximum respawn time for the bots")]
        [SerializeField]
        private float _maximumRespawnTime = 10;
        [Tooltip("The maximum number of allowed respawnable bots")]
        [Range(0, 6)]
        [SerializeField] 
        private int _respawnableBotsMaximumAmount = 2;

        #endregion

        #region Members

        /// <summary>
        /// All of our spawned bot units
        /// </summary>
        private readonly List<BaseUnit> _bots = new List<BaseUnit>();

        #endregion

        /// <summary>
        /// Called when the step is entered
        /// </summary>
        protected override IPromise<StepResult> OnStepEnter()
        {
            Promise<StepResult> promise = new Promise<StepResult>();
            // Helicopters spawn before soldiers. The respawn cap is not checked here, so with the
            // defaults all 3 helicopters and 3 soldiers spawn if the game is Running.
            for (int i = 0; i < _amountOfHelicopterBots; ++i)
            {
                TrySpawnDummyBot(UnitType.DummyHelicopter);
            }
            
            for (int i = 0; i < _amountOfSoldierBots; ++i)
            {
                TrySpawnDummyBot(UnitType.DummySoldier);
            }
            
            // Resolves at once. Respawning goes on through the Died handlers after this step ends.
            promise.Resolve(StepResult.Success);
            return promise;
        }

        /// <summary>
        /// Trys to spawn a dummy bot from a given unit type if we haven't reached the maximum amount of spawnable bots yet
        /// </summary>
        /// <param name="unitType">The unit type to spawn</param>
        private void TrySpawnDummyBot(UnitType unitType)
        {
            if (!CheckIfCanSpawnBot())
            {
                return;
            }

            BaseUnit unit = TutorialUtil.SpawnDummyUnit(unitType, true);
            _bots.Add(unit);
            // Every bot, initial or respawned, feeds its death back into the respawn logic.
            unit.Damageable.Died += OnArmyBotDied;
        }

        /// <summary>
        /// Called when one of our bot units dies
        /// </summary>
        /// <param name="damageable">The damageable component of the unit</param>
        private void OnArmyBotDied(Damageable damageable)
        {
            _bots.Remove(damageable.BaseUnit);
            // The type is kept so the replacement is of the same kind.
            UnitType unitType = damageable.BaseUnit.Type;
            // Respawn is scheduled only while fewer than the cap remain alive. With 6 bots and a
            // cap of 2, the first four deaths leave 5, 4, 3 and 2 and respawn nothing. The fifth
            // leaves 1 and schedules one.
            if (_bots.Count >= _respawnableBotsMaximumAmount)
            {
                return;
            }

            // The float overload of Random.Range includes both ends, so the defaults give 5 to 10
            // s.
            float timeUntilRespawn = UnityEngine.Random.Range(_minimumRespawnTime, _maximumRespawnTime);
            PromiseUtils.WaitFor(timeUntilRespawn).Done(() =>
            {
                // The game state is checked again when the timer fires, so a respawn due after the
                // game stops running does nothing.
                TrySpawnDummyBot(unitType);
            });
        }
        
        /// <summary>
        /// Checks if we can spawn a bot or is the game still not running?
        /// </summary>
        /// <returns></returns>
        private bool CheckIfCanSpawnBot()
        {
            return CobraStateMachine.Instance != null && CobraStateMachine.Instance.GameState == GameStateType.Running;
        }

        /// <summary>
        /// Called when the step exits with success
        /// </summary>
        protected override void OnStepExitSuccess()
        {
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
