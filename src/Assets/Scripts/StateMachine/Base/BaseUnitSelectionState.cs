/*
 * Base for the unit-selection state: it reports UnitSelection as its state type, which is how the
 * state machine finds it by type, and leaves all syncing to the base.
 */
using Assets.Scripts.Data;
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.Networking;
using EventType = Analytics.EventType;

namespace Assets.Scripts.StateMachine.Base
{
	public abstract class BaseUnitSelectionState : BaseNetworkedGameState
	{
		public override GameStateType GameStateType => GameStateType.UnitSelection;

		#region Networking
		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			bool result = false;
			result |= base.OnSerialize(writer, forceAll);
			return result;
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			base.OnDeserialize(reader, initialState);
		}
		#endregion
	}
}
