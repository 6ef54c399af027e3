/*
 * Server and client hooks for the tutorial's idle state. On the server, entering waits for the
 * local player controller to be assigned and then moves the global state machine to RestartRound.
 * If that wait fails, it logs the tutorial game phase and the active scene names and shows the
 * tutorial error popup. On the client, entering hides the timer text, movement joystick, fire
 * controls, minimap, return-to-lobby button and suicide button. The exit hooks only log a warning
 * when run on the wrong side.
 */
using System.Linq;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.Tutorial_States
{
	public class TutorialIdleGameServerState : BaseIdleGameServerState
	{
		[Server]
		protected override void OnServerEnter()
		{
			// The early return means no promise chain is set up when no server is active, so this
			// path never advances the state machine; it only logs a warning.
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialIdleGameServerState::OnServerEnter()' called on client");
				return;
			}
			PlayerControllerClient.WhenLocalControllerAssigned().Catch(delegate(global::System.Exception exception)
			{
				// Joins the names of all active scenes with commas, so two active scenes A and B
				// give "A,B" in the log line below.
				string value = string.Join(",", SceneUtil.GetActiveScenesInHierarchy().Select((UnityEngine.SceneManagement.Scene scene) => scene.name).ToArray());
				Debug.LogErrorFormat("LocalPlayerController was not assigned, GamePhase: {0}, ActiveScenes: {1}", TutorialFlowManager.CurrentTutorialGamePhase, value);
				TutorialFlowManager.PromptTutorialErrorPopup();
			}).Done(delegate
			{
				// This runs only once the wait for the controller resolves.
				CobraStateMachine.Instance.SetGlobalState(GameStateType.RestartRound);
			});
		}

		[Server]
		protected override void OnServerExit()
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialIdleGameServerState::OnServerExit()' called on client");
			}
		}

		[Client]
		protected override void OnClientEnter()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialIdleGameServerState::OnClientEnter()' called on server");
			}
			else
			{
				MonoSingleton<MetaTopBarUIManager>.instance.SetTimerTextVisibility(false);
				MonoSingleton<ControlManager>.instance.SetMovementJoystick(false);
				MonoSingleton<ControlManager>.instance.SetFireControls(false);
				MonoSingleton<GameUIManager>.instance.SetMiniMap(false);
				MonoSingleton<GameUIManager>.instance.SetReturnToLobbyButton(false);
				MonoSingleton<GameUIManager>.instance.SetSuicideButton(false);
			}
		}

		[Client]
		protected override void OnClientExit()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialIdleGameServerState::OnClientExit()' called on server");
			}
		}

		private void UNetVersion()
		{
		}

		/// <summary>
		/// This state writes nothing of its own, so it reports dirty exactly when the base class
		/// does.
		/// </summary>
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
