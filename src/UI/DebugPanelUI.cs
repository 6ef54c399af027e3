/*
 * A debug settings panel whose toggles mirror flags on
 * StaticConfigurationManager.ClientConfiguration. InternalInit syncs the toggles from the
 * configuration and hides the panel. OpenDebugPanel refuses unless the shared configuration is in
 * DebugMode; otherwise it shows the panel, fills in the player id and syncs the toggles again. The
 * public Toggle handlers each copy one toggle's current isOn into its matching configuration flag,
 * so data flows from the configuration to the toggles on sync and back on each handler call.
 */
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Managers;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class DebugPanelUI : MonoSingleton<DebugPanelUI>
    {
        [SerializeField]
        private Toggle _qaServerToggle;

        [SerializeField]
        private Toggle _devServerToggle;

        [SerializeField]
        private Toggle _debugArmoryToggle;

        [SerializeField]
        private Toggle _connectLocalToggle;

        [SerializeField]
        private Toggle _monitorPerformanceToggle;

        [SerializeField]
        private Toggle _monsterOverrideToggle;

        [SerializeField]
        private Toggle _tutorialToggle;

        [SerializeField]
        private InputField _playerId;

        #region Unity event methods
        protected override void InternalInit()
        {
            UpdateToggleButtons();
            // The toggles are synced before the panel is deactivated, so they already hold the
            // configuration values while it is hidden.
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Left empty; the panel binds no events in code that would need removing.
        /// </summary>
        protected override void InternalOnDestroy()
        {
        }
        #endregion

        #region Public methods
        public void OpenDebugPanel()
        {
            // Outside DebugMode the request is refused with an error log, and the panel stays as
            // it was.
            if (!StaticConfigurationManager.SharedConfiguration.DebugMode)
            {
                Debug.LogError("Debug panel can only be opened in Debug Mode");
                return;
            }

            gameObject.SetActive(true);
            SetPlayerId();
            // Resyncing on each open picks up configuration values that changed while the panel
            // was hidden.
            UpdateToggleButtons();
        }

        public void CloseDebugPanel()
        {
            gameObject.SetActive(false);
        }
        #endregion

        #region Event handlers
        public void ToggleDevServer()
        {
            // Reads isOn at call time, so it writes whatever state the toggle has when the handler
            // is invoked.
            StaticConfigurationManager.ClientConfiguration.UseDevServer = _devServerToggle.isOn;
        }

        public void ToggleQaServer()
        {
            StaticConfigurationManager.ClientConfiguration.UseQaServer = _qaServerToggle.isOn;
        }

        public void ToggleArmoryDebug()
        {
            StaticConfigurationManager.ClientConfiguration.DebugArmory = _debugArmoryToggle.isOn;
        }

        public void ToggleConnectLocal()
        {
            StaticConfigurationManager.ClientConfiguration.ConnectLocal = _connectLocalToggle.isOn;
        }

        public void ToggleMonitorPerformance()
        {
            StaticConfigurationManager.ClientConfiguration.MonitorPerformance = _monitorPerformanceToggle.isOn;
        }

        public void ToggleMonsterOverride()
        {
            StaticConfigurationManager.ClientConfiguration.MonsterOverride = _monsterOverrideToggle.isOn;
        }
        public void ToggleTutorial()
        {
            StaticConfigurationManager.ClientConfiguration.TutorialEnabled = _tutorialToggle.isOn;
        }
        #endregion

        /// <summary>
        /// Each reference is checked on its own, so one missing toggle logs an error and the others
        /// still sync. Assigning isOn raises Toggle.onValueChanged when the value differs, so any
        /// handler bound there runs during this sync.
        /// </summary>
        private void UpdateToggleButtons()
        {
            if (_qaServerToggle == null)
            {
                Debug.LogError("Settings Panel: Qa Server toggle button field - missing value");
            }
            else
            {
                _qaServerToggle.isOn = StaticConfigurationManager.ClientConfiguration.UseQaServer;
            }

            if (_debugArmoryToggle == null)
            {
                Debug.LogError("Settings Panel: Debug Armory toggle button field - missing value");
            }
            else
            {
                _debugArmoryToggle.isOn = StaticConfigurationManager.ClientConfiguration.DebugArmory;
            }

            if (_connectLocalToggle == null)
            {
                Debug.LogError("Settings Panel: Connect Local toggle button field - missing value");
            }
            else
            {
                _connectLocalToggle.isOn = StaticConfigurationManager.ClientConfiguration.ConnectLocal;
            }

            if (_monitorPerformanceToggle == null)
            {
                Debug.LogError("Settings Panel: Monitor Perfomance toggle button field - missing value");
            }
            else
            {
                _monitorPerformanceToggle.isOn = StaticConfigurationManager.ClientConfiguration.MonitorPerformance;
            }

            if (_devServerToggle == null)
            {
                Debug.LogError("Settings Panel: Dev Server toggle button field - missing value");
            }
            else
            {
                _devServerToggle.isOn = StaticConfigurationManager.ClientConfiguration.UseDevServer;
            }

            if (_monsterOverrideToggle == null)
            {
                Debug.LogError("Settings Panel: Monster Override toggle button field - missing value");
            }
            else
            {
                _monsterOverrideToggle.isOn = StaticConfigurationManager.ClientConfiguration.MonsterOverride;
            }

            if (_tutorialToggle == null)
            {
                Debug.LogError("Settings Panel: Tutorial toggle button field - missing value");
            }
            else
            {
                _tutorialToggle.isOn = StaticConfigurationManager.ClientConfiguration.TutorialEnabled;
            }
        }

        public void SetPlayerId()
        {
            // Copies the static PlayerId into the input field; OpenDebugPanel calls this on each
            // open.
            _playerId.text = PlayerMetaStateClientManager.PlayerId;
        }
    }
}
