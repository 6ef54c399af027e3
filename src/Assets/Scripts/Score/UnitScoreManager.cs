/*
 * Collects one unit's score on the server. Once a player controller is assigned to the unit, it
 * subscribes to every score handler on the same object, adds each gain to RoundScore and re-raises
 * it with the player's server controller attached. Gains raised before that assignment reach no
 * subscriber here and are not counted. On clients that are not the server, it removes the handlers
 * and itself.
 */
using System;
using Assets.Scripts.Abilities;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Score
{
    public class UnitScoreManager : NetworkBehaviour
    {
        public delegate void ScoreIncreasedDelegate(PlayerControllerServer playerControllerServer, UnitScoreManager unitScoreManager, ScoreGainType gaineGainType, float gainedScore, uint targetNetId);
        public event ScoreIncreasedDelegate ScoreIncreased;

        public event Action<PlayerControllerServer, BaseAbility, float> AbilityScoreIncreased;
        public float RoundScore { get; private set; }

        private PlayerControllerServer _playerController;

        public PlayerControllerServer PlayerController { get { return _playerController; } }

        /// <summary>
        /// Drops all subscribers when the component goes away.
        /// </summary>
        private void OnDestroy()
        {
            ScoreIncreased = null;
            AbilityScoreIncreased = null;
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            var unit = GetComponent<BaseUnit>();
            unit.PlayerControllerAssigned += OnPlayerControllerAssigned;
        }

        /// <summary>
        /// Expects a single assignment: each call adds another subscription to every handler, so a
        /// repeat would count each gain twice.
        /// </summary>
        private void OnPlayerControllerAssigned(BasePlayerController playerController)
        {
            _playerController = playerController.ServerController;
            var scoreHandlers = GetComponents<BaseScoreHandler>();
            foreach (var scoreHandler in scoreHandlers)
            {
                scoreHandler.ScoreIncreased += IncrementUnitScoreServer;
                scoreHandler.AbilityScoreIncreased += OnAbilityScoreIncreased;
            }
        }

        private void OnAbilityScoreIncreased(BaseAbility baseAbility, float scoreAmount)
        {
            if (_playerController == null)
            {
                return;
            }

            AbilityScoreIncreased.SafeInvoke(_playerController, baseAbility, scoreAmount);
        }

        /// <summary>
        /// Returns without adding when no controller is set; RoundScore only grows and is not reset
        /// in this class.
        /// </summary>
        [Server]
        private void IncrementUnitScoreServer(ScoreGainType scoreGainType, float scoreAmount, uint targetNetId = 0)
        {
            if (_playerController == null)
            {
                return;
            }

            RoundScore += scoreAmount;

            if (ScoreIncreased != null)
            {
                ScoreIncreased(_playerController, this, scoreGainType, scoreAmount, targetNetId);
            }
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            // A host is both server and client, so it keeps its handlers and goes on scoring.
            if (!isServer)
            {
                foreach (var baseScoreHandler in GetComponents<BaseScoreHandler>())
                {
                    Destroy(baseScoreHandler);
                }
                Destroy(this);
            }

        }
    }
}
