/*
 * Runs the lobby armory screen in two modes: browsing units and abilities (armory mode, where the
 * big button previews) and picking a unit to play (selection mode, where the big button selects).
 * A top-bar screen change leads to ShowArmory, and a selection message leads to ShowUnitSelection.
 * Both end in InitArmory, which rebuilds the unit row, abilities and background and then reveals
 * the container. Picking a unit fills both ability displays and raises SelectedUnitTypeChanged. A
 * display's change button opens the ability row for its slot, and picking an ability there either
 * equips it or previews it. Nearly every handler reads the mode flags, the displayed unit and the
 * selected slot.
 */
using System;
using Analytics.Events.Objects;
using Assets.Scripts.Messages;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.UI.MetaTopBar;
using Assets.Scripts.Utils;
using Assets.Scripts.Managers;
using Assets.Scripts.Types;
using Assets.Scripts.Units;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using MideRel.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Armory
{
    /// <summary>
    /// A singleton whose setup runs in InternalInit and whose teardown runs in InternalOnDestroy,
    /// both overrides of the base class.
    /// </summary>
    public class ArmoryUiManager : MonoSingleton<ArmoryUiManager>
    {
        /// <summary>
        /// The big button shows SELECT in selection mode (ShowUnitSelection) and PREVIEW in armory
        /// mode (ShowArmory).
        /// </summary>
        private const string BIG_BUTTON_SELECT = "SELECT";
        private const string BIG_BUTTON_PREVIEW = "PREVIEW";
        
        /// <summary>
        /// Animator trigger hashes that ShowAbilityRow fires only when the ability row actually
        /// opens or closes.
        /// </summary>
        public readonly int ShowAbilitSeclectionTrigger = Animator.StringToHash("ShowAbilitySelection");
        public readonly int HideAbilitSeclectionTrigger = Animator.StringToHash("HideAbilitySelection");
        /// <summary>
        /// SetBackground picks the Army pair for army units and the Monstary/Monstry pair for
        /// monster units, in both modes.
        /// </summary>
        public readonly Vector3 ArmyStageScale = new Vector3(0.7f, 0.7f, 0.3f);
        public readonly Vector3 MonstaryStageScale = new Vector3(0.5f, 0.5f, 0.2f);
        public readonly Vector2 MonstryUnitDisplayPosition = new Vector2(-109.06f, -58.3f);
        public readonly Vector2 ArmoryUnitDisplayPosition = new Vector2(-154.47f, -9.4f);
        
        [SerializeField] private GameObject _armoryContainer;
        [SerializeField] private ArmoryUnitButtonRow _armoryUnitButtonRow;
        [SerializeField] private ArmoryUnitDisplay _armoryUnitDisplay;
        [SerializeField] private RectTransform _primaryAbilityPlaceholder;
        [SerializeField] private RectTransform _secondaryAbilityPlaceholder;
        [SerializeField] private RectTransform _primaryAbilityOffsetPivot;
        [SerializeField] private RectTransform _secondaryAbilityOffsetPivot;
        [SerializeField] private ArmoryAbilityDisplay _abilityDisplayPrefab;
        [SerializeField] private ArmoryAbilityButtonRow _armoryAbilityButtonRow;
        [SerializeField] private TextMeshProUGUI _bigButtonText;
        [SerializeField] private Image _bigButtonImage;
        [SerializeField] private Button _bigButton;
        [SerializeField] private EventSystem _localEventSystem;
        [SerializeField] private Toggle _monsterOverrideToggle;
        [SerializeField] private Camera _armoryCamera;
        [SerializeField] private Animator _uiAnimator;
        [SerializeField] private ArmoryUnitInfo _armoryUnitInfo;
        [SerializeField] private Image _backgroundImage;
        [SerializeField] private Transform _stage;
        [SerializeField] private RectTransform _unitDisplay;
        [SerializeField] private RectTransform _sideTabRect; 
        [SerializeField] private UpgradedScreen _upgradedScreen; 
        
        /// <summary>
        /// Index 0 holds the main ability and index 1 the secondary one. The array is filled from
        /// equipped items when the unit changes, overwritten when an ability is picked, and passed
        /// to UnitPreviewManager.Show.
        /// </summary>
        private readonly AbilityType[] _currentDisplayedAbilityTypes = new AbilityType[2];
        /// <summary>
        /// Null means no unit is shown; it is reset when the screen opens fresh or switches between
        /// army and monster.
        /// </summary>
        private UnitType? _currentDisplayedUnitType;
        /// <summary>
        /// Equipment slot of the ability display last clicked: 0 or 1 for army units, 1 or 2 for
        /// monster units (see GetSlotForAbility).
        /// </summary>
        private byte _selectedAbilitySlot;
        private bool _isInArmory;
        
        /// <summary>
        /// Written only by ShowAbilityRow; true while the ability button row is open.
        /// </summary>
        private bool _isAbilitySelection;

        private ArmoryAbilityDisplay _mainAbilityDisplay;
        private ArmoryAbilityDisplay _secondAbilityDisplay;
        private bool _isMonsterSelection;
        /// <summary>
        /// First measured X of each pivot, kept so repeated notch adjustments start from the
        /// original position instead of accumulating.
        /// </summary>
        private float? _primaryAbilityOffsetPivotStartPositionX;
        private float? _secondaryAbilityOffsetPivotStartPositionX;


        public UnitType? CurrentDisplayedUnitType => _currentDisplayedUnitType;

        public RectTransform SideTabRectTransform
        {
            get
            {
                return _sideTabRect;  
            }
        }
        public ArmoryAbilityDisplay MainAbilityDisplay => _mainAbilityDisplay;

        public ArmoryAbilityDisplay SecondaryAbilityDisplay => _secondAbilityDisplay;

        public ArmoryUnitButtonRow ArmoryUnitButtonRow => _armoryUnitButtonRow;

        public ArmoryAbilityButtonRow ArmoryAbilityButtonRow => _armoryAbilityButtonRow;

        public GameObject ArmoryContainer => _armoryContainer;

        public bool IsVisible => _armoryContainer.activeInHierarchy;

        public bool IsAbilitySelection => _isAbilitySelection;

        public bool IsInArmory => _isInArmory;

        public bool IsMonsterSelection => _isMonsterSelection;

        /// <summary>
        /// Monster slots start at 1, so the main slot is 1 for monsters and 0 for army units; this
        /// matches GetSlotForAbility with isMain true.
        /// </summary>
        private bool IsMainAbilitySelected
        {
            get
            {
                if (_isMonsterSelection)
                    return _selectedAbilitySlot == 1;

                return _selectedAbilitySlot == 0;
            }
        }

        /// <summary>
        /// Static, unlike the other events; ClearEventListeners sets it to null, which drops every
        /// subscriber.
        /// </summary>
        public static event Action<bool> VisibilityChanged;

        public event Action<UnitType, UnitEquippedItems> UnitSelected;

        public event Action<UnitType, UnitEquippedItems> SelectedUnitTypeChanged;

        public event Action<bool> AbilityButtonRowShown;

        public event Action<byte> AbilityButtonRowDisplaySwitched; 

        protected override void InternalInit()
        {
            // Keeps a scene-local EventSystem only when it is the current one and destroys it
            // otherwise, so only one stays active.
            if (_localEventSystem != null && _localEventSystem != EventSystem.current)
            {
                Destroy(_localEventSystem.gameObject);
            }

            // The ability displays must exist before SubscribeToAbilityButtonsEvents hooks their
            // ChangeClicked events.
            InstantiateAbilityDisplay();
            SubscribeToButtowRowEvents();
            SubscribeToAbilityButtonsEvents();
            SubscribeToOtherEvents();

            // If the meta state manager does not exist yet, the handler waits for Initialized; it
            // then unsubscribes itself, so it runs once.
            if (PlayerMetaStateClientManager.ClientInstance == null)
            {
                PlayerMetaStateClientManager.Initialized += OnPlayerMetaStateClientManagerInitialized;
            }
            else
            {
                OnPlayerMetaStateClientManagerInitialized();
            }

            // Starts inactive; only ShowArmory and ShowUnitSelection reactivate the object.
            gameObject.SetActive(false);
            
        }

        /// <summary>
        /// Two instances of the same prefab are made, parented with worldPositionStays false so
        /// each takes its placeholder's local layout.
        /// </summary>
        private void InstantiateAbilityDisplay()
        {
            _mainAbilityDisplay = Instantiate(_abilityDisplayPrefab);
            _mainAbilityDisplay.transform.SetParent(_primaryAbilityPlaceholder, false);
            _secondAbilityDisplay = Instantiate(_abilityDisplayPrefab);
            _secondAbilityDisplay.transform.SetParent(_secondaryAbilityPlaceholder, false);
            HandleIPhoneX();
        }

        /// <summary>
        /// Goes through the same handler as the unit button row, so passing the type already shown
        /// only closes the ability row.
        /// </summary>
        public void ForceSelectedUnitType(UnitType unitType)
        {
            OnSelectedUnitTypeChanged(unitType);
        }

        private void HandleIPhoneX()
        {
            if (!DeviceUtil.IsPhoneX)
                return;

            // ??= keeps the first reading. With a start X of 100 and a notch width of 30, every
            // call sets 70, never 40.
            _primaryAbilityOffsetPivotStartPositionX ??= _primaryAbilityOffsetPivot.position.x;
            _secondaryAbilityOffsetPivotStartPositionX ??= _secondaryAbilityOffsetPivot.position.x;
            _primaryAbilityOffsetPivot.SetPositionX(_primaryAbilityOffsetPivotStartPositionX.Value - DeviceUtil.IphoneXNotchWidth);
            _secondaryAbilityOffsetPivot.SetPositionX(_secondaryAbilityOffsetPivotStartPositionX.Value - DeviceUtil.IphoneXNotchWidth);

        }

        private void SubscribeToButtowRowEvents()
        {
            _armoryUnitButtonRow.SelectedTypeChanged += OnSelectedUnitTypeChanged;
            _armoryAbilityButtonRow.SelectedTypeChanged += OnSelectedAbilityTypeChanged;
        }

        private void SubscribeToAbilityButtonsEvents()
        {
            _mainAbilityDisplay.ChangeClicked += AbilityDisplayOnChangeClicked;
            _secondAbilityDisplay.ChangeClicked += AbilityDisplayOnChangeClicked;
        }

        private void SubscribeToOtherEvents()
        {
            MetaTopBarUIManager.instance.ChangeInMetaScreen += OnChangeInMetaScreen;
            SceneManager.activeSceneChanged += SceneManagerOnActiveSceneChanged;
        }

        private void OnPlayerMetaStateClientManagerInitialized()
        {
            PlayerMetaStateClientManager.ClientInstance.AbilityUpdated += OnAbilityUpdated;
            PlayerMetaStateClientManager.Initialized -= OnPlayerMetaStateClientManagerInitialized;
        }

        /// <summary>
        /// Only active ability displays are refreshed; the unit button row is refreshed every time.
        /// </summary>
        private void OnAbilityUpdated(ArmoryItemData armoryItemData)
        {
            if (_mainAbilityDisplay.isActiveAndEnabled)
            {
                _mainAbilityDisplay.Refresh();
            }

            if (_secondAbilityDisplay.isActiveAndEnabled)
            {
                _secondAbilityDisplay.Refresh();
            }

            _armoryUnitButtonRow.Refresh();
        }

        private void SubscribeToGameSceneEvents()
        {
            WelrenexNetworkManager.ClientDisconnectedFromServer += Hide;
            PlayerControllerClient.LocalUnitSpawned += OnLocalUnitSpawned;
        }

        private void UbsubscribeFromGameSceneEvents()
        {
            WelrenexNetworkManager.ClientDisconnectedFromServer -= Hide;
            PlayerControllerClient.LocalUnitSpawned -= OnLocalUnitSpawned;
        }

        /// <summary>
        /// Build index 2 subscribes the game-scene handlers and any other scene removes them.
        /// Removing a handler that was never added does nothing in C#.
        /// </summary>
        private void SceneManagerOnActiveSceneChanged(Scene arg0, Scene scene)
        {
            if (scene.buildIndex == 2)
            {
                SubscribeToGameSceneEvents();
            }
            else
            {
                UbsubscribeFromGameSceneEvents();
            }
        }

        /// <summary>
        /// Rebuilds only when the army/monster kind actually changes, and clears the shown unit
        /// because it belongs to the other kind.
        /// </summary>
        private void SetupArmoryScreen(UnitMetaType unitMetaType)
        {
            var isMonsterSelection = unitMetaType == UnitMetaType.Monster;
            if (_isMonsterSelection == isMonsterSelection)
            {
                return;
            }

            _currentDisplayedUnitType = null;
            _isMonsterSelection = isMonsterSelection;

            InitArmory();
        }

        private void OnChangeInMetaScreen(MetaScreenType metaScreenType,
            TriggeredByData triggeredByData,
            ScreenNavigationData navigationData)
        {
            // Both the Armory and Monstery screens open this view; any other screen hides it.
            var isArmyScreen = metaScreenType == MetaScreenType.Armory || metaScreenType == MetaScreenType.Monstery;
            if (isArmyScreen)
            {
                ShowArmory();
            } 
            else
            {
                Hide();
            }
           
        }

        /// <summary>
        /// Armory mode previews the unit with the abilities in _currentDisplayedAbilityTypes, while
        /// selection mode confirms the unit through SelectUnit.
        /// </summary>
        public void OnSelectOrPreviewButtonClicked()
        {
            if (_currentDisplayedUnitType == null)
            {
                Debug.LogError("Confirm button clicked with no unit selected!");
                return;
            }

            if (!_isInArmory)
            {
                SelectUnit();
            }
            else
            {
                UnitPreviewManager.Show(_currentDisplayedUnitType.Value, _currentDisplayedAbilityTypes);
            }
        }

        public void OnSelectedUnitTypeChangedClicked()
        {
            if (_currentDisplayedUnitType == null)
            {
                Debug.LogError("Confirm button clicked with no unit selected!");
                return;
            }

            // Acts only while the ability row is open. Resending the current type closes the row,
            // then returns early because the type is unchanged.
            if (_isAbilitySelection)
            {
                OnSelectedUnitTypeChanged(_currentDisplayedUnitType.Value);
            }
        }


        private void SelectUnit()
        {
            if (_currentDisplayedUnitType == null)
            {
                Debug.LogError("Tried to select unit with null type selected");
                return;
            }

            // The monster override is applied only when the configuration enables it and the
            // toggle is on, and it needs a local player controller. UnitSelected is raised in both
            // cases, carrying the unit's equipped items.
            if (StaticConfigurationManager.ClientConfiguration.MonsterOverride)
            {
                var localPlayerController = PlayerControllerClient.Me;
                if (!localPlayerController)
                {
                    Debug.LogError("No local player controller found!");
                    return;
                }

                if (_monsterOverrideToggle.isOn)
                {
                    localPlayerController.UnitSelectionControllerClient.SetMonsterOverride();
                }
            }

            UnitSelected.SafeInvoke(_currentDisplayedUnitType.Value, PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(_currentDisplayedUnitType.Value));
        }

        public void Hide()
        {
            if (_armoryContainer == null)
            {
                Debug.LogError("_armoryContainer is null!");
                return;
            }

            if (_armoryContainer.gameObject == null)
            {
                Debug.LogError("_armoryContainer.gameObject is null!");
                return;
            }

            // Returning when already inactive means VisibilityChanged(false) fires only on a real
            // change.
            if (!_armoryContainer.gameObject.activeInHierarchy)
            {
                return;
            }

            _armoryContainer.gameObject.SetActive(false);
            VisibilityChanged.SafeInvoke(false);
        }

        public void ShowArmory(bool cleanupLastSelectedUnit = true)
        {
            gameObject.SetActive(true);
            // _isMonsterSelection is forced to false before InitArmory. On the Monstery screen,
            // SetupArmoryScreen then sees a changed kind, clears the unit and runs InitArmory
            // again for monsters. On the Armory screen it returns at once.
            _isInArmory = true;
            _isMonsterSelection = false;
            // Passing false keeps the unit that was shown before.
            _currentDisplayedUnitType = cleanupLastSelectedUnit ? null : _currentDisplayedUnitType;
            // The big button is hidden during the tutorial client state.
            _bigButton.gameObject.SetActive(GameManager.ClientState != ClientStateType.Tutorial);
            _bigButtonText.text = BIG_BUTTON_PREVIEW;
            // The sprite arrives through a Done callback, so the image may change after this
            // method returns.
            ArmorySpriteManager.GetArmoryBigButtonSprite(false).Done(armoryBigButtonSprite =>
            {
                _bigButtonImage.sprite = armoryBigButtonSprite;
            });
            InitArmory();
            var unitMetaType = MetaTopBarUIManager.instance.CurrentMetaScreenType == MetaScreenType.Armory 
                ? UnitMetaType.Army : UnitMetaType.Monster;
            SetupArmoryScreen(unitMetaType);
        }

        public void SetSelectButtonInteractability(bool isInteractable)
        {
            _bigButton.interactable = isInteractable;
        }

        public void SetAbilityDisplayButtonsVisibility(bool isVisible)
        {
            _mainAbilityDisplay.SetVisibility(isVisible);
            _secondAbilityDisplay.SetVisibility(isVisible);
        }

        /// <summary>
        /// The mode chooses the background sprite, and the unit kind chooses the stage scale and
        /// display position.
        /// </summary>
        public void SetBackground()
        {
            if (_isInArmory)
            {
                if (_isMonsterSelection)
                {
                    _backgroundImage.sprite = LoadBackgroundUtil.LoadMonstryBackground();
                    _stage.localScale = MonstaryStageScale;
                    _unitDisplay.localPosition = MonstryUnitDisplayPosition;
                }
                else
                {
                    _backgroundImage.sprite = LoadBackgroundUtil.LoadArmoryBackground();
                    _stage.localScale = ArmyStageScale;
                    _unitDisplay.localPosition = ArmoryUnitDisplayPosition;
                }
            }
            else
            {
                if (_isMonsterSelection)
                {
                    _backgroundImage.sprite = LoadBackgroundUtil.LoadMonsterSelectionBackground();
                    _stage.localScale = MonstaryStageScale;
                    _unitDisplay.localPosition = MonstryUnitDisplayPosition;
                }
                else
                {
                    _backgroundImage.sprite = LoadBackgroundUtil.LoadArmySelectionBackground();
                    _stage.localScale = ArmyStageScale;
                    _unitDisplay.localPosition = ArmoryUnitDisplayPosition;
                }
            }
        }

        public void ShowUnitSelection(ShowUnitSelectionScreenMessage selectionScreenMessage)
        {
            gameObject.SetActive(true);
            if (_currentDisplayedUnitType.HasValue)
            {
                // && binds tighter than ||, so the unit is cleared when its kind does not match
                // the requested selection. For example, a monster unit is cleared when an army
                // selection is requested.
                if (selectionScreenMessage.IsMonsterSelection &&
                    !_currentDisplayedUnitType.Value.IsMonsterUnitType() ||
                    !selectionScreenMessage.IsMonsterSelection &&
                    !_currentDisplayedUnitType.Value.IsArmyUnitType())
                {
                    _currentDisplayedUnitType = null;
                }
            }

            PlayerMetaStateClientManager.ClearRecentlyChangedAbilities();
            _bigButton.gameObject.SetActive(true);
            ArmorySpriteManager.GetArmoryBigButtonSprite(true).Done(armoryBigButtonSprite =>
            {
                _bigButtonImage.sprite = armoryBigButtonSprite;
            });
            _bigButtonText.text = BIG_BUTTON_SELECT;

            _isInArmory = false;
            _isMonsterSelection = selectionScreenMessage.IsMonsterSelection;

            // Reads MonsterOverride from a configuration manager built from the settings data; the
            // toggle is shown only when it is enabled.
            var clientConfiguration = new ConfigurationManager(ConfigurationSettings.Instance.Data).GetConfiguration<ClientConfiguration>();
            _monsterOverrideToggle.gameObject.SetActive(clientConfiguration.MonsterOverride);

            InitArmory();
        }
        
        protected override void InternalOnDestroy()
        {
            ClearEventListeners();
        }

        /// <summary>
        /// Nulls this class's own events, including the static VisibilityChanged, and removes this
        /// object's handlers from other sources.
        /// </summary>
        private void ClearEventListeners()
        {
            AbilityButtonRowShown = null;
            AbilityButtonRowDisplaySwitched = null;
            VisibilityChanged = null;
            UnitSelected = null;
            SelectedUnitTypeChanged = null;
            _armoryUnitButtonRow.SelectedTypeChanged -= OnSelectedUnitTypeChanged;
            _armoryAbilityButtonRow.SelectedTypeChanged -= OnSelectedAbilityTypeChanged;
            _mainAbilityDisplay.ChangeClicked -= AbilityDisplayOnChangeClicked;
            _secondAbilityDisplay.ChangeClicked -= AbilityDisplayOnChangeClicked;
            SceneManager.activeSceneChanged -= SceneManagerOnActiveSceneChanged;

            // Guarded because the top bar instance may already be null at teardown.
            if (MetaTopBarUIManager.instance != null)
            {
                MetaTopBarUIManager.instance.ChangeInMetaScreen -= OnChangeInMetaScreen;
            }

            UbsubscribeFromGameSceneEvents();
        }

        /// <summary>
        /// Reads _isMonsterSelection and _currentDisplayedUnitType, so callers set them first.
        /// Every call reveals the container and raises VisibilityChanged(true), even when the
        /// screen is already visible.
        /// </summary>
        private void InitArmory()
        {
            _armoryUnitButtonRow.Setup(_isMonsterSelection, _currentDisplayedUnitType);
            _armoryUnitDisplay.SetupAbilities();
            ShowAbilityRow(false);
            SetBackground();
            _armoryContainer.gameObject.SetActive(true);
            VisibilityChanged.SafeInvoke(true);
        }

        /// <summary>
        /// A local unit spawning hides the screen only during monster selection.
        /// </summary>
        private void OnLocalUnitSpawned()
        {
            if (!_isMonsterSelection)
            {
                return;
            }

            Hide();
        }


        private void AbilityDisplayOnChangeClicked(byte slot)
        {
            // The slot is stored before any early return. Clicking the same slot while the row is
            // open does nothing.
            var slotChanged = slot != _selectedAbilitySlot;
            _selectedAbilitySlot = slot;

            if (_isAbilitySelection && !slotChanged)
                return;

            // If the ability row's Setup returns false, the row stays closed. If it is already
            // open and the slot changed, ShowAbilityRow switches the highlighted display.
            if (!_armoryAbilityButtonRow.Setup(_currentDisplayedUnitType.Value, slot))
                return;

            ShowAbilityRow(true, slotChanged);
        }

        private void SwitchSelectedAbilityDisplay()
        {
            // Both displays get the same flag, and each decides from it whether it is the selected
            // one.
            _mainAbilityDisplay.SwitchDisplay(IsMainAbilitySelected);
            _secondAbilityDisplay.SwitchDisplay(IsMainAbilitySelected);
            AbilityButtonRowDisplaySwitched.SafeInvoke(_selectedAbilitySlot);
        }
        
        private void RestoreAbilityDisplay()
        {
            _mainAbilityDisplay.RestoreDisplay();
            _secondAbilityDisplay.RestoreDisplay();
        }

        /// <summary>
        /// The display for the selected slot is highlighted and the other one is minimized.
        /// </summary>
        private void MinimizeAbilityDisplay()
        {
            if (IsMainAbilitySelected)
            {
                _secondAbilityDisplay.MinimizeDisplay();
                _mainAbilityDisplay.SelectDisplay();
            }
            else
            {
                _mainAbilityDisplay.MinimizeDisplay();
                _secondAbilityDisplay.SelectDisplay();
            }
        }


        /// <summary>
        /// An owned ability (level above 0), or any ability when DebugArmory is on, is equipped
        /// into the selected slot. The unit display and the matching ability display are then
        /// rebuilt. Otherwise the ability is only previewed on the unit. Either way, the displayed
        /// ability array is updated and SelectedUnitTypeChanged is raised with the stored equipped
        /// items.
        /// </summary>
        private void OnSelectedAbilityTypeChanged(AbilityType selectedAbility)
        {
            UnitType? unitType = _currentDisplayedUnitType;
            if (!unitType.HasValue)
            {
                Debug.LogError("_currentDisplayedUnitType is null");
                return;
            }

            var armoryItemData = PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(selectedAbility);
            
            var isPurchased = armoryItemData != null && armoryItemData.Level > 0;
            // For a monster with slot 1 this is true, so index 0 of _currentDisplayedAbilityTypes
            // is written; slot 2 writes index 1.
            var isMainSelected = _selectedAbilitySlot == GetSlotForAbility(_currentDisplayedUnitType.Value, true);
            
            if (isPurchased || StaticConfigurationManager.ClientConfiguration.DebugArmory)
            {
                PlayerMetaStateClientManager.SetRecentlyChangedAbilityForUnit(_currentDisplayedUnitType.Value, true);
                PlayerMetaStateClientManager.ClientInstance.SetUnitEquippedItem(_currentDisplayedUnitType.Value, 
                    selectedAbility, _selectedAbilitySlot, isArmory: true);
                _armoryUnitDisplay.SetupAbilities();
                var display = isMainSelected
                    ? _mainAbilityDisplay
                    : _secondAbilityDisplay;
                display.Setup(_currentDisplayedUnitType.Value, _selectedAbilitySlot);
            }
            else
            {
                _armoryUnitDisplay.PreviewAbilities(selectedAbility, _selectedAbilitySlot);
            }
           
            _currentDisplayedAbilityTypes[isMainSelected ? 0 : 1] = selectedAbility;
                        
            SelectedUnitTypeChanged.SafeInvoke(
                _currentDisplayedUnitType.Value, 
                PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(_currentDisplayedUnitType.Value)
            );
        }
        
        private void DisplayAbility()
        {
        }

        /// <summary>
        /// Army units map main to 0 and secondary to 1; monster units map main to 1 and secondary
        /// to 2.
        /// </summary>
        private byte GetSlotForAbility(UnitType unitType, bool isMain)
        {
            if (unitType.IsMonsterUnitType())
            {
                return (byte)(!isMain ? 2 : 1);
            }

            return (byte) (isMain ? 0 : 1);
        }

        private void OnSelectedUnitTypeChanged(UnitType unitType)
        {
            // The ability row is always closed first, so calling again with the current type does
            // only that.
            ShowAbilityRow(false);

            if (unitType == _currentDisplayedUnitType)
            {
                return;
            }

            _currentDisplayedUnitType = unitType;

            // Each missing reference logs an error and stops, leaving the later steps undone for
            // this unit.
            if (_armoryUnitInfo == null)
            {
                Debug.LogError("_armoryUnitInfo is null");
                return;
            }

            _armoryUnitInfo.SetSelectedUnitInfo(unitType);

            if (_armoryUnitDisplay == null)
            {
                Debug.LogError("_armoryUnitDisplay is null");
                return;
            }

            _armoryUnitDisplay.DisplayUnit(unitType);

            if (_mainAbilityDisplay == null)
            {
                Debug.LogError("_mainAbilityDisplay is null");
                return;
            }

            _mainAbilityDisplay.Setup(unitType, GetSlotForAbility(unitType, true));
        
            if (_secondAbilityDisplay == null)
            {
                Debug.LogError("_secondAbilityDisplay is null");
                return;
            }
        
            _secondAbilityDisplay.Setup(unitType, GetSlotForAbility(unitType, false));
        
            if (_currentDisplayedUnitType == null)
            {
                Debug.LogError("_currentDisplayedUnitType is null");
                return;
            }

            var equippedItems = PlayerMetaStateClientManager.ClientInstance.GetEquippedItems(_currentDisplayedUnitType.Value);
        
            // The equipped items are indexed by slot, so a monster's slots 1 and 2 fill array
            // indices 0 and 1.
            _currentDisplayedAbilityTypes[0] = equippedItems[GetSlotForAbility(_currentDisplayedUnitType.Value, true)];
            _currentDisplayedAbilityTypes[1] = equippedItems[GetSlotForAbility(_currentDisplayedUnitType.Value, false)];
            
            SelectedUnitTypeChanged.SafeInvoke(_currentDisplayedUnitType.Value, equippedItems);
        }

        private void ShowAbilityRow(bool isVisible, bool shouldSwitchAbilityDisplay = false)
        {
            // The animator and the display layout change only when visibility actually flips. When
            // the row is already open, a slot change just switches the highlighted display.
            if (isVisible != _isAbilitySelection)
            {
                if (isVisible)
                {
                    _uiAnimator.TrySetTrigger(ShowAbilitSeclectionTrigger);
                    MinimizeAbilityDisplay();
                }
                else
                {
                    _uiAnimator.TrySetTrigger(HideAbilitSeclectionTrigger);
                    RestoreAbilityDisplay();
                }
            }
            else if (_isAbilitySelection)
            {
                if (shouldSwitchAbilityDisplay)
                {
                    SwitchSelectedAbilityDisplay();
                }
            }
            
            // Raised on every call, even without a change; the flag is written last so the
            // comparisons above see the old state.
            AbilityButtonRowShown.SafeInvoke(isVisible);
            _isAbilitySelection = isVisible;
        }
        
        public void ShowUpgradedScreen(UpgradeAbilityData upgradeAbilityData)
        {
            _upgradedScreen.Show(upgradeAbilityData);   
        }
    }
}
