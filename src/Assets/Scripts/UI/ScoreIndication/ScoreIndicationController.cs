/*
 * Drives the combo indicators for the local player's score, kills and building destroys, each
 * through its own ScoreIndicationTypeManager. Event subscriptions and the load of combo settings
 * wait until the local controller is assigned. When the local unit spawns, it applies the loaded
 * sliding window durations to all three managers. Monster units get kill and destroy combo levels
 * and texts; other units get score combos. Settings missing from the loaded data fall back to the
 * defaults below. The unit's death ends the timers, the end of a round resets the combos, and a
 * server start tears the screen down.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.StateMachine;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using Cobra.Scripts.UI.Leaderboards;
using UnityEngine;

namespace Assets.Scripts.UI.ScoreIndication
{
    public class ScoreIndicationController : BaseScreenController
    {
        /// <summary>
        /// Passed to all three managers when they are built.
        /// </summary>
        private const float SLIDING_WINDOW_REFRESH_INTERVAL = 0.2f;

        /// <summary>
        /// These strings key the sliding window durations directly. Kills and Destroys are also
        /// appended to the unit type name to key monster combo data, as in the unit type name
        /// followed by "Kills". Non-monster combo data is keyed by the bare unit type name.
        /// </summary>
        private readonly string SCORE_KEY_PREFIX = "Score";
        private readonly string KILLS_KEY_PREFIX = "Kills";
        private readonly string DESTROYS_KEY_PREFIX = "Destroys";

        /// <summary>
        /// Default combo levels for the ingame score to use in the event of the web request failing 
        /// </summary>
        private readonly int[] DefaultScoreComboLevels = new int[]{25, 50, 75, 100, 125};

        /// <summary>
        /// Default combo levels for the monsters' kill combo to use in the event of the web request failing 
        /// </summary>
        private readonly int[] DefaultKillComboLevels = new int[]{2, 4, 6, 7, 8};

        /// <summary>
        /// Default combo levels for the monsters' destroy combo to use in the event of the web request failing 
        /// </summary>
        private readonly int[] DefaultDestroyComboLevels = new int[]{3, 5, 7, 9, 12};

        /// <summary>
        /// Default combo texts to use in the event of the web request failing 
        /// </summary>
        private readonly string[] DefaultComboLevelTexts = new string[]{"Combo Level 1", "Combo Level 2", "Combo Level 3", "Combo Level 4", "Combo Level 5"};

        private readonly ScoreIndicationView _view;

        private UnitType _unitType;

        private bool _isLocalArmyUnitAlive;

        /// <summary>
        /// Running total of locally reported gains, cleared when a round ends.
        /// </summary>
        private int _currentScore;

        /// <summary>
        /// Stay 0 until LoadJsonData fills them. They are read only in OnLocalUnitSpawned, so a
        /// unit that spawns before the data arrives gets 0.
        /// </summary>
        private float _scoreComboSlidingWindowDuration;
        private float _killComboSlidingWindowDuration;
        private float _destroyComboSlidingWindowDuration;

        private readonly ScoreIndicationTypeManager _killIndicationTypeManager;
        private readonly ScoreIndicationTypeManager _destroyIndicationTypeManager;

        /// <summary>
        /// Start empty, so lookups made before the data loads miss and use the defaults.
        /// LoadJsonData replaces them wholesale.
        /// </summary>
        private Dictionary<string, int[]> _comboLevelsData = new Dictionary<string, int[]>();
        private Dictionary<string, string[]> _comboTextsData = new Dictionary<string, string[]>();

        /// <summary>
        /// The time in seconds afterwhich to throw an exception if the player controller doesn't exist
        /// </summary>
        private const float LOCAL_CONTROLLER_TIMEOUT = 45.0f;

        public ScoreIndicationController(ScoreIndicationView view) : base(view)
        {
            _view = view;

            // The score manager is stored in the static property so other code can read it, for
            // example the score animation view, which uses its combo progress to set sound pitch.
            ScoreIndicationTypeManager = new ScoreIndicationTypeManager(ScoreIndicationType.Score, SLIDING_WINDOW_REFRESH_INTERVAL, _view);
            _killIndicationTypeManager = new ScoreIndicationTypeManager(ScoreIndicationType.Kill, SLIDING_WINDOW_REFRESH_INTERVAL, _view);
            _destroyIndicationTypeManager = new ScoreIndicationTypeManager(ScoreIndicationType.Destroy, SLIDING_WINDOW_REFRESH_INTERVAL, _view);
        }

        /// <summary>
        /// Null before a controller is built and again after its view is destroyed.
        /// </summary>
        public static ScoreIndicationTypeManager ScoreIndicationTypeManager { get; private set; }

        protected override void OnViewAwoke()
        {
            base.OnViewAwoke();

            // Subscribing only after the local controller exists means the handlers can reach
            // PlayerControllerClient.Me. SubscribeToEvents and LoadJsonData run in that order
            // inside the callback.
            PlayerControllerClient.WhenLocalControllerAssigned(LOCAL_CONTROLLER_TIMEOUT)
                .Done(() =>
                      {
                          SubscribeToEvents();
                          LoadJsonData();
                      });
        }

        protected override void OnViewDestroyed()
        {
            base.OnViewDestroyed();

            UnsubscribeFromEvents();

            ScoreIndicationTypeManager = null;
        }

        private void OnScoreGained(GameObject scoreSourceGameObject, ScoreGainType type, float scoreGainAmount)
        {
            // The gain is truncated, so 12.7 adds 12. It is counted even when the unit is dead or
            // not an army unit; only forwarding to the combo is skipped.
            _currentScore += (int)scoreGainAmount;

            _isLocalArmyUnitAlive = PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit != null && PlayerControllerClient.Me.Unit.Damageable != null
                                    && PlayerControllerClient.Me.Unit.Damageable.IsAlive && PlayerControllerClient.Me.Unit.Type.IsArmyUnitType();

            if (!_isLocalArmyUnitAlive)
            {
                return;
            }

            ScoreIndicationTypeManager.UpdateScore((int)scoreGainAmount);
        }

        private void OnReceivedIngameScore(byte[] relativerank, byte totalplayers, int score)
        {
            if (score == _currentScore)
            {
                return;
            }

            int scoreDifference = score - _currentScore;
            
            _currentScore = score;

            _isLocalArmyUnitAlive = PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit != null && PlayerControllerClient.Me.Unit.Damageable != null
                && PlayerControllerClient.Me.Unit.Damageable.IsAlive && PlayerControllerClient.Me.Unit.Type.IsArmyUnitType();

            if (!_isLocalArmyUnitAlive)
            {
                return;
            }

            ScoreIndicationTypeManager.UpdateScore(scoreDifference);
        }

        private void OnReceivedKillsUpdate(byte killSinceLastUpdate)
        {
            // A zero count is ignored. Unlike score, kills and destroys are forwarded without
            // checking whether the local unit is alive.
            if (killSinceLastUpdate == 0)
            {
                return;
            }

            _killIndicationTypeManager.UpdateScore(killSinceLastUpdate);
        }

        private void OnReceivedDestroysUpdate(byte destroysSinceLastUpdate)
        {
            if (destroysSinceLastUpdate == 0)
            {
                return;
            }

            _destroyIndicationTypeManager.UpdateScore(destroysSinceLastUpdate);
        }

        private void OnLocalUnitSpawned()
        {
            _unitType = PlayerControllerClient.Me.Unit.Type;

            // Window durations are set on all three managers whatever the unit type, but only the
            // managers picked below receive combo data and a started timer.
            _view.Initialize();

            ScoreIndicationTypeManager.SetSlidingWindowDuration(_scoreComboSlidingWindowDuration);
            _killIndicationTypeManager.SetSlidingWindowDuration(_killComboSlidingWindowDuration);
            _destroyIndicationTypeManager.SetSlidingWindowDuration(_destroyComboSlidingWindowDuration);

            // Each of the four lookups falls back on its own. Loaded levels can therefore be
            // paired with default texts, or the other way round.
            if (_unitType.IsMonsterUnitType())
            {
                int[] killComboLevels;
                int[] destroyComboLevels;
                string[] killsComboTexts;
                string[] destroysComboTexts;
                _comboLevelsData.TryGetValue(_unitType +this.KILLS_KEY_PREFIX, out killComboLevels);
                _comboLevelsData.TryGetValue(_unitType +this.DESTROYS_KEY_PREFIX, out destroyComboLevels);
                _comboTextsData.TryGetValue(_unitType +this.KILLS_KEY_PREFIX, out killsComboTexts);
                _comboTextsData.TryGetValue(_unitType +this.DESTROYS_KEY_PREFIX, out destroysComboTexts);

                if (killComboLevels == null)
                {
                    killComboLevels = this.DefaultKillComboLevels;
                }
                if (destroyComboLevels == null)
                {
                    destroyComboLevels = this.DefaultDestroyComboLevels;
                }

                if (killsComboTexts == null)
                {
                    killsComboTexts = this.DefaultComboLevelTexts;
                }
                if (destroysComboTexts == null)
                {
                    destroysComboTexts = this.DefaultComboLevelTexts;
                }
                
                _killIndicationTypeManager.SetComboData(killComboLevels, killsComboTexts);
                _destroyIndicationTypeManager.SetComboData(destroyComboLevels, destroysComboTexts);
                
                _killIndicationTypeManager.InitializeScoreSlidingWindowTimer();
                _destroyIndicationTypeManager.InitializeScoreSlidingWindowTimer();
            }
            else
            {
                int[] comboLevels;
                string[] comboTexts;
                _comboLevelsData.TryGetValue(_unitType.ToString(), out comboLevels);
                _comboTextsData.TryGetValue(_unitType.ToString(), out comboTexts);

                if (comboLevels == null)
                {
                    comboLevels = this.DefaultScoreComboLevels;
                }
                if (comboTexts == null)
                {
                    comboTexts = this.DefaultComboLevelTexts;
                }
                
                ScoreIndicationTypeManager.SetComboData(comboLevels, comboTexts);

                ScoreIndicationTypeManager.InitializeScoreSlidingWindowTimer();
            }

            // Listen for this unit dying
            if (PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit != null && PlayerControllerClient.Me.Unit.Damageable != null)
            {
                // Subscribed on every spawn and removed again in OnUnitDied, so successive units
                // don't stack handlers.
                PlayerControllerClient.Me.Unit.Damageable.Died += OnUnitDied;
            }
        }

        private void OnUnitDied(Damageable damageable)
        {
            // All three timers are ended, including those never started for this unit type.
            ScoreIndicationTypeManager.EndSlidingWindowTimer();
            _killIndicationTypeManager.EndSlidingWindowTimer();
            _destroyIndicationTypeManager.EndSlidingWindowTimer();

            // Stop listening for this unit dying
            if (PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit != null && PlayerControllerClient.Me.Unit.Damageable != null)
            {
                PlayerControllerClient.Me.Unit.Damageable.Died -= OnUnitDied;
            }
        }

        private void OnGameStateChanged(GameStateType gameStateType)
        {
            switch (gameStateType)
            {
                case GameStateType.RoundOver:
                    // Only the end of a round is handled. The null-conditional calls cover the
                    // static manager, which is null once the view has been destroyed.
                    _currentScore = 0;

                    ScoreIndicationTypeManager?.ResetScoreCombo();
                    _killIndicationTypeManager?.ResetScoreCombo();
                    _destroyIndicationTypeManager?.ResetScoreCombo();
                    break;
            }
        }

        private void LoadJsonData()
        {
            // The load is asynchronous, and its values are read only when a local unit spawns.
            // Data that arrives later takes effect from the next spawn.
            PreloaderData.LoadData()
                .Done(data =>
                {
                    data.ComboSlidingWindows.TryGetValue(this.SCORE_KEY_PREFIX, out _scoreComboSlidingWindowDuration);
                    data.ComboSlidingWindows.TryGetValue(this.KILLS_KEY_PREFIX, out _killComboSlidingWindowDuration);
                    data.ComboSlidingWindows.TryGetValue(this.DESTROYS_KEY_PREFIX, out _destroyComboSlidingWindowDuration);

                    _comboLevelsData = data.ComboLevels;
                    _comboTextsData = data.ComboTexts;
                });
        }

        private void OnServerStarted()
        {
            // Only a non-client instance goes on to destroy the view's objects and dispose the
            // controller.
            if (WelrenexNetworkManager.IsClient)
            {
                // Did not originate from a server
                return;
            }
            
            _view.DestroyRelatedObjects();
            Dispose();
        }

        private void SubscribeToEvents()
        {
            // If either manager instance is missing, an error is logged and no handler is attached
            // at all.
            if (ScoreManager.Instance == null)
            {
                Debug.LogError("No score manager instance");
                return;
            }

            if (WelrenexNetworkManager.Instance == null)
            {
                Debug.LogError("No network manager instance");
                return;
            }

            // Removing each handler before adding it keeps a repeated call from subscribing twice.
            PlayerScoreAccumulator.ScoreGained -= OnScoreGained;
            PlayerScoreAccumulator.ScoreGained += OnScoreGained;

            PlayerControllerClient.LocalUnitSpawned -= OnLocalUnitSpawned;
            PlayerControllerClient.LocalUnitSpawned += OnLocalUnitSpawned;

            PlayerDamageAccumulator.UnitsKilled -= OnReceivedKillsUpdate;
            PlayerDamageAccumulator.UnitsKilled += OnReceivedKillsUpdate;

            PlayerDamageAccumulator.BuildingsDestroyed -= OnReceivedDestroysUpdate;
            PlayerDamageAccumulator.BuildingsDestroyed += OnReceivedDestroysUpdate;

            CobraStateMachine.GameStateChanged -= OnGameStateChanged;
            CobraStateMachine.GameStateChanged += OnGameStateChanged;

            WelrenexNetworkManager.Instance.ServerStarted -= OnServerStarted;
            WelrenexNetworkManager.Instance.ServerStarted += OnServerStarted;
        }

        private void UnsubscribeFromEvents()
        {
            PlayerScoreAccumulator.ScoreGained -= OnScoreGained;
            PlayerControllerClient.LocalUnitSpawned -= OnLocalUnitSpawned;
            PlayerDamageAccumulator.UnitsKilled -= OnReceivedKillsUpdate;
            PlayerDamageAccumulator.BuildingsDestroyed -= OnReceivedDestroysUpdate;
            CobraStateMachine.GameStateChanged -= OnGameStateChanged;

            // The network manager may already be gone during teardown, so its event is detached
            // only while an instance exists.
            if (WelrenexNetworkManager.Instance != null)
            {
                WelrenexNetworkManager.Instance.ServerStarted -= OnServerStarted;
            }

            // Stop listening for this unit dying
            if (PlayerControllerClient.Me != null && PlayerControllerClient.Me.Unit != null && PlayerControllerClient.Me.Unit.Damageable != null)
            {
                PlayerControllerClient.Me.Unit.Damageable.Died -= OnUnitDied;
            }
        }
    }
}
