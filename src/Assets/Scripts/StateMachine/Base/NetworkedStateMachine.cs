using Assets.Scripts.StateMachine.Interfaces;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.StateMachine.Base
{
	/// <summary>
	/// Base state machine.
	/// </summary>
	public abstract class NetworkedStateMachine : NetworkBehaviour, INetworkedStateMachine
	{
		/// <summary>
		/// Gets the current game state.
		/// </summary>
		public BaseNetworkedGameState CurrentGameState { get; private set; }

		/// <summary>
		/// Sets the state.
		/// </summary>
		/// <param name="gameState">The game state.</param>
		public void SetState(BaseNetworkedGameState gameState)
		{
			// save reference to old state, set new state and notify
			BaseNetworkedGameState oldState = CurrentGameState;
			CurrentGameState = gameState;
			if (oldState != null)
				oldState.OnExit();
			if (CurrentGameState != null)
				CurrentGameState.OnEnter();
		}

		#region Unused Network
		public override bool OnSerialize(NetworkWriter writer, bool forceAll)
		{
			bool result = default(bool);
			return result;
		}

		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
		}
		#endregion
	}
}
