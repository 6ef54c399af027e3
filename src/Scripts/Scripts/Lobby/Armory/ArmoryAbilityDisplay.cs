/*
 * Shows one equipped ability slot of a unit in the armory: its name, icon, level, upgrade
 * progress, and markers for new or upgradeable abilities. Setup subscribes to the meta-state
 * manager's ability events, picks the slot title and reads the equipped ability, and only a Setup
 * that reaches its end lets Refresh do anything. Refresh reloads the armory item data and the
 * slot's dynamic ability metadata, then redraws progress, text and markers, and OnEnable and both
 * events call it again. The Minimize, Restore, Select and Switch methods change the selected flag
 * before firing their animator trigger, and both markers stay hidden while it is set.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Assets.Scripts.Lobby.Armory
{
    /// <summary>
    /// Setup fetches the Animator with GetComponent, so the attribute makes sure one is present.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class ArmoryAbilityDisplay : MonoBehaviour
    {
        /// <summary>
        /// Filled with the armory item level in SetupVisuals, so level 3 shows as "Level 3".
        /// </summary>
        private const string ABILITY_LEVEL_FORMAT = "Level {0}";

        [SerializeField]
        private AbilityIcon _abilityIcon;
        [SerializeField]
        private TextMeshProUGUI _abilityNameText;
        [SerializeField]
        private TextMeshProUGUI _abilityLevelText;
        [SerializeField]
        private TextMeshProUGUI _titleText;

        [SerializeField]
        private GameObject _newMarker;
        [SerializeField]
        private GameObject _upgradeMarker;

        [SerializeField]
        private GameObject _progressbarContent;
        [SerializeField]
        private Slider _progressbarSlider;
        [SerializeField]
        private TextMeshProUGUI _progressbarText;
        [SerializeField]
        private Image _progressbarImage;
        [SerializeField]
        private Image _progressbarBgImage;

        /// <summary>
        /// Set true only at the end of a Setup that found an ability to show; until then Refresh
        /// returns at once, so an OnEnable before Setup draws nothing.
        /// </summary>
        private bool _wasSetUp;
        /// <summary>
        /// OnClickedChange passes this display's slot index along with it.
        /// </summary>
        public event System.Action<byte> ChangeClicked;

        /// <summary>
        /// While true, RefreshNewState and RefreshUpgradeMarker hide their markers without checking
        /// any abilities.
        /// </summary>
        private bool isDisplaySelected = false;

        private byte _slot;

        private UnitType _unitType;
        private AbilityType _abilityType;
        private ArmoryItemData _armoryItemData;

        /// <summary>
        /// Fetched per unit type and slot in Refresh; the marker checks test each entry's Id, so
        /// one qualifying entry is enough to show a marker.
        /// </summary>
        private DynamicAbilityMetadata[] _abilities;

        private Animator _animator;
        private RectTransform _rectTransform;

        /// <summary>
        /// Trigger names are hashed once per instance so SetTrigger takes the int instead of a
        /// string.
        /// </summary>
        private readonly int _minimizeAbilityDisplayTrigger = Animator.StringToHash("MinimizeAbilityDisplay");
        private readonly int _restoreAbilityDisplayTrigger = Animator.StringToHash("RestoreAbilityDisplay");
        private readonly int _selectedAbilityDisplayTrigger = Animator.StringToHash("SelectedAbilityDisplay");
        private readonly int _switchAbilityDisplayTrigger = Animator.StringToHash("SwitchAbilityDisplay");

        public RectTransform RectTransform
        {
            get { return _rectTransform; }
        }

        public void OnClickedChange()
        {
            MonoSingleton<UISoundManager>.instance.PlayUiSound(UISoundManager.UiSoundType.ButtonClick);
            ChangeClicked.SafeInvoke(_slot, true);
        }

        private void OnEnable()
        {
            Refresh();
        }

        public void Setup(UnitType unitType, byte slot)
        {
            // Removing before adding keeps a single subscription per event when Setup runs again
            // on the same display.
            PlayerMetaStateClientManager.NewAbilityModified -= OnNewAbilityModified;
            PlayerMetaStateClientManager.NewAbilityModified += OnNewAbilityModified;
            PlayerMetaStateClientManager.ClientInstance.AbilityUpdated -= OnAbilityUpdated;
            PlayerMetaStateClientManager.ClientInstance.AbilityUpdated += OnAbilityUpdated;

            _unitType = unitType;
            _slot = slot;

            _animator = GetComponent<Animator>();
            _rectTransform = GetComponent<RectTransform>();

            // Reapplies the visibility last set by SetVisibility; the checks below may still hide
            // the object.
            gameObject.SetActive(_isVisible);
            // Slots 0 to 2 get fixed titles; any other slot only logs a warning and Setup carries
            // on.
            switch (slot)
            {
                case 0:
                    _titleText.text = "Primary";
                    break;
                case 1:
                    _titleText.text = "Secondary";
                    break;
                case 2:
                    _titleText.text = "Ultimate";
                    break;
                default:
                    Debug.LogWarning("Slot " + slot + " abilities not supported");
                    break;
            }

            // With no equipped items for this unit the display is hidden and _wasSetUp keeps its
            // previous value.
            var equippedItems = PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(unitType);
            if (equippedItems == null)
            {
                gameObject.SetActive(false);
                return;
            }
            _abilityType = equippedItems[slot];

            // Slot 0 is shown even with AbilityType.None; any other slot with nothing equipped is
            // hidden.
            if (slot != 0 && _abilityType == AbilityType.None)
            {
                gameObject.SetActive(false);
                return;
            }

            _abilityIcon.SetAbilityIcon(_abilityType);
            _wasSetUp = true;
            Refresh();
        }

        public void Refresh()
        {
            if (!_wasSetUp)
            {
                return;
            }

            // This may be null; SetupVisuals, RefreshProgress and RefreshUpgradeMarker each handle
            // that case.
            _armoryItemData = PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(_abilityType);
            _abilities = DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(_unitType, _slot);

            RefreshProgress();
            SetupVisuals();

            // Both marker checks read the fields loaded above, so they run after the loads.
            RefreshNewState();
            RefreshUpgradeMarker();
        }

        private void SetupVisuals()
        {
            _abilityNameText.text = MonoSingleton<DisplayNameManager>.instance.GetAbilityName(_abilityType);
            // No armory data leaves the level text empty.
            _abilityLevelText.text = _armoryItemData == null ? string.Empty : string.Format(ABILITY_LEVEL_FORMAT, _armoryItemData.Level);
            _abilityIcon.SetAbilityIcon(_abilityType);
        }

        private void RefreshProgress()
        {
            // Missing item data or missing next-upgrade data hides the whole bar.
            if (_armoryItemData == null || _armoryItemData.UpgradeData == null)
            {
                _progressbarContent.gameObject.SetActive(false);
                return;
            }
            _progressbarContent.gameObject.SetActive(true);

            // The float cast keeps the division fractional: holding 15 of 20 with a slider
            // maxValue of 1 gives 0.75, and holding 25 of 20 gives 1.25.
            float current = (float) _armoryItemData.Amount / _armoryItemData.UpgradeData.Amount;
            var displayValue = current * _progressbarSlider.maxValue;
            // At max level the text reads Max and the slider is full, whatever the stored amounts
            // are.
            _progressbarText.text = !_armoryItemData.IsMaxLevel ? string.Format("{0}/{1}", _armoryItemData.Amount, _armoryItemData.UpgradeData.Amount) : "Max";
            _progressbarSlider.value = !_armoryItemData.IsMaxLevel ? displayValue : _progressbarSlider.maxValue;
            // The color uses the unclamped displayValue, so 1.25 from the example above picks the
            // upgrade colors.
            SetProgressBarColor(displayValue >= _progressbarSlider.maxValue);
        }

        /// <summary>
        /// Both images switch together: upgrade colors once the held amount reaches the cost,
        /// default colors otherwise.
        /// </summary>
        private void SetProgressBarColor(bool canUpgrade)
        {
            if (canUpgrade)
            {
                _progressbarImage.color = ColorValuesUtil._progressBarUpgradeColor;
                _progressbarBgImage.color = ColorValuesUtil._progressBarBgUpgradeColor;
                return;
            }
            _progressbarImage.color = ColorValuesUtil._progressBarDefaultColor;
            _progressbarBgImage.color = ColorValuesUtil._progressBarBgDefaultColor;
            
        }

        private void RefreshNewState()
        {
            var isFlaggedAsNew = false;

            if (!isDisplaySelected)
            {
                // Stops at the first ability flagged new; an empty array leaves the marker hidden.
                for (int i = 0; i < _abilities.Length; i++)
                {
                    if (PlayerMetaStateClientManager.IsAbilityFlaggedAsNew(_abilities[i].Id))
                    {
                        isFlaggedAsNew = true;
                        break;
                    }
                }
            }

            _newMarker.SetActive(isFlaggedAsNew);
        }

        private void RefreshUpgradeMarker()
        {
            var canUpgrade = false;

            // Being selected, having no data or being at max level each hide the upgrade marker
            // before any ability is checked.
            if (!isDisplaySelected && _armoryItemData != null && !_armoryItemData.IsMaxLevel)
            {
                for (int i = 0; i < _abilities.Length; i++)
                {
                    if (!PlayerMetaStateClientManager.IsAbilityUpgradeable(_abilities[i].Id))
                    {
                        continue;
                    }

                    canUpgrade = true;
                    break;
                }
            }

            _upgradeMarker.SetActive(canUpgrade);
        }

        /// <summary>
        /// The payload is ignored; any ability update redraws the whole display.
        /// </summary>
        private void OnAbilityUpdated(ArmoryItemData upgradeData)
        {
            Refresh();
        }

        /// <summary>
        /// Which ability changed, and whether it was added, is ignored; every change triggers a
        /// full Refresh.
        /// </summary>
        private void OnNewAbilityModified(AbilityType abilityType, bool wasAdded)
        {
            Refresh();
        }

        /// <summary>
        /// Minimize and Restore both clear the selection and redraw the markers, and differ only in
        /// the trigger they fire.
        /// </summary>
        public void MinimizeDisplay()
        {
            isDisplaySelected = false;
            RefreshMarkers();
            _animator.SetTrigger(_minimizeAbilityDisplayTrigger);
        }

        public void RestoreDisplay()
        {
            isDisplaySelected = false;
            RefreshMarkers();
            _animator.SetTrigger(_restoreAbilityDisplayTrigger);
        }

        public void SelectDisplay()
        {
            isDisplaySelected = true;
            RefreshMarkers();
            _animator.SetTrigger(_selectedAbilityDisplayTrigger);
        }

        /// <summary>
        /// Flips the current selected flag, so the markers toggle along with it before the switch
        /// animation starts.
        /// </summary>
        public void SwitchDisplay(bool isSelected)
        {
            isDisplaySelected = !isDisplaySelected;
            RefreshMarkers();
            _animator.SetTrigger(_switchAbilityDisplayTrigger);
        }

        /// <summary>
        /// Kept so that a later Setup reapplies the last visibility.
        /// </summary>
        bool _isVisible = true;
        public void SetVisibility(bool isVisible)
        {
            _isVisible = isVisible;
            gameObject.SetActive(isVisible);
        }

        /// <summary>
        /// Redraws only the markers from the data the last Refresh loaded, without fetching
        /// anything.
        /// </summary>
        private void RefreshMarkers()
        {
            RefreshNewState();
            RefreshUpgradeMarker();
        }

        /// <summary>
        /// Drops every ChangeClicked listener and unsubscribes from both events, skipping the
        /// instance event when the client instance no longer exists.
        /// </summary>
        private void OnDestroy()
        {
            ChangeClicked = null;
            PlayerMetaStateClientManager.NewAbilityModified -= OnNewAbilityModified;
            if (PlayerMetaStateClientManager.ClientInstance != null)
            {
                PlayerMetaStateClientManager.ClientInstance.AbilityUpdated -= OnAbilityUpdated;
            }
        }
    }
}
