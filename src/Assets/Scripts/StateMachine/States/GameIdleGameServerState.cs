/*
 * Server-side wait for the first human player before a round starts. On entry the server clears
 * bots, then either starts at once if humans are already connected or subscribes to player-count
 * changes. The first change that finds a human unsubscribes, spawns bots and moves the machine to
 * RestartRound. On clients the state shows a waiting screen and hides the game and armory UI until
 * it exits.
 */
using System;
using Assets.Scripts.Analytics;
using Assets.Scripts.Data;
using Assets.Scripts.Lobby.Armory;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using EventType = Analytics.EventType;

namespace Assets.Scripts.StateMachine.States
{
	/// <summary>
	/// Start game state, valid until game starts.
	/// </summary>
	public class GameIdleGameServerState : BaseIdleGameServerState
	{
		[Server]
		protected override void OnServerEnter()
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.GameIdleGameServerState::OnServerEnter()' called on client");
				return;
			}

			ServerAnalyticsManager.Init();
			GameDirector.Instance.DestroyAllBots();

			if (ServerPlayerManager.HumanPlayersCount > 0)
			{
				Debug.LogWarningFormat("{1} started with {0} human players already connected.", ServerPlayerManager.HumanPlayersCount, nameof(GameIdleGameServerState));
				OnConnectedPlayerAmountChanged(ServerPlayerManager.HumanPlayersCount);
				return;
			}
			Debug.Log("Waiting for real players to log in to start game...");
			// Removing before adding keeps exactly one subscription if the state is entered again
			// while still subscribed.
			WelrenexNetworkManager.Instance.ConnectedPlayerAmountChanged -= OnConnectedPlayerAmountChanged;
			WelrenexNetworkManager.Instance.ConnectedPlayerAmountChanged += OnConnectedPlayerAmountChanged;
		}
		
		[Server]
		private void OnConnectedPlayerAmountChanged(int playerAmount)
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.GameIdleGameServerState::OnConnectedPlayerAmountChanged(System.Int32)' called on client");
				return;
			}

			// The passed amount is not consulted; the human count decides, so connections without
			// humans keep the server waiting.
			if (ServerPlayerManager.HumanPlayersCount == 0) // We need to have 1 player in for game to start in arcade
				return;

			// Unsubscribing first stops a later count change from starting another round after
			// this state has been left.
			WelrenexNetworkManager.Instance.ConnectedPlayerAmountChanged -= OnConnectedPlayerAmountChanged;
			Debug.Log("Real player connected; starting game!");


			GameDirector.Instance.SpawnBots(true);

			// Bots are spawned before RestartRound, and RestartRound itself falls back to
			// IdleGameServer if the humans have already gone.
			CobraStateMachine.Instance.SetGlobalState(GameStateType.RestartRound);
		}


		[Server]
		protected override void OnServerExit()
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.GameIdleGameServerState::OnServerExit()' called on client");
				return;
			}

			// Leaving by any path drops the handler, so it cannot fire while another state is
			// active.
			WelrenexNetworkManager.Instance.ConnectedPlayerAmountChanged -= OnConnectedPlayerAmountChanged;
		}

		[Client]
		protected override void OnClientEnter()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.States.GameIdleGameServerState::OnClientEnter()' called on server");
				return;
			}

			// The armory is hidden too, so a client entering idle sees only the waiting prompt.
			MonoSingleton<GameUIManager>.instance.SetActive(false);
			MonoSingleton<GameUIManager>.instance.ShowWaitingForPlayers();
			MonoSingleton<ArmoryUiManager>.instance.Hide();
		}

		[Client]
		protected override void OnClientExit()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.States.GameIdleGameServerState::OnClientExit()' called on server");
				return;
			}

			MonoSingleton<GameUIManager>.instance.HideWaitingForPlayers();
		}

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
