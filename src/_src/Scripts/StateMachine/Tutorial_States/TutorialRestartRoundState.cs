/*
 * Tutorial version of the round-restart state. On the server it runs the base restart, then spawns
 * the segment chosen by the tutorial flow. Only after that spawn promise resolves does it set the
 * global state to Running. The client hooks and the server exit hook only log a warning when run
 * on the wrong side.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Types;
using RSG;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.Tutorial_States
{
	public class TutorialRestartRoundState : BaseRestartRoundState
	{
		[Server]
		protected override void OnServerEnter()
		{
			// Without an active server the restart chain is skipped entirely, so nothing here
			// moves the state machine forward.
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialRestartRoundState::OnServerEnter()' called on client");
				return;
			}
			// The segment lambda runs only after the base restart resolves, so the tutorial
			// segment is read at that point rather than on entry. Running is set only after both
			// the restart and the segment spawn have finished.
			base.InternalRestartGameServer().Then(() => NetworkedSegmentManager.Instance.SpawnSegmentServerPromise(TutorialFlowManager.GetTutorialSegment())).Done(delegate
			{
				CobraStateMachine.Instance.SetGlobalState(GameStateType.Running);
			});
		}

		[Server]
		protected override void OnServerExit()
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialRestartRoundState::OnServerExit()' called on client");
			}
		}

		[Client]
		protected override void OnClientEnter()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialRestartRoundState::OnClientEnter()' called on server");
			}
		}

		[Client]
		protected override void OnClientExit()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialRestartRoundState::OnClientExit()' called on server");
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
