/*
 * Destroys the closest portal's building, sends the first monster unit toward the next objective
 * point, and resolves Success when ActivateNextPoint's promise completes. While the monster
 * travels, its health is watched. Once its life ratio falls to or below the configured minimum, it
 * is made invulnerable. The success exit lifts that invulnerability.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Types;
using Assets.Scripts.World;
using RSG;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_3
{
    public class GamePhaseDefendCitySpectateMonster : TutorialStepBehaviour
    {
        private Promise<StepResult> _promise;
        private BaseUnit _dummyMonster;
        
        /// <summary>
        /// With the default 0.3, invulnerability starts once the monster is at 30% life or less.
        /// </summary>
        [SerializeField][Range(0, 1f)][Tooltip("The killer monster minimum allowed health ratio")]
        private float _killerMonsterMinimumAllowedHealthRatio = 0.3f;

        #region Event Handlers
        
        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            Portal portal = PortalsManager.Instance.CachedClostestPortal;
            // Each link is null-checked, so a missing portal, building or damageable simply skips
            // the kill.
            if (portal != null && portal.Building != null && portal.Building.Damageable != null)
            {
                portal.Building.Damageable.Kill(false);
            }

            // Requires at least one monster unit to exist, and always uses the first in the list.
            _dummyMonster = UnitManager.MonsterUnits[0];
            _dummyMonster.Damageable.HealthChanged += OnKillerMonsterHealthChanged;

            Vector3 killerMonsterTarget = MonoSingleton<ObjectivePointsManager>.instance.GetNextPoint().transform.position;
            TutorialUtil.SetUnitGoToTarget(_dummyMonster, killerMonsterTarget);

            MonoSingleton<ObjectivePointsManager>.instance.ActivateNextPoint(_dummyMonster, false).Done(() =>
            {
                _promise.Resolve(StepResult.Success);
            });

            return _promise;
        }

        private void OnKillerMonsterHealthChanged(Damageable damageable, float f)
        {
            // For example, a LifeRatio of 0.35 is above 0.3 and returns, while 0.3 or lower
            // passes. The handler then unsubscribes itself, so invulnerability is set at most
            // once.
            if (damageable.LifeRatio > _killerMonsterMinimumAllowedHealthRatio) return;
            damageable.HealthChanged -= OnKillerMonsterHealthChanged;
            
            damageable.SetInvulnerability(true);
        }

        protected override void OnStepExitSuccess()
        {
            // Runs whether or not the threshold was ever reached; clearing invulnerability is then
            // a plain reset.
            _dummyMonster.Damageable.SetInvulnerability(false);
        }

        protected override void OnStepExitFailed()
        {
            
        }

        protected override void OnStepUpdate()
        {
            
        }

        protected override void ClearEventsListeners()
        {
            if (_dummyMonster != null && _dummyMonster.Damageable != null)
            {
                // The handler may already have removed itself. Removing a delegate that is not
                // subscribed has no effect on a C# event.
                _dummyMonster.Damageable.HealthChanged -= OnKillerMonsterHealthChanged;
            }
        }
        #endregion
    }
}
