/*
 * Unit-selection state for the tutorial whose four enter and exit hooks are all empty, so entering
 * or leaving it changes nothing on the server or the client. It adds no networked data and passes
 * serialization through to the base class.
 */
using Assets.Scripts.StateMachine.Base;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.Tutorial_States
{
	public class TutorialUnitSelectionState : BaseUnitSelectionState
	{
		protected override void OnServerEnter()
		{
		}

		protected override void OnServerExit()
		{
		}

		protected override void OnClientEnter()
		{
		}

		protected override void OnClientExit()
		{
		}

		private void UNetVersion()
		{
		}

		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			bool result = default(bool);
			bool flag = base.OnSerialize(writer, forceAll);
			return result || flag;
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			base.OnDeserialize(reader, initialState);
		}
	}
}
