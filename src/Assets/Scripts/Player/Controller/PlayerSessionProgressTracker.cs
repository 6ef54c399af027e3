using System;
using Assets.Scripts.Server;

namespace Assets.Scripts.Player.Controller {
    /// <summary>
    /// Keeps what a logged-in human player has earned during the game session on this server (PlayerControllerServer
    /// makes one for the session's progress and one for score logging; the analytics read the rewards per unit life).
    /// </summary>
    public sealed class PlayerSessionProgressTracker : IDisposable {
        private readonly string _sessionToken;
        private readonly bool _isSessionProgress;
        private PlayerControllerServer _playerController;

        public PlayerSessionProgressTracker(string sessionToken, PlayerControllerServer playerController, bool isSessionProgress = true) {
            _sessionToken = sessionToken;
            _playerController = playerController;
            _isSessionProgress = isSessionProgress;
            TotalRewards = new Reward();
        }

        /// <summary>
        /// The rewards the player earned so far in this session.
        /// </summary>
        public Reward TotalRewards { get; private set; }

        public void Dispose() {
            _playerController = null;
        }
    }
}
