/*
 * Scores a monster unit's destruction. Destroying a unit gives a flat Kill score. Destroying a
 * building gives Destruction score proportional to the building's destruction value, normalised by
 * the Normal value from the city-destruction objective.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Game.Objectives;
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using Game.Data;
using UnityEngine;


namespace Assets.Scripts.Score.Handlers
{
    public class DestructionScoreHandler : BaseScoreHandler
    {
        private float scoreMultiplier = 1f;

        public override void OnStartServer()
        {
            base.OnStartServer();
            GetComponent<BaseUnit>().EventHandler.DestructionCaused += OnDestructionCaused;
            // Read once at server start, so the monster objective must already be set; a later
            // change is not picked up.
            SetScoreMultiplier();
        }

        private void SetScoreMultiplier()
        {
            var objective = GameObjectiveManager.MonsterObjective as DestroyCityGameObjective;
            if (objective == null)
            {
                return;
            }
            
            for (var i = 0; i < objective.GameObjectiveData.DestructionValueDataList.Count; i++)
            {
                var destructionValueData = objective.GameObjectiveData.DestructionValueDataList[i];
                if (destructionValueData.Type != global::Types.DestructionValueType.Normal)
                {
                    continue;
                }
                
                // Only the first Normal entry counts. For example, a Value of 50 gives 0.02, so a
                // building worth 200 scores 4 times MonsterBuildingsDestroyedScoreModifier.
                // Without such an entry or objective, the multiplier stays 1.
                scoreMultiplier = 1f / destructionValueData.Value;
                break;
            }
        }

        private void OnDestructionCaused(BaseAbility baseAbility, Damageable damageable)
        {
            if (damageable.BaseUnit != null) //this is either a monster or a tank
            {
                IncreaseScore(ScoreGainType.Kill, ScoreManager.MonsterUnitsDestroyedScoreModifier, baseAbility, damageable.BaseUnit.netId.Value);
            }
            else if (damageable.Building != null)
            {
                var destructionValueMultiplier = ScoreManager.MonsterBuildingsDestroyedScoreModifier * scoreMultiplier * damageable.Building.DestructionValue;
                IncreaseScore(ScoreGainType.Destruction, destructionValueMultiplier, baseAbility);
            }
        }
    }
}
