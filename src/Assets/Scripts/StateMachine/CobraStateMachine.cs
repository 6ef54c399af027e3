/*
 * Scene-wide singleton that drives the game's global state on the server and on clients. When the
 * server starts, it loads the state list for the current client mode and enters IdleGameServer.
 * The server's GameState write reaches clients through a SyncVar, whose hook replays the change on
 * pure clients through SetGlobalState. Each transition finds the state object by its
 * GameStateType, stores the type and raises GameStateChanged, then swaps states so the old one
 * exits before the new one enters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.StateMachine.Base;
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.Networking;
using MideRel.Extensions;
using Assets.Scripts.Data;
using GooglePlayGames;

namespace Assets.Scripts.StateMachine
{
	/// <summary>
	/// Main state machine for cobra.
	/// </summary>
	[NetworkSettings(channel = 4, sendInterval = 0.1f)]
	public class CobraStateMachine : NetworkedStateMachine
	{
		public static CobraStateMachine Instance { get; private set; }

		public DateTime LastGameStateChange { get; set; }

		/// <summary>
		/// Gets the game state.
		/// </summary>
		public GameStateType GameState
		{
			get
			{
				return _gameStateSyncVar;
			}
			// On the server, this write changes the SyncVar, so clients receive the new value; the
			// timestamp and the event follow on every side that assigns it.
			private set
			{
				_gameStateSyncVar = value;
				LastGameStateChange = DateTime.Now;
				Debug.Log("Game State Changed to :" + value);
				GameStateChanged.SafeInvoke(_gameStateSyncVar, true);
			}
		}

		// state that we are handling
		[SyncVar(hook = nameof(OnGameStateSyncVarChanged))]
		private GameStateType _gameStateSyncVar;

		[Tooltip("The tutorial states holder")]
		[SerializeField]
		private StatesHolder _tutorialStatesHolder;

		[Tooltip("The game states holder")]
		[SerializeField]
		private StatesHolder _gameStatesHolder;

		[Tooltip("The unit preview states holder")]
		[SerializeField]
		private StatesHolder _unitPreviewStatesHolder;

		[SerializeField]
		private List<BaseNetworkedGameState> _globalNetworkedStates = new List<BaseNetworkedGameState>();

		/// <summary> Triggered on server and on client when the game state changes. </summary>
		public static event Action<GameStateType> GameStateChanged;

		private void Awake()
		{
			// A second machine removes only this component and skips the subscription, so
			// ServerStarted calls one handler.
			if (Instance != null && Instance != this)
			{
				Destroy(this);
				return;
			}
			Instance = this;
			WelrenexNetworkManager.Instance.ServerStarted += OnServerStarted;
		}

		private void OnServerStarted()
		{
			_globalNetworkedStates.AddRange(GetStates());
			StartGameServer();
		}

		private void OnDestroy()
		{
			// Only the registered instance clears the static event, so a duplicate destroyed in
			// Awake leaves the subscribers in place.
			if (Instance != this)
				return;
			GameStateChanged = null;
		}

		private BaseNetworkedGameState[] GetStates()
		{
			// A list that already holds entries, for example from the inspector, yields an empty
			// array, so the AddRange callers add no duplicates.
			if (!_globalNetworkedStates.IsNullOrEmpty())
				return new BaseNetworkedGameState[0];

			switch (GameManager.ClientState)
			{
				case ClientStateType.Regular:
					return _gameStatesHolder.States;
				case ClientStateType.Tutorial:
					return _tutorialStatesHolder.States;
				case ClientStateType.UnitPreview:
					return _unitPreviewStatesHolder.States;
				default:
					return _gameStatesHolder.States;
			}
		}

		/// <summary>
		/// Sets the global state.
		/// </summary>
		/// <param name="gameState">The game state.</param>
		/// <param name="forceState">If we should force setting state if we already own it.</param>
		public void SetGlobalState(GameStateType gameState, bool forceState = false)
		{
			// don't set state if gamestate is same we already have
			if (gameState == GameState && !forceState)
			{
				Debug.LogWarningFormat("Trying to set {0} state but this state is already active", gameState);
				return;
			}

			// The first match by type wins. The type is stored before SetState, so
			// GameStateChanged handlers and the entered state's OnEnter already see the new
			// GameState.
			BaseNetworkedGameState findState = _globalNetworkedStates.FirstOrDefault((BaseNetworkedGameState targetState) => targetState.GameStateType == gameState);
			if (findState == null)
			{
				Debug.LogErrorFormat("Could not find state for GameState: {0} (Count: {1})", gameState, _globalNetworkedStates.Count);
				return;
			}
			GameState = gameState;

			// set new state if we found it
			SetState(findState);
		}

		[Client]
		private void OnGameStateSyncVarChanged(GameStateType newGameState)
		{
			if (!NetworkClient.active)
			{
				Debug.LogWarning("[Client] function 'System.Void Assets.Scripts.StateMachine.CobraStateMachine::OnGameStateSyncVarChanged(Assets.Scripts.Types.GameStateType)' called on server");
				return;
			}


			// The host already ran the transition as the server, so only pure clients replay it.
			// forceState is true because the client may already hold this value, as on start.
			if (isServer)
				return;

			SetGlobalState(newGameState, true);
		}

		/// <summary>
		///		<para>Executed when the network starts on the client side.</para>
		/// </summary>
		public override void OnStartClient()
		{
			base.OnStartClient();
			if (isServer)
				return;
			// Pure clients build their state list here and then apply the state carried in the
			// initial sync.
			_globalNetworkedStates.AddRange(GetStates());
			OnGameStateSyncVarChanged(_gameStateSyncVar);
		}

		[Server]
		private void StartGameServer()
		{
			if (!NetworkServer.active)
			{
				Debug.LogWarning("[Server] function 'System.Void Assets.Scripts.StateMachine.CobraStateMachine::StartGameServer()' called on client");
				return;
			}

			GameState = GameStateType.IdleGameServer;

			BaseNetworkedGameState findState = _globalNetworkedStates.FirstOrDefault((BaseNetworkedGameState targetState) => targetState.GameStateType == GameState);
			if (findState == null)
			{
				Debug.LogErrorFormat("Could not find state for GameState: {0} (Count: {1})", GameState, _globalNetworkedStates.Count);
				return;
			}
			// set new state if we found it
			SetState(findState);
		}
	}
}
