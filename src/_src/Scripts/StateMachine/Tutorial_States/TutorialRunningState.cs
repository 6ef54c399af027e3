/*
 * Tutorial running state. On the server it sets up the game objectives and then starts the
 * tutorial game flow. On the client it activates the game UI and hides the loading screen. The
 * exit hooks only warn when run on the wrong side, and serialization passes through to the base
 * class.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.Tutorial;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.Tutorial_States
{
	public class TutorialRunningState : BaseRunningState
	{
		[Server]
		protected override void OnServerEnter()
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialRunningState::OnServerEnter()' called on client");
				return;
			}
			// Objectives are initialized before the flow starts, and false leaves the fallback
			// objectives unforced.
			GameObjectiveManager.InitializeObjectives(forceFallbackObjectives: false);
			MonoSingleton<TutorialFlowManager>.instance.StartGameFlow();
		}

		[Server]
		protected override void OnServerExit()
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialRunningState::OnServerExit()' called on client");
			}
		}

		[Client]
		protected override void OnClientEnter()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialRunningState::OnClientEnter()' called on server");
			}
			else
			{
				// The UI is activated first, and then the loading cover over it is removed.
				MonoSingleton<GameUIManager>.instance.SetActive(true);
				MonoSingleton<GameUIManager>.instance.HideLoading();
			}
		}

		[Client]
		protected override void OnClientExit()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.Tutorial_States.TutorialRunningState::OnClientExit()' called on server");
			}
		}

		private void UNetVersion()
		{
		}

		/// <summary>
		/// Writes nothing of its own, so the result is the base class's result.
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
