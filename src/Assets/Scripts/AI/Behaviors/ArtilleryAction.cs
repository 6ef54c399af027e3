/*
 * Artillery behavior task that finds the nearest enemy in the shared unit data and raises this
 * ability's firing flag while that enemy is within range and artillery mode is not yet active.
 */
using Utils;

namespace Assets.Scripts.AI.Behaviors
{
    public class ArtilleryAction : BehaviorDesigner.Runtime.Tasks.Action
    {
        private BaseUnit _unit;
        private float _fireRange;
        public SharedUnitData UnitData;
        public SharedBoolArray IsFiring;
        public BehaviorDesigner.Runtime.SharedInt AbilityIndex;

        public override void OnAwake()
        {
            base.OnAwake();
            
            _unit = GetComponent<BaseUnit>();
            // The range is read once here from the ability at AbilityIndex, so a later change to
            // AbilityIndex does not update it.
            _fireRange = BotUtil.GetBotAbilityRange(_unit.Abilities.GetAbilityByIndex(AbilityIndex.Value));
        }
        
        public override BehaviorDesigner.Runtime.Tasks.TaskStatus OnUpdate()
        {
            var enemyData = AiTools.FindNearestEnemy(UnitData.Value);
            if(enemyData == null || enemyData.Unit == null)
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;

            // Once artillery mode is on, the firing request is withdrawn and the task succeeds.
            if (_unit.ArtilleryController.IsArtilleryMode)
            {
                IsFiring.Value[AbilityIndex.Value] = false;
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Success;
            }
            
            var distance = UnityEngine.Vector3.Distance(enemyData.Unit.transform.position, transform.position);
            // Being out of range fails without touching the flag, so a flag set on an earlier tick
            // stays raised.
            if (distance > _fireRange)
                return BehaviorDesigner.Runtime.Tasks.TaskStatus.Failure;

            IsFiring.Value[AbilityIndex.Value] = true;
            return BehaviorDesigner.Runtime.Tasks.TaskStatus.Running;
        }
    }
}
