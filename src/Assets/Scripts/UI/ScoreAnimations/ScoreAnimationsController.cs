/*
 * Turns each positive score gain into a flying score label and, in batches, coin particles. The
 * label starts at the world position of the object that gave the score, through the view. Coins
 * are emitted only once enough score has built up. The controller subscribes to score gains when
 * it is constructed and unsubscribes when its view is destroyed.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.Types;
using Cobra.Scripts.UI.Leaderboards;
using UnityEngine;

namespace Assets.Scripts.UI.ScoreAnimations
{
    public class ScoreAnimationsController : BaseScreenController
    {
        private readonly ScoreAnimationsView _view;

        private float _accumelatedScoreForEmittion;

        public ScoreAnimationsController(ScoreAnimationsView view) : base(view)
        {
            _view = view;
            SubscribeToEvents();
        }

        private void SubscribeToEvents()
        {
            PlayerScoreAccumulator.ScoreGained += OnScoreGained;
        }

        private void UnsubscribeFromEvents()
        {
            PlayerScoreAccumulator.ScoreGained -= OnScoreGained;
        }

        private void OnScoreGained(GameObject sourceGameObject, ScoreGainType scoreGainType, float gainedScore)
        {
            // A gain with no source object is drawn from the local player's unit instead; if there
            // is no unit either, the gain shows nothing.
            if (sourceGameObject == null)
            {
                if (PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null)
                {
                    return;
                }
                sourceGameObject = PlayerControllerClient.Me.Unit.gameObject;
            }
            
            if (gainedScore <= 0)
            {
                return;
            }

            Vector3 worldPos = sourceGameObject.transform.position;

            TrySpawnScoreParticles(gainedScore, worldPos);

            // The label rounds up, so a gain of 12.3 is shown as "13".
            _view.InstantiateScoreAnimation(Mathf.CeilToInt(gainedScore).ToString(), worldPos, scoreGainType);
        }

        private void TrySpawnScoreParticles(float gainedScore, Vector3 position)
        {
            // Score is added before any other check, so gains made while the local unit is missing
            // keep building up and are emitted later.
            _accumelatedScoreForEmittion += gainedScore;

            if (_accumelatedScoreForEmittion < _view.ScoreAmountToEmitParticle)
            {
                return;
            }

            if (PlayerControllerClient.Me == null || PlayerControllerClient.Me.Unit == null)
            {
                return;
            }

            // With a threshold of 300 and 650 built up, 2 particles are spawned and 50 carries
            // over. The whole multiple is subtracted before clamping to the maximum, so any count
            // above the maximum is dropped, not carried.
            int particlesAmountToSpawn = (int) (_accumelatedScoreForEmittion / _view.ScoreAmountToEmitParticle);
            _accumelatedScoreForEmittion -= particlesAmountToSpawn * _view.ScoreAmountToEmitParticle;

            particlesAmountToSpawn = Mathf.Clamp(particlesAmountToSpawn, 1, _view.MaxParticlesToEmit);

            MonoSingleton<CoinEmitter>.instance.EmitCoins(particlesAmountToSpawn, position, PlayerControllerClient.Me.Unit.transform, true, _view.ParticleEmittionDelay);
        }
        
        protected override void OnViewDestroyed()
        {
            base.OnViewDestroyed();
            UnsubscribeFromEvents();
        }
    }
}
