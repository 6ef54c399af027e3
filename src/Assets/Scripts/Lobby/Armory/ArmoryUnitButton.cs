/*
 * Drives one unit tile in the armory's unit list, and the scrolling row that holds those tiles.
 * Each button loads its unit sprite. It then keeps its lock state, lock label, colour, and its new
 * and upgrade markers in step with the player's meta state, refreshing whenever that state raises
 * one of its three events. The row builds its buttons from the monster or army unit list and
 * selects the previously chosen unit, or else the first one. It offsets itself for notched iPhone
 * screens and scrolls to the top or bottom so a given unit's button is in view.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Units;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using MideRel.Extensions;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Armory
{
    [RequireComponent(typeof (Button))]
    public class ArmoryUnitButton : BaseArmoryButton<UnitType>
    {
        /// <summary>
        /// Scale factor for the selected button; SetClicked applies it to both the transform scale
        /// and the layout minimum height, so neighbouring buttons make room.
        /// </summary>
        private const float SELECTED_SIZE = 1.2f;

        [Tooltip("The new marker gameobject")]
        [SerializeField]
        private GameObject _newMarker;

        [Tooltip("The upgrade marker gameobject")]
        [SerializeField]
        private GameObject _upgradeMarker;

        [SerializeField]
        [Tooltip("The lock marker gameobject")]
        private GameObject _lockedMarker;

        [SerializeField]
        [Tooltip("The lock marker text")]
        private TextMeshProUGUI _lockedText;

        [SerializeField]
        [Tooltip("The lock marker text")]
        private Image _background;

        private LayoutElement _layoutElement;
        /// <summary>
        /// Minimum height read from the LayoutElement in Awake, kept as the unselected height that
        /// SetClicked scales from.
        /// </summary>
        private float _minLayoutElmentHight;

    	private bool _isLocked;
    	/// <summary>
    	/// Becomes true only after the unit sprite has loaded and SetData has run; until then
    	/// Refresh updates the lock flag but leaves markers, label and colours untouched.
    	/// </summary>
    	private bool _wasSetUp;
    	private Units.UnitType _unitType;

        private readonly Vector3 _selectedScale = new Vector3(SELECTED_SIZE, SELECTED_SIZE, 0f);
        private readonly Vector3 _unselectedScale = new Vector3(1, 1, 0f);

        /// <summary>
        /// Called from the base class on destruction; removes the static meta-state subscriptions
        /// made in OnEnable.
        /// </summary>
        protected override void OnDestroyInternal()
        {
            PlayerMetaStateClientManager.NewAbilityModified -= OnNewAbilityModified;
            PlayerMetaStateClientManager.LockedUnitsChanged -= OnLockedUnitsChanged;
        }

        protected override string GetName()
        {
            return MonoSingleton<DisplayNameManager>.instance.GetUnitName(_unitType);
        }

        /// <summary>
        /// Type is already set by the base Setup before this runs. The sprite arrives through the
        /// Done callback; if it is null, the error is logged and the button stays un-set-up, so
        /// Refresh keeps skipping its marker and lock visuals.
        /// </summary>
        protected override void InternalSetup(UnitType unitType)
        {
            _unitType = unitType;

            ArmorySpriteManager.GetUnitImage(unitType)
                .Done(unitImageSprite =>
                {              
                    if (unitImageSprite == null)
                    {
                        Debug.LogError("Could not load unit: " + unitType + " sprite from resources");
                        return;
                    }

                    SetData(unitType, unitImageSprite);

    				_wasSetUp = true;

    				Refresh();
                });
        }

        /// <summary>
        /// Each handler is removed before it is added, so enabling the button again never
        /// subscribes it twice; the closing Refresh catches any meta-state change made while the
        /// button was disabled.
        /// </summary>
        private void OnEnable()
        {
            PlayerMetaStateClientManager.NewAbilityModified -= OnNewAbilityModified;
            PlayerMetaStateClientManager.NewAbilityModified += OnNewAbilityModified;
            PlayerMetaStateClientManager.LockedUnitsChanged -= OnLockedUnitsChanged;
            PlayerMetaStateClientManager.LockedUnitsChanged += OnLockedUnitsChanged;
            PlayerMetaStateClientManager.ClientInstance.AbilityUpdated -= OnAbilityUpdated;
            PlayerMetaStateClientManager.ClientInstance.AbilityUpdated += OnAbilityUpdated;
            Refresh();
        }

        private void OnDisable()
        {
            PlayerMetaStateClientManager.NewAbilityModified -= OnNewAbilityModified;
            PlayerMetaStateClientManager.LockedUnitsChanged -= OnLockedUnitsChanged;
            PlayerMetaStateClientManager.ClientInstance.AbilityUpdated -= OnAbilityUpdated;
        }

    	/// <summary>
    	/// A unit counts as locked only when LockedUnits exists and has an entry for it; a null map
    	/// means nothing is locked.
    	/// </summary>
    	private void RefreshLockStatus()
    	{
    		var lockedUnits = PlayerMetaStateClientManager.LockedUnits;

    		_isLocked = lockedUnits != null && lockedUnits.ContainsKey(_unitType);
    	}

        /// <summary>
        /// Requires a LayoutElement on the same object; its minHeight is cached before any
        /// selection changes it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _layoutElement = GetComponent<LayoutElement>();
            _minLayoutElmentHight = _layoutElement.minHeight;
        }

        private void OnAbilityUpdated(ArmoryItemData amroryiItemData)
        {
            Refresh();
        }

        private void OnLockedUnitsChanged()
        {
            Refresh();
        }

        private void OnNewAbilityModified(AbilityType abilityType, bool wasAdded)
        {
            Refresh();
        }

        /// <summary>
        /// Lock status is recomputed even before setup, so it is current when the sprite callback
        /// calls Refresh; SetLocked runs before the marker updates, which read the same _isLocked
        /// flag.
        /// </summary>
        public void Refresh()
        {
    		RefreshLockStatus();

    		if (!_wasSetUp)
    		{
    			return;
    		}

    		SetLocked();
            RefreshNewMarker();
            RefreshUpgradeMarker();
        }

        /// <summary>
        /// Shows the new marker when at least one of this unit's dynamic abilities is flagged as
        /// new; the marker is hidden first and stays hidden for a locked unit.
        /// </summary>
        private void RefreshNewMarker()
        {
            var dynamicAbilityMetadatas = DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(Type);
            _newMarker.SetActive(false);

            if(_isLocked)
            {
                return;
            }

            foreach (var metadata in dynamicAbilityMetadatas)
            {
                var flagAsNew = PlayerMetaStateClientManager.IsAbilityFlaggedAsNew(metadata.Id);
                if (flagAsNew)
                {
                    _newMarker.SetActive(true);
                    break;
                }
            }
        }

        /// <summary>
        /// Example: with a cached minimum height of 100, selecting sets it to 120 and the x and y
        /// scale to 1.2; deselecting restores 100 and scale 1. The z scale is set to 0 in both
        /// cases.
        /// </summary>
        public override void SetClicked(bool isClicked)
        {
            gameObject.transform.localScale = isClicked ? _selectedScale : _unselectedScale;
            _layoutElement.minHeight = isClicked ? (_minLayoutElmentHight * SELECTED_SIZE) : _minLayoutElmentHight;
            _background.sprite = SpriteManager.instance.GetUnitButtonBackground(isClicked);
        }

        /// <summary>
        /// Same pattern as RefreshNewMarker, but shows the marker when any of the unit's abilities
        /// can be upgraded.
        /// </summary>
        private void RefreshUpgradeMarker()
        {
            var dynamicAbilityMetadatas = DynamicAbilityMetadataManager.GetUnitDynamicAbilityMetadatas(Type);
            _upgradeMarker.SetActive(false);

            if (_isLocked)
            {
                return;
            }

            for (int i = 0; i < dynamicAbilityMetadatas.Length; i++)
            {
                var dynamicAbilityMetadata = dynamicAbilityMetadatas[i];
                var isUpgradeable = PlayerMetaStateClientManager.IsAbilityUpgradeable(dynamicAbilityMetadata.Id);
                if (isUpgradeable)
                {
                    _upgradeMarker.SetActive(true);
                    break;
                }
            }
        }

        /// <summary>
        /// Outside the armory, a locked unit's button cannot be pressed unless the client
        /// configuration's DebugArmory is on; inside the armory every button stays interactable.
        /// The lock marker and label show exactly when the unit is locked, and the label reads
        /// Class followed by the value LockedUnits holds for this unit.
        /// </summary>
        private void SetLocked()
        {
            if (ArmoryUiManager.instance == null)
            {
                Debug.LogError("Null ref for armoryUiManager, ArmoryUnitButton");
                return;
            }

            var button = GetComponent<Button>();

            if (!ArmoryUiManager.instance.IsInArmory)
            {
    			button.interactable = !_isLocked || StaticConfigurationManager.ClientConfiguration.DebugArmory;
            }
            else
            {
                button.interactable = true;
            }

            SetLockedColor();
            _lockedMarker.SetActive(_isLocked);
            _lockedText.gameObject.SetActive(_isLocked);
    		if (_isLocked)
    		{
    			var levelsLockedAt = PlayerMetaStateClientManager.LockedUnits.GetValueOrNull(_unitType);
    			_lockedText.text = $"Class {levelsLockedAt}";
    		}
        }

        /// <summary>
        /// The unit image and the base class's background image get the same tint, locked or
        /// unlocked.
        /// </summary>
        private void SetLockedColor()
        {    
            var color = _isLocked ? ColorValuesUtil._LockedColor : ColorValuesUtil._defaultColor;
            Image.color = color;
            BackgroundImage.color = color;
        }

        /// <summary>
        /// ClientInstance may already be gone at destruction, so the instance event is unsubscribed
        /// only when it still exists; the static events need no such check.
        /// </summary>
        public void OnDestroy()
        {
            PlayerMetaStateClientManager.NewAbilityModified -= OnNewAbilityModified;
            PlayerMetaStateClientManager.LockedUnitsChanged -= OnLockedUnitsChanged;

    		if (PlayerMetaStateClientManager.ClientInstance == null)
    		{
    			return;
    		}

            PlayerMetaStateClientManager.ClientInstance.AbilityUpdated -= OnAbilityUpdated;
        }
    }

    /// <summary>
    /// Row of unit buttons inside a vertical ScrollRect, pooled through the base row class.
    /// </summary>
    public class ArmoryUnitButtonRow : BaseArmoryButtonRow<ArmoryUnitButton,UnitType>
    {
        /// <summary>
        /// Buttons at index 4 or lower are treated as visible with the scroll at the top; later
        /// ones need the scroll at the bottom.
        /// </summary>
        private const int VISIBLE_SCROLL_RECT_BOTTON_UNIT_BUTTON_INDEX = 4;
        private const float SCROLL_RECT_TOP_VALUE = 1f;
        private const float SCROLL_RECT_BOTTOM_VALUE = 0f;

        [SerializeField]
        private ScrollRect _scrollRect;

        [Tooltip("The pivot used to offset the entire unit button panel")]
        [SerializeField]
        private RectTransform _offsetPivot;

        private UnitType[] _selectableUnitTypes;
        /// <summary>
        /// The offset pivot's original x, captured on the first notch adjustment so later calls add
        /// the notch width to the same base instead of stacking it.
        /// </summary>
        private float? _startPositionX;

        /// <summary>
        /// Earlier buttons return to the pool before the new list is built. The previously selected
        /// type is clicked if it is in the new list, and with no previous type the first button is
        /// clicked. If the previous type is absent from this list, no button is selected. Clicking
        /// goes through the button's Clicked event, which CreateButton wired to the row's selection
        /// handler.
        /// </summary>
        public void Setup(bool isMonsterSelection, UnitType? previousSelectedUnitType)
        {
            ClearButtons();
            ResetUnitRowPosition(SCROLL_RECT_TOP_VALUE);

            _selectableUnitTypes = isMonsterSelection
               ? UnitSelectionManager.SelectableMonsterUnitTypes
               : UnitSelectionManager.SelectableArmyUnitTypes;

            ResetUnitRowPosition(SCROLL_RECT_TOP_VALUE);

	        HandleIPhoneX();

            for (int i = 0; i < _selectableUnitTypes.Length; i++)
            {
                var button = CreateButton(_selectableUnitTypes[i]);

                if ((previousSelectedUnitType != null && _selectableUnitTypes[i] == previousSelectedUnitType.Value) ||
                    (previousSelectedUnitType == null && i == 0))
                {
                    button.OnClicked();
                }
            }
        }

        /// <summary>
        /// Example: a pivot starting at x 10 with a notch width of 44 is placed at 54 on every
        /// call, never at 98.
        /// </summary>
        private void HandleIPhoneX()
        {
            if (!DeviceUtil.IsPhoneX)
            {
                return;
            }

            if (_startPositionX == null)
            {
                _startPositionX = _offsetPivot.position.x;
            }

            _offsetPivot.SetPositionX(_startPositionX.Value + DeviceUtil.IphoneXNotchWidth);
        }

        /// <summary>
        /// A verticalNormalizedPosition of 1 is the top of the content and 0 is the bottom.
        /// </summary>
        private void ResetUnitRowPosition(float targetPosition)
        {
            //This command forces the scroll position to update immediately
            Canvas.ForceUpdateCanvases();

            _scrollRect.verticalNormalizedPosition = targetPosition;

            //This command forces the scroll position to update immediately
            Canvas.ForceUpdateCanvases();
        }

        /// <summary>
        /// The index is the button's position among the dictionary's values as enumerated. Example:
        /// index 3 scrolls to the top (1) and index 6 to the bottom (0). A unit type with no button
        /// makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public void ResetUnitRowPositionToUnitButton(UnitType unitType)
        {
            var unitButton = _unitButtons[unitType];

            var unitPosition = _unitButtons.Values.ToList().IndexOf(unitButton);
            var scrollRectPosition = unitPosition <= VISIBLE_SCROLL_RECT_BOTTON_UNIT_BUTTON_INDEX
                ? SCROLL_RECT_TOP_VALUE 
                : SCROLL_RECT_BOTTOM_VALUE;

            ResetUnitRowPosition(scrollRectPosition);
        }

        /// <summary>
        /// Re-reads lock, marker and colour state for every current button.
        /// </summary>
        public void Refresh()
        {
            foreach (var armoryUnitButton in _unitButtons)
            {
                armoryUnitButton.Value.Refresh();
            }
        }
    }
}
