/*
 * Round restart used for unit preview. On the server it picks a testing-facility segment by
 * whether the previewed unit is a monster type. It then runs the base restart, spawns that
 * segment, and sets the global state to Running. The other hooks only warn when run on the wrong
 * side.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.Tutorial_States
{
	public class UnitPreviewRestartRoundState : BaseRestartRoundState
	{
		/// <summary>
		/// Segment name pattern whose {0} is filled with either Monster or Army.
		/// </summary>
		private const string UNIT_PREVIEW_SEGMENT = "Testing_Facility_{0}";

		[Server]
		protected override void OnServerEnter()
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.UnitPreviewRestartRoundState::OnServerEnter()' called on client");
				return;
			}
			// The segment is chosen before the restart begins, so it follows the unit type at
			// entry. A monster unit gives "Testing_Facility_Monster", and any other unit gives
			// "Testing_Facility_Army".
			string segmentToSpawn = string.Format("Testing_Facility_{0}", UnitTypeExtensions.IsMonsterUnitType(UnitPreviewManager.UnitToTest) ? "Monster" : "Army");
			// Running is set only after both the restart promise and the segment spawn promise
			// resolve.
			base.InternalRestartGameServer().Then(() => NetworkedSegmentManager.Instance.SpawnSegmentServerPromise(segmentToSpawn)).Done(delegate
			{
				CobraStateMachine.Instance.SetGlobalState(GameStateType.Running);
			});
		}

		[Server]
		protected override void OnServerExit()
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.UnitPreviewRestartRoundState::OnServerExit()' called on client");
			}
		}

		[Client]
		protected override void OnClientEnter()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.UnitPreviewRestartRoundState::OnClientEnter()' called on server");
			}
		}

		[Client]
		protected override void OnClientExit()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.UnitPreviewRestartRoundState::OnClientExit()' called on server");
			}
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
