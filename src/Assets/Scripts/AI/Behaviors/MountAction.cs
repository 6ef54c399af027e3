/*
 * Asks the network controls to put this humanoid into the mountable unit its detector currently
 * sees, and fails when none is available.
 */
using Assets.Scripts.Networking.V2.Player;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace Assets.Scripts.AI.Behaviors
{
    public class MountAction : UnitAction<BaseHumanoidUnit>
    {
        private PlayerNetworkMountableUnitControls _mountableUnitControls;

        public override void OnAwake()
        {
            base.OnAwake();
            // Without a unit, the controls reference stays null.
            if (_unit == null) return;
            _mountableUnitControls = _unit.PlayerController.GetComponent<PlayerNetworkMountableUnitControls>();
        }

        public override TaskStatus OnUpdate()
        {
            var mountableUnit = _unit.FreeMountableUnitDetector.CurrentMountableUnit;
            if (mountableUnit == null)
            {
                return TaskStatus.Failure;
            }
     
            // Success means the request was sent, not that mounting has finished.
            _mountableUnitControls.EnterMountableUnitRequest(mountableUnit.netId.Value);
            return TaskStatus.Success;
        }
    }
}
