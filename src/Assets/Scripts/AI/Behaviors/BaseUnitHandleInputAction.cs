/*
 * Feeds the shared controller input into the BaseUnit's HandleInput each tick and then resets it,
 * so each command is applied once.
 */
using System;
using Assets.Scripts.Networking.V2.Player;
using BehaviorDesigner.Runtime.Tasks;

namespace Assets.Scripts.AI.Behaviors
{
    public class BaseUnitHandleInputAction : BehaviorDesigner.Runtime.Tasks.Action
    {
        public SharedControllerInput Input;
        private BaseUnit _unit;

        public override void OnAwake()
        {
            base.OnAwake();
            _unit = GetComponent<BaseUnit>();
            if (_unit == null)
                throw new Exception($"No unit component found on {nameof(BaseUnitHandleInputAction)} ({gameObject.name})!");
        }

        public override TaskStatus OnUpdate()
        {
            // The first tick only creates an empty input object for other tasks to fill; nothing
            // reaches the unit until the next tick.
            if (Input.Value == null)
                Input.SetValue(new PlayerInputCommandInput());
            else
            {
                _unit.HandleInput(Input.Value, true);
                Input.Value.Reset();
            }
            return TaskStatus.Success;
        }
    }
}
