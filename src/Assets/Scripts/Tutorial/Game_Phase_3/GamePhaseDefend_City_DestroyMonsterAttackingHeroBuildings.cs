/*
 * Runs a tutorial step in which the dummy monster walks to the living hero buildings one at a
 * time, and the step succeeds when that monster dies. On entry the step collects the living hero
 * buildings and subscribes to their deaths. It puts a defend icon on each building and a world
 * indicator on the monster, then sends the monster toward the first building in the list. Each
 * building death removes that building's icon and list entry and retargets the monster to the new
 * first entry. Once the player's unit is alive, the monster's TutorialHealthController is
 * disabled, the player is made invulnerable and the defend message plays.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Types;
using RSG;
using Tutorial.Indicators;
using Types;
using UnityEngine;

namespace Tutorial.Phases.Game_Phase_3
{
    public class GamePhaseDefendCityDestroyMonsterAttackingHeroBuildings : TutorialStepBehaviour
    {
        [Tooltip("The defend announcement message"), TextArea]
        [SerializeField] private string _defendMessage;
        /// <summary>
        /// Living hero buildings in discovery order; the first entry is always the monster's
        /// current target, so removing a dead building advances the sequence.
        /// </summary>
        private readonly List<Building> _heroBuildings = new List<Building>(); 
        /// <summary>
        /// Lets a building's defend icon be found and destroyed when that building dies.
        /// </summary>
        private readonly Dictionary<Building, CanvasFollowWorldObject> _defendIndicatorsDictionary = new Dictionary<Building, CanvasFollowWorldObject>();
        /// <summary>
        /// Set to null after resolving, so the monster's death resolves the step at most once.
        /// </summary>
        private Promise<StepResult> _promise;
        /// <summary>
        /// Taken as the first entry of UnitManager.MonsterUnits; the step needs a monster to
        /// already exist, or the indexing fails.
        /// </summary>
        private BaseUnit _dummyMonster;
        private const float HERO_BUILDING_MINIMUM_ALLOWED_HEALTH_RATIO = 0.3f;

        protected override IPromise<StepResult> OnStepEnter()
        {
            _promise = new Promise<StepResult>();

            var buildings = FindObjectsOfType<Building>();
            foreach (var building in buildings)
            {
                // Only hero-valued buildings that are still alive join the sequence; a dead one
                // would never raise Died again, so it would stay first in the list as an
                // unreachable target.
                if (building.DestructionValueType != DestructionValueType.Hero)
                    continue;
                if (!building.Damageable.IsAlive) 
                    continue;
                
                _heroBuildings.Add(building);

                building.Damageable.Died += HeroBuildingOnDied;
            }

            _dummyMonster = UnitManager.MonsterUnits[0];

            // If the player's unit is dead when the step begins, setup waits for the next unit
            // spawn; otherwise it runs at once. The attack sequence below starts either way.
            if (!PlayerControllerClient.Me.Unit.Damageable.IsAlive)
                PlayerControllerClient.Me.ServerController.UnitSpawned += OnUnitSpawned;
            else
                SetupRespawnedUnit();
            
            ActivateMonsterAttackHeroBuildingsSequence();

            return _promise;
        }
        
        private void OnUnitSpawned(PlayerControllerServer playerControllerServer, BaseUnit baseUnit)
        {
            // Unsubscribes before setup so that only the first spawn after entry triggers it.
            PlayerControllerClient.Me.ServerController.UnitSpawned -= OnUnitSpawned;
            
            SetupRespawnedUnit();
        }

        private void SetupRespawnedUnit()
        {
            // Disables the TutorialHealthController that the initialize step attached to the
            // monster with a minimum allowed health ratio; if no such component is attached,
            // nothing happens.
            TryDisableDummyMonsterHealthControl();
            
            PlayerControllerClient.Me.Unit.Damageable.SetInvulnerability(true);

            GameUIManager.instance.InGameAnnouncement.TryPlayMessage(_defendMessage, true);
        }

        private void HeroBuildingOnDied(Damageable damageable)
        {
            // The icon, the subscription and the list entry are dropped before retargeting, so
            // SetupAttackOnNextHeroBuilding sees only survivors; e.g. with [A, B, C], A dying
            // sends the monster to B.
            TryDestroyDefendIconIndicator(damageable.Building);

            damageable.Died -= HeroBuildingOnDied;

            _heroBuildings.Remove(damageable.Building);

            SetupAttackOnNextHeroBuilding();
        }

        private void TryDestroyDefendIconIndicator(Building building)
        {
            // Returns quietly when the building has no icon registered.
            if (!_defendIndicatorsDictionary.TryGetValue(building, out var defendIndicator))
                return;

            Destroy(defendIndicator.gameObject);
            _defendIndicatorsDictionary.Remove(building);
        }
        
        private void TryDisableDummyMonsterHealthControl()
        {
            var healthController = _dummyMonster.GetComponent<TutorialHealthController>();
            if (healthController == null)
                return;

            healthController.Disable();
        }

        /// <summary>
        /// Indicators are created before targeting starts. The death subscription comes last, and
        /// this step resolves only through that subscription.
        /// </summary>
        private void ActivateMonsterAttackHeroBuildingsSequence()
        {
            SetupMonsterTargetIndicator();
            SetupHeroBuildingsDefendIndicators();
            SetupAttackOnNextHeroBuilding();
            
            _dummyMonster.Damageable.Died += OnDummyMonsterDied;
        }

        private void OnDummyMonsterDied(Damageable damageable)
        {
            damageable.Died -= OnDummyMonsterDied;

            // Guards against a second resolve after the step has already completed.
            if (_promise == null) 
                return;

            _promise.Resolve(StepResult.Success);
            _promise = null;
        }
        
        private void SetupMonsterTargetIndicator()
        {
            TutorialIndicatorManager.instance.CreateWorldIndicator(
                _dummyMonster.CameraController.CameraFollowTarget,
                1.0f);
        }

        private void SetupHeroBuildingsDefendIndicators()
        {
            for (int i = 0; i < _heroBuildings.Count; i++)
            {
                var heroBuilding = _heroBuildings[i];
                var defendIndicator = TutorialIndicatorManager.instance.CreateDefendIconIndicator(heroBuilding.transform);
                _defendIndicatorsDictionary.Add(heroBuilding, defendIndicator);
            }
        }

        private void SetupAttackOnNextHeroBuilding()
        {
            // FirstOrDefault yields null on an empty list, so once every hero building is
            // destroyed the monster gets no new target.
            var nextBuilding = _heroBuildings.FirstOrDefault();
            if (nextBuilding == null)
                return;
            
            TutorialUtil.SetUnitGoToTarget(_dummyMonster, nextBuilding.transform.position);
        }

        protected override void OnStepExitSuccess()
        {
            TutorialIndicatorManager.instance.DestroyAllIndicators();
            CobraStateMachine.Instance.SetGlobalState(GameStateType.RoundOver, false);
            TutorialFlowManager.instance.CompleteCurrentGamePhase();
        }

        protected override void OnStepExitFailed()
        {
        }

        protected override void OnStepUpdate()
        {
        }

        /// <summary>
        /// Buildings that already died unsubscribed themselves in HeroBuildingOnDied and left the
        /// list, so this loop covers only survivors. The null checks use Unity's overloaded ==
        /// operator, which also treats destroyed objects as null.
        /// </summary>
        protected override void ClearEventsListeners()
        {
            foreach (var heroBuilding in _heroBuildings)
            {
                if (heroBuilding == null || heroBuilding.Damageable == null) 
                    continue;
                
                heroBuilding.Damageable.Died -= HeroBuildingOnDied;
            }

            if (_dummyMonster != null && _dummyMonster.Damageable != null)
                _dummyMonster.Damageable.Died -= OnDummyMonsterDied;

            if (PlayerControllerClient.Me != null && PlayerControllerClient.Me.ServerController != null)
                PlayerControllerClient.Me.ServerController.UnitSpawned -= OnUnitSpawned;
        }
    }
}
