/*
 * Behaviour tree condition that succeeds when the shared target list holds at least one entry
 * whose unit exists and is alive, and fails otherwise.
 */
using BehaviorDesigner.Runtime.Tasks;


namespace Assets.Scripts.AI.Behaviors
{
    public class AreThereEnemiesConditional : Conditional
    {
        public SharedUnitData UnitData;

        public override TaskStatus OnUpdate()
        {
            if (UnitData.Value.Count == 0)
                return TaskStatus.Failure;

            var target = AiTools.FindNearestEnemy(UnitData.Value);

            if (target == null)
                return TaskStatus.Failure;

            return TaskStatus.Success;
        }
    }
}
