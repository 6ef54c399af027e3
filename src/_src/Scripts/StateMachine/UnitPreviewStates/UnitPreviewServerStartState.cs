/*
 * Server-start state for the unit preview. On the server, once the local player controller is
 * assigned, it moves the global state machine to RestartRound. On the client it closes the waiting
 * canvas if one exists and hides the timer text, minimap and suicide button. The exit hooks are
 * empty.
 */
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.Types;
using Assets.Scripts.UI.Lobby;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.UnitPreviewStates
{
	public class UnitPreviewServerStartState : BaseIdleGameServerState
	{
		protected override void OnServerEnter()
		{
			PlayerControllerClient.WhenLocalControllerAssigned().Done(delegate
			{
				CobraStateMachine.Instance.SetGlobalState(GameStateType.RestartRound);
			});
		}

		protected override void OnServerExit()
		{
		}

		protected override void OnClientEnter()
		{
			// The waiting canvas may not exist in this scene, so it is closed only when present.
			if (MonoSingleton<WaitingCanvas>.instance != null)
			{
				MonoSingleton<WaitingCanvas>.instance.Close();
			}
			MonoSingleton<MetaTopBarUIManager>.instance.SetTimerTextVisibility(false);
			MonoSingleton<GameUIManager>.instance.SetMiniMap(false);
			MonoSingleton<GameUIManager>.instance.SetSuicideButton(false);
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
