/*
 * Server-side reset between rounds. With no humans connected it falls back to IdleGameServer.
 * Otherwise it chains an asynchronous restart, bot cleanup and ranking, and segment spawning for
 * the next game mode, then moves to RoundInitialization. Clients reset unit play counters on entry
 * and free memory unless they are the host.
 */
using System;
using Assets.Scripts.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking;
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.Types;
using RSG;
using UnityEngine;
using UnityEngine.Networking;
using EventType = Analytics.EventType;

namespace Assets.Scripts.StateMachine.States
{
	/// <summary>
	/// A 'lobby' state, when we are ready to restart a new game/round in the 'same server'.
	/// </summary>
	public class GameRestartRoundState : BaseRestartRoundState
	{
		/// <summary>
		/// Game mode passed to the segment spawn; it starts as Arcade.
		/// </summary>
		private global::Types.GameModeType _nextGameMode = global::Types.GameModeType.Arcade;

		[Server]
		protected override void OnServerEnter()
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.GameRestartRoundState::OnServerEnter()' called on client");
				return;
			}

			// if nobody connected to server, we have to move to idle lobby
			if (ServerPlayerManager.HumanPlayersCount == 0)
			{
				CobraStateMachine.Instance.SetGlobalState(GameStateType.IdleGameServer);
				return;
			}

			// Each step starts only after the previous promise resolves, so bots are cleaned
			// before the segment for the next mode is spawned.
			InternalRestartGameServer()
				.Then(() => GameDirector.Instance.CleanupBotsAndUpdateBotRanks())
				.Then(() => NetworkedSegmentManager.Instance.SpawnSegmentServerPromise(_nextGameMode))
				.Done(() =>
				{
					// Humans may leave during the asynchronous steps, so the count is checked
					// again; zero sends the server back to idle rather than starting a round.
					GameStateType gameStateType = ServerPlayerManager.HumanPlayersCount == 0 ? GameStateType.IdleGameServer : GameStateType.RoundInitialization;
					CobraStateMachine.Instance.SetGlobalState(gameStateType);
				});
		}

		[Server]
		protected override void OnServerExit()
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.States.GameRestartRoundState::OnServerExit()' called on client");
				return;
			}
		}

		[Client]
		protected override void OnClientEnter()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.States.GameRestartRoundState::OnClientEnter()' called on server");
				return;
			}

			UnitManager.ClearUnitPlayCounterDictionary();
			// The play counter above is reset on every client, the host included, before this
			// check.
			if (!isServer) // the host's server cleaned up already and is spawning the segment with the theme
				MemoryCleanup();
		}

		[Client]
		protected override void OnClientExit()
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.States.GameRestartRoundState::OnClientExit()' called on server");
				return;
			}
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
