/*
 * Lets the player move and fire, turns on the minimap, makes the player invulnerable, and points
 * the player toward the monster. It points the way with an off-screen indicator bound to the
 * monster and a left Go indicator. The step succeeds when the promise from activating the next
 * objective point completes. Each update pulses the monster's minimap icon and the off-screen
 * indicator, at most once per pulsation interval, and exiting stops the Go indicator.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Types;
using Assets.Scripts.UI;
using Assets.Scripts.Units;
using RSG;
using UI;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_3
{
    public class GamePhaseDefendCityIntroduceMiniMapAndMoveToWaypoint : TutorialStepBehaviour
    {
        /// <summary>
        /// Seconds between pulses, measured with Time.time.
        /// </summary>
        [Range(2, 8), Tooltip("The amount of time between each indicatiors pulsation iteration"), SerializeField] private float _pulsationInterval = 1.5f;
        private BaseUnit _dummyMonster;
        /// <summary>
        /// Starts at 0, so the first update after at least one interval of game time pulses at
        /// once; e.g. at Time.time 10.0 with a 1.5 interval, it pulses and the next pulse comes at
        /// 11.5.
        /// </summary>
        private float _lastPulsationTime;
        private OutOfScreenIndicator _outOfScreenIndicator;
        
        protected override IPromise<StepResult> OnStepEnter()
        {
            var promise = new Promise<StepResult>();

            ControlManager.instance.SetMovementJoystick(true);
            ControlManager.instance.SetFireControls(true);

            GameUIManager.instance.SetMiniMap(true);
            
            PlayerControllerClient.Me.Unit.Damageable.SetInvulnerability(true);
            
            _dummyMonster = UnitManager.MonsterUnits[0];
            
            _outOfScreenIndicator = OutOfScreenIndicatorManager.instance.BindToTarget(_dummyMonster.transform);
            GoIndicatorUI.instance.Play(AnimatorConsts.AnimatorParameterName.LeftGoIndicator);

            // Activates the next objective point with no unit, and resolves Success when the
            // returned promise is done.
            ObjectivePointsManager.instance.ActivateNextPoint(null, true).Done(() => promise.Resolve(StepResult.Success));
            return promise;
        }

        protected override void OnStepExitSuccess()
        {
            GoIndicatorUI.instance.Stop();
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
            TryPulseIndicators();
        }

        protected override void ClearEventsListeners()
        {
        }

        private void TryPulseIndicators()
        {
            // Returns early until a full interval has passed since the last pulse.
            if (Time.time - _lastPulsationTime < _pulsationInterval) 
                return;

            _lastPulsationTime = Time.time;
            
            GameUIManager.instance.MiniMapUi.GetUnitMiniMapIndicator(UnitType.DummyMonster).Pulse();
            _outOfScreenIndicator.Pulse();
        }
    }
}
