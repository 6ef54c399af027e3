/*
 * Asks the network controls to leave the mounted unit and succeeds whatever the outcome.
 */
using Assets.Scripts.Networking.V2.Player;
using BehaviorDesigner.Runtime.Tasks;

namespace Assets.Scripts.AI.Behaviors
{
    public class UnmountAction : UnitAction<BaseUnit>
    {
        private PlayerNetworkMountableUnitControls _mountableUnitControls;

        public override void OnAwake()
        {
            base.OnAwake();
            _mountableUnitControls = _unit.PlayerController.GetComponent<PlayerNetworkMountableUnitControls>();
        }

        public override TaskStatus OnUpdate()
        {
            // The type passed comes from the player controller's current unit, not from this
            // task's unit.
            _mountableUnitControls.TryLeaveMountableUnit(_unit.PlayerController.Unit.Type);
            return TaskStatus.Success;
        }
    }
}
