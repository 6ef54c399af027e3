/*
 * Shared variable holding player input commands, with an implicit conversion so a
 * PlayerInputCommandInput can be assigned where a SharedControllerInput is expected.
 */
using Assets.Scripts.Networking.V2.Player;
using System;

namespace Assets.Scripts.AI.Behaviors
{
	[Serializable]
	public class SharedControllerInput : BehaviorDesigner.Runtime.SharedVariable<PlayerInputCommandInput>
	{
        public static implicit operator SharedControllerInput(PlayerInputCommandInput value)
        {
            var sharedControllerInput = new SharedControllerInput();
            sharedControllerInput.Value = value;
            return sharedControllerInput;
        }
    }
}
