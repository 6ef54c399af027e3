/*
 * Succeeds while the BaseMonster on this object is burrowed and fails otherwise, caching the
 * component once at awake.
 */
using BehaviorDesigner.Runtime.Tasks;

namespace Assets.Scripts.AI.Behaviors
{
    public class IsBurrowedConditional : Conditional
    {
        private BaseMonster _unit;

        public override void OnAwake()
        {
            _unit = GetComponent<BaseMonster>();
        }

        public override TaskStatus OnUpdate()
        {
            return _unit.IsBurrowed ? TaskStatus.Success : TaskStatus.Failure;
        }
    }
}
