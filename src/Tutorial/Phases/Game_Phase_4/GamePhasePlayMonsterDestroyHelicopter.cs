using System;
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Assets.Scripts.World;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_4
{
    /// <summary>
    /// This game tutorial handles the destroy helicopter behaviour. It spawns a dummy helicopter, impedes the user and pointers our to where to best kill the helicopter.
    /// Once the helicopter is down we continue to the next step.
    /// </summary>
    public class GamePhasePlayMonsterDestroyHelicopter : TutorialStepBehaviour
    {
        #region Inspector

        /// <summary>
        /// Seconds between the helicopter's death and the step's success; the same delay holds the
        /// hand pointer until it is stopped.
        /// </summary>
        [Tooltip("The time to wait after killing the helicopter before proceeding to next step")] 
        [SerializeField]
        private float _helicopterKillWaitTime = 1f;
        /// <summary>
        /// Multiplies the main ability range to get the distance at which the ability pointer
        /// appears.
        /// </summary>
        [Tooltip("The range detection factor for the main ability pointer")] 
        [SerializeField]
        private float _pointerMainAbilityRangeDetectionFactor = 3;
        [Range(5f, 20f)]
        [Tooltip("The time to wait before re-displaying the announcement message")]
        [SerializeField] 
        private float _showMessageWaitTimeInterval = 10f;
        [TextArea]
        [SerializeField] 
        private string _attackTheHelicopterMessage = "ATTACK THE\nHELICOPTER!";

        #endregion

        #region Members

        /// <summary>
        /// The spawned dummy helicopter unit we need to kill on this step
        /// </summary>
        private BaseUnit _targetArmyUnit;
        /// <summary>
        /// Are we currently showing the pointer?
        /// </summary>
        private bool _isPointerShown;
        /// <summary>
        /// Our current monster's player main ability range
        /// </summary>
        private float _mainAbilityRange;
        /// <summary>
        /// Our cached closest portal
        /// </summary>
        private Portal _closestPortal;
        /// <summary>
        /// The last time we marked the announcement was displayed;
        /// </summary>
        private float _timeSinceLastDisplayedMessage;

        #endregion
        
        /// <summary>
        /// Called when the step is entered
        /// </summary>
        protected override IPromise<StepResult> OnStepEnter()
        {
            // Stays pending until the helicopter's Died handler resolves it; nothing else in this
            // step completes it.
            Promise<StepResult> promise = new Promise<StepResult>();

            //Getting main ability range
            int abilityIndex = AbilityUtil.GetMainAbilityIndex(PlayerControllerClient.Me.Unit.Type.IsArmyUnitType());
            BaseAbility ability = PlayerControllerClient.Me.Unit.Abilities.GetAbilityByIndex(abilityIndex);

            // Read once on enter, so the pointer distance check uses this value for the whole
            // step.
            _mainAbilityRange = AbilityUtil.GetAbilityRange(ability, false);
            
            //We cache our current portal because we kill it on success
            _closestPortal = PortalsManager.Instance.CachedClostestPortal;
            
            //We spawn the dummy helicopter
            _targetArmyUnit = TutorialUtil.SpawnDummyUnit(UnitType.DummyHelicopter, true);
            
            //We subscribe to the helicopter death so we can continue to the next phase
            _targetArmyUnit.Damageable.Died += damageable =>
            {
                // The wait lets the kill play out before the step succeeds. The hand pointer is
                // stopped here because the update loop may have left it showing.
                WaitFor(_helicopterKillWaitTime).Done(() =>
                {
                    MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
                    promise.Resolve(StepResult.Success);
                });
            };
            
            //We play the hit indication feature on the helicopter unit
            TryPlayIndicationOnHelicopter();
            
            //We try to play the announcement message on screen
            TryPlayMessage();
            
            return promise;
        }

        /// <summary>
        /// Called when the step exits with success
        /// </summary>
        protected override void OnStepExitSuccess()
        {
            // Uses the portal cached on enter, so the portal destroyed is the one that was nearest
            // when the step began.
            DestroyPortal();
            ObjectiveBarrier.RemoveCurrentBarrier();
            MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
        }

        /// <summary>
        /// Destroys the portal
        /// </summary>
        private void DestroyPortal()
        {
            // Returns when no portal was cached or it is already dead, so Kill never runs on a
            // dead building.
            if (_closestPortal == null || !_closestPortal.Building.Damageable.IsAlive)
            {
                return;
            }
            
            // Portals are made invulnerable when the phase initializes, so that is lifted before
            // the kill.
            _closestPortal.Building.Damageable.SetInvulnerability(false);
            _closestPortal.Building.Damageable.Kill(false);
        }

        /// <summary>
        /// Tries to play hit indication on the helicopter players (has effect for our tutorial client player only)
        /// </summary>
        private void TryPlayIndicationOnHelicopter()
        {
            // Skips the effect when the unit has no damageable or indication controller, or is
            // already dead. In that case the Died hook below is not added either.
            if (_targetArmyUnit.Damageable == null || !_targetArmyUnit.Damageable.IsAlive || _targetArmyUnit.Damageable.HitIndicationController == null)
            {
                return;
            }
            
            _targetArmyUnit.Damageable.HitIndicationController.PlayIndicationLooped(5);
            
            // Stops the looped indication when the helicopter dies. This handler exists only when
            // the loop was started.
            _targetArmyUnit.Damageable.Died += damageable => _targetArmyUnit.Damageable.HitIndicationController.Stop();
        }
        
        
        /// <summary>
        /// Called when the step exists with fail
        /// </summary>
        protected override void OnStepExitFailed()
        {
        }

        /// <summary>
        /// Called every frame while this step is being executed
        /// </summary>
        protected override void OnStepUpdate()
        {
            // Called every frame but throttled inside TryPlayMessage to once per
            // _showMessageWaitTimeInterval seconds.
            TryPlayMessage();

            // The early return keeps show and hide mutually exclusive within one frame.
            if (IsTargetArmyUnitInValidRange())
            {
                TryShowPointer();
                return;
            }

            TryHidePointer();
        }

        /// <summary>
        /// Tries to play the attack announcement
        /// </summary>
        private void TryPlayMessage()
        {
            // With the default 10 s interval and a last display at 42 s, the next message plays at
            // 52 s or later. The field starts at 0, so the call on enter plays only once Time.time
            // has reached the interval.
            if (Time.time - _timeSinceLastDisplayedMessage < _showMessageWaitTimeInterval)
            {
                return;
            }
            
            // Stamped before the announcement call, so the timer restarts whatever the
            // announcement's TryPlayMessage then does.
            _timeSinceLastDisplayedMessage = Time.time;
            MonoSingleton<GameUIManager>.instance.InGameAnnouncement.TryPlayMessage(_attackTheHelicopterMessage, false);
        }

        #region Pointers

        /// <summary>
        /// Tries to show the game pointer
        /// </summary>
        private void TryShowPointer()
        {
            // The flag keeps ActivateUiPointer from being called again every frame while the
            // player stays in range.
            if (_isPointerShown)
            {
                return;
            }
            
            _isPointerShown = true;

            MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(HandpointerPositionType.MainAbilityButton, HandpointerAnimationType.Click);
        }

        /// <summary>
        /// Tries to hide the game pointer
        /// </summary>
        private void TryHidePointer()
        {
            // StopHandpointerAnimation runs only on the transition out of range, not every frame.
            if (!_isPointerShown)
            {
                return;
            }

            _isPointerShown = false;

            MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
        }
        
        /// <summary>
        /// Is our target army unit within the main ability range
        /// </summary>
        /// <returns>Is it in range?</returns>
        private bool IsTargetArmyUnitInValidRange()
        {
            float distanceToInteractableObject =
                Vector3.Distance(PlayerControllerClient.Me.Unit.transform.position, _targetArmyUnit.transform.position);

            // Strict less-than over an enlarged range. With a range of 4 and the default factor 3,
            // the pointer shows once the player is closer than 12 units.
            return distanceToInteractableObject < _mainAbilityRange * _pointerMainAbilityRangeDetectionFactor;
        }

        #endregion

        /// <summary>
        /// This method should be used to clear any events listeners from this step behaviour
        /// </summary>
        protected override void ClearEventsListeners()
        {
        }
    }
}
