/*
 * Drives one ability tile in the armory. It reads the tile's item data from the player meta state,
 * draws its locked, owned and not-available looks, its level, attributes, markers and upgrade
 * progress, and grows the tile to show an upgrade button when enough items are collected. Clicking
 * upgrade opens a confirmation popup that asks the meta server to upgrade; a successful reply
 * updates player data, raises the static upgrade analytics event, plays a sound and rebuilds the
 * tile. While the tile is subscribed, AbilityUpdated redraws it whenever the server sends new data
 * for this ability.
 */
using System;
using Assets.Scripts.Abilities;
using Assets.Scripts.Analytics;
using Assets.Scripts.Analytics.Events.Data;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Player.Controller;
using Assets.Scripts.UI;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using MideRel.Configuration.Concrete;
using MideRel.Configuration.Data;
using MideRel.Extensions;
using MideRel.ServerComms.GameServerComms;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Types;

namespace Assets.Scripts.Lobby.Armory
{
    public class ArmoryAbilityButton : BaseArmoryButton<AbilityType>
    {
        /// <summary>
        /// Tile and background heights applied while the upgrade button is visible;
        /// HideUpgradeButton restores the heights recorded in Awake.
        /// </summary>
        private const int UPGRADE_RECT_HIEGHT = 364;
        private const int UPGRADE_BACKGROUND_RECT_HIEGHT = 318;
        /// <summary>
        /// Scale factor for the selected tile, so a selected tile is drawn 5% larger by SetClicked.
        /// </summary>
        private const float SELECTED_SIZE = 1.05f;

        [SerializeField]
        [Tooltip("The component that displays the ability's level")]
        private TextMeshProUGUI _levelText;

        [Tooltip("The upgrade button")]
        [SerializeField]
        private Button _upgradeButton;

        [Tooltip("The preview button")]
        [SerializeField]
        private Button _previewButton;

        [SerializeField]
        [Tooltip("The upgrade button")]
        private TextMeshProUGUI _upgradeButtonTitleText;

        [SerializeField]
        [Tooltip("The upgrade button")]
        private Image _upgradeButtonCoinImage;

        [Tooltip("The new marker that indicates that the ability is new")]
        [SerializeField]
        private GameObject _newMarker;

        [Tooltip("The upgrade marker that indicates that the ability can be upgraded")]
        [SerializeField]
        private GameObject _upgradeMarker;

        [Tooltip("The upgrade progress bar slider component")]
        [SerializeField]
        private Slider _upgradeProgressbarSlider;

        [Tooltip("The upgrade progress bar text component")]
        [SerializeField]
        private TextMeshProUGUI _upgradeProgressbarText;

        [Tooltip("The upgrade button cost text component")]
        [SerializeField]
        private TextMeshProUGUI _upgradeCoinPriceText;

        [Tooltip("The upgrade progress bar image component")]
        [SerializeField]
        private Image _progressbarImage;

        [Tooltip("The upgrade progress bar back ground image component")]
        [SerializeField]
        private Image _progressbarBgImage;

        [Tooltip("The icon background image component")]
        [SerializeField]
        private AbilityIcon _abilityIcon;

        [Tooltip("The icon background image component")]
        [SerializeField]
        private Image _iconContainerImage;

        [Tooltip("The lock image component")]
        [SerializeField]
        private Image _lockImage;

        [Tooltip("The lock image component")]
        [SerializeField]
        private TextMeshProUGUI _lockText;

        [Tooltip("Armory ability attributes")]
        [SerializeField]
        private ArmoryAbilityAttribute[] _armoryAbilityAttributesPlaceHolder;

        [Tooltip("NotAbailbleContainer")]
        [SerializeField]
        private GameObject _notAvailbleContainer;

        private ArmoryItemData _armoryItemData;
        private ClientConfiguration _config;
        private AbilityType _abilityType;
        /// <summary>
        /// Heights read from the layout in Awake, so hiding the upgrade button can undo the
        /// enlarged upgrade heights; they stay 0 if Awake has not run first.
        /// </summary>
        private float _rectHeightDefault;
        private float _rectBackgroundHieghtDefault;
        /// <summary>
        /// Attribute count from the last SetAttributes call; the first this many placeholders are
        /// shown.
        /// </summary>
        private int _numberOfAttributes;
        /// <summary>
        /// True only when the ability is neither owned (level above 0) nor purchased; set in
        /// SetLockedUnlockedActiveState and read by the later display steps.
        /// </summary>
        private bool _isLocked;
        /// <summary>
        /// Unlock arena from the login response's locked items, or 0 when the ability is not locked
        /// or has no entry.
        /// </summary>
        private int _unlockAtArena;
        private RectTransform _abilityRect;
        private RectTransform _backgroundRect;
        private RectTransform _upgradeButtonRect;
        private UpgradeAbilityData _upgradeAbilityData;
        private ArmoryAbilityAttributesSetter _armoryAbilityAttributesSetter;
        private readonly Vector3 _selectedScale = new Vector3(SELECTED_SIZE, SELECTED_SIZE, 0f);
        private readonly Vector3 _unselectedScale = new Vector3(1f, 1f, 0f);

        public static event Action<ArmoryAbilitySuccessfulUpgradeData> ArmoryAbilitySuccessfulUpgrade;

        public RectTransform UpgradeButtonRectTransform
        {
            get { return _upgradeButtonRect; }
        }
        
        protected override void Awake()
        {
            base.Awake();
            _upgradeButtonRect = _upgradeButton.GetComponent<RectTransform>();
            _config =
                new ConfigurationManager(ConfigurationSettings.Instance.Data).GetConfiguration<ClientConfiguration>();
            // Heights must be recorded here, before any setup enlarges the tile for the upgrade
            // button, or the enlarged value would become the default.
            SaveDefaultRectHeights();
        }

        private void SaveDefaultRectHeights()
        {
            _abilityRect = transform as RectTransform;
            _backgroundRect = BackgroundImage.transform as RectTransform;

            if (_abilityRect != null)
            {
                _rectHeightDefault = _abilityRect.sizeDelta.y;
            }

            if (_backgroundRect != null)
            {
                _rectBackgroundHieghtDefault = _backgroundRect.sizeDelta.y;
            }
        }

        /// <summary>
        /// Owned means item data exists with a level above 0; a purchased ability at level 0 is not
        /// owned.
        /// </summary>
        public bool HasItem
        {
            get { return ((_armoryItemData != null) && (_armoryItemData.Level > 0)); }
        }

        private bool IsDebugMode
        {
            get { return _config.DebugArmory; }
        }

        protected override void InternalCleanup()
        {
            base.InternalCleanup();
            // Drops every handler on the static event, not only this tile's, and stops this tile
            // reacting to server ability updates.
            ArmoryAbilitySuccessfulUpgrade = null;
            PlayerMetaStateClientManager.ClientInstance.AbilityUpdated -= OnAbilityUpdated;
        }

        protected override void OnDestroyInternal()
        {
        }

        /// <summary>
        /// A locked ability with an unlock arena above 10 cannot be clicked or previewed and its
        /// lock text reads "Coming Soon".
        /// </summary>
        public bool IsCompletelyLocked
        {
            get { return _unlockAtArena > 10; }
        }

        public override void OnClicked()
        {
            // The new marker is cleared and the tile selected even for locked tiles; only the base
            // click below is gated.
            TurnOffNewMarker();
            SetSelectedMode(true);
            
            if (!enabled || IsCompletelyLocked)
            {
                return;
            }
            
            // The base click runs only in debug mode, for an owned ability, or while the armory
            // manager reports being in the armory.
            if (IsDebugMode || HasItem || MonoSingleton<ArmoryUiManager>.instance.IsInArmory)
            {
                base.OnClicked();
            }
        }

        public void OnPreviewClicked()
        {
            OnClicked();
            MonoSingleton<ArmoryUiManager>.instance.OnSelectOrPreviewButtonClicked();
        }

        protected override string GetName()
        {
            return MonoSingleton<DisplayNameManager>.instance.GetAbilityName(_abilityType);
        }

        private void TurnOffNewMarker()
        {
            // The marker is hidden only when the meta state reports that it removed the new flag.
            if (PlayerMetaStateClientManager.RemoveNewAbility(Type))
            {
                _newMarker.SetActive(false);
            }
        }

        /// <summary>
        /// Because SetSelectedMode toggles enabled, Unity calls this only while the tile is
        /// selected; holding the left button anywhere outside both the tile and its upgrade button
        /// deselects it.
        /// </summary>
        private void Update()
        {
            if (!Input.GetMouseButton(0) ||
                (RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), Input.mousePosition)) ||
                (RectTransformUtility.RectangleContainsScreenPoint(_upgradeButton.GetComponent<RectTransform>(),
                    Input.mousePosition)))
            {
                return;
            }

            SetSelectedMode(false);
        }

        protected override void InternalSetup(AbilityType id)
        {
            // Item data can be null for an ability the player has never had; HasItem and the
            // display steps handle that.
            _armoryItemData = PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(id);
            _abilityType = id;
            DisplayAbility();
            RefreshProgressbar();
            // This subscription is removed in InternalCleanup.
            PlayerMetaStateClientManager.ClientInstance.AbilityUpdated += OnAbilityUpdated;
        }

        private void DisplayAbility()
        {
            // The lock state step must run before the not-available message, preview button and
            // attributes, because they read _isLocked and _unlockAtArena.
            SetLockedUnlockedColors();
            SetLockedUnlockedActiveState();
            SetNotAvailableMessage();
            _previewButton.gameObject.SetActive(MonoSingleton<ArmoryUiManager>.instance.IsInArmory && !HasItem &&
                                            !IsCompletelyLocked  && (GameManager.ClientState != ClientStateType.Tutorial));
            // The sprite loads asynchronously, so SetData may run after the rest of the display
            // has already been drawn.
            ArmorySpriteManager.GetAbilityImage(Type).Done(sprite =>
            {
                SetData(Type, sprite);
            });
            SetUpgradeButton();
            SetSelectedMode(false);
            SetLevelText();
            SetIconSprite();
            _newMarker.SetActive(PlayerMetaStateClientManager.IsAbilityFlaggedAsNew(Type));
            _upgradeMarker.SetActive(PlayerMetaStateClientManager.IsAbilityUpgradeable(Type));
            SetAttributes(Type);
        }

        private void SetNotAvailableMessage()
        {
            // Shown for an ability that is purchased but not owned (level 0): neither locked nor
            // owned.
            _notAvailbleContainer.gameObject.SetActive(!_isLocked && !HasItem);
        }

        private void SetIconSprite()
        {
            _abilityIcon.SetAbilityIcon(Type);
        }

        private void SetLevelText()
        {
            if (_armoryItemData == null)
            {
                _levelText.text = string.Empty;
                return;
            }
            _levelText.text = string.Format("Level {0}", _armoryItemData.Level);
        }

        private void SetLockedUnlockedColors()
        {
            Color backgroundColor = !HasItem ? ColorValuesUtil._LockedColor : ColorValuesUtil._defaultColor;
            Image.color = backgroundColor;
            BackgroundImage.color = backgroundColor;
            _iconContainerImage.color = backgroundColor;
        }

        private void SetLockedUnlockedActiveState()
        {
            _levelText.gameObject.SetActive(HasItem);
            _progressbarBgImage.gameObject.SetActive(HasItem);
            _progressbarImage.gameObject.SetActive(HasItem);
            var hasPurchasedItem = PlayerMetaStateClientManager.ClientInstance.GetUnlockedItemDataById(_abilityType) != null;
            _isLocked = !HasItem && !hasPurchasedItem;
            _lockImage.gameObject.SetActive(_isLocked);
            _lockText.gameObject.SetActive(_isLocked);

            // The two checks reduce to !HasItem, since a locked ability is never owned.
            if (_isLocked || !HasItem)
            {
                TurnOffAttributes();
            }

            if (!_isLocked)
            {
                _unlockAtArena = 0;
                return;
            }

            // TryGetValue leaves _unlockAtArena at 0 when the ability has no entry, giving "Class
            // 0".
            MetaServerWrapper.LoginResponse.LockedItems.TryGetValue(_abilityType, out _unlockAtArena);
            // For example, an unlock arena of 3 shows "Class 3", while 11 passes the above-10
            // check and shows "Coming Soon".
            _lockText.text = IsCompletelyLocked ?  "Coming Soon" : string.Format("Class {0}", _unlockAtArena);
        }

        private void TurnOffAttributes()
        {
            for (int i = 0; i < _armoryAbilityAttributesPlaceHolder.Length; i++)
            {
                _armoryAbilityAttributesPlaceHolder[i].gameObject.SetActive(false);
            }
        }

        private void SetUpgradeButton()
        {
            // The button appears only for an owned ability whose next-level data exists and whose
            // collected item count is enough for the upgrade.
            var shouldShowUpgradeButton = HasItem &&
                                          _armoryItemData != null &&
                                          _armoryItemData.UpgradeData != null &&
                                          _armoryItemData.HasEnoughItemsForUpgrade;

            if (shouldShowUpgradeButton)
            {
                ShowUpgradeButton();
            }
            else
            {
                HideUpgradeButton();
            }
        }

        private void ShowUpgradeButton()
        {
            if (_armoryItemData.UpgradeData == null)
            {
                return;
            }

            SetRectHieght(_abilityRect, UPGRADE_RECT_HIEGHT);
            SetRectHieght(_backgroundRect, UPGRADE_BACKGROUND_RECT_HIEGHT);
            // "N0" formats the cost with group separators and no decimals, so 1500 shows as 1,500
            // in cultures that use a comma.
            _upgradeCoinPriceText.text = _armoryItemData.UpgradeData.Cash.ToString("N0");
            _upgradeButton.gameObject.SetActive(true);
            // Being short on cash still shows the button, but makes it non-interactable and greys
            // its title, price and coin.
            var canAffordTheCash = _armoryItemData.UpgradeData.Cash <= PlayerMetaStateClientManager.ClientInstance.PlayerData.Cash;
            _upgradeButton.interactable = canAffordTheCash;
            _upgradeButtonTitleText.color = !canAffordTheCash
                ? ColorValuesUtil._inactiveButtonTextColor
                : ColorValuesUtil._defaultColor;
            _upgradeCoinPriceText.color = !canAffordTheCash
                ? ColorValuesUtil._inactiveButtonTextColor
                : ColorValuesUtil._defaultColor;
            _upgradeButtonCoinImage.color = !canAffordTheCash
                ? ColorValuesUtil._inactiveButtonTextColor
                : ColorValuesUtil._defaultColor;
        }

        private void HideUpgradeButton()
        {
            SetRectHieght(_abilityRect, _rectHeightDefault);
            SetRectHieght(_backgroundRect, _rectBackgroundHieghtDefault);
            _upgradeButton.gameObject.SetActive(false);
        }

        private static void SetRectHieght(RectTransform rect, float hieght)
        {
            if (rect == null)
            {
                return;
            }

            // Only the height changes; the width from sizeDelta is kept.
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, hieght);
        }

        private void RefreshProgressbar()
        {
            // A tile with no owned item or no next-level data gets the default colours, and its
            // bar and text are hidden by the lines at the end.
            if (!HasItem || _armoryItemData.UpgradeData == null)
            {
                SetProgressBarColor(false);
            }
            else
            {
                // Float casts avoid integer division; for example, 30 of 40 items with maxValue 1
                // gives 0.75, and 50 of 40 gives 1.25, which colours the bar for upgrade.
                var percentage = ((float) _armoryItemData.Amount/(float) _armoryItemData.UpgradeData.Amount)*
                                 _upgradeProgressbarSlider.maxValue;
                _upgradeProgressbarText.text = !_armoryItemData.IsMaxLevel
                    ? string.Format("{0}/{1}", _armoryItemData.Amount, _armoryItemData.UpgradeData.Amount)
                    : "Max";
                // At max level the text reads "Max" and the bar is full, but the colour below
                // still follows the collected ratio.
                _upgradeProgressbarSlider.value = !_armoryItemData.IsMaxLevel
                    ? percentage
                    : _upgradeProgressbarSlider.maxValue;
                SetProgressBarColor((percentage >= _upgradeProgressbarSlider.maxValue));
            }

            _upgradeProgressbarText.gameObject.SetActive(HasItem);
            _upgradeProgressbarSlider.gameObject.SetActive(HasItem);
        }

        private void SetProgressBarColor(bool canUpgrade)
        {
            if (canUpgrade)
            {
                _progressbarImage.color = ColorValuesUtil._progressBarUpgradeColor;
                _progressbarBgImage.color = ColorValuesUtil._progressBarBgUpgradeColor;
            }
            else
            {
                _progressbarImage.color = ColorValuesUtil._progressBarDefaultColor;
                _progressbarBgImage.color = ColorValuesUtil._progressBarBgDefaultColor;
            }
        }

        private void OnAbilityUpdated(ArmoryItemData armoryItemData)
        {
            // The event fires for every ability, so only updates whose Id matches this tile are
            // applied.
            if (Type != armoryItemData.Id)
            {
                return;
            }

            _armoryItemData = armoryItemData;
            DisplayAbility();
            RefreshProgressbar();
        }

        private void SetAttributes(AbilityType abilityType)
        {
            if (_isLocked || !HasItem)
            {
                return;
            }
            // A new setter is built on each display; SendAnalyticEvent reads the latest one, which
            // exists only if this owned-item check passed, a check the upgrade button also needs.
            _armoryAbilityAttributesSetter = new ArmoryAbilityAttributesSetter();
            _armoryAbilityAttributesSetter.Bind(abilityType, _armoryAbilityAttributesPlaceHolder, false, true);
            _numberOfAttributes = _armoryAbilityAttributesSetter.NumberOfAttributes;
            for (int i = 0; i < _armoryAbilityAttributesPlaceHolder.Length; i++)
            {
                // For example, with 5 placeholders and 3 attributes, the first 3 are shown and the
                // last 2 hidden.
                _armoryAbilityAttributesPlaceHolder[i].gameObject.SetActive(i < _numberOfAttributes);
            }
        }


        public void OnUpgradeClicked()
        {
            // The popup data is built after the sprite loads, and _upgradeAbilityData keeps it for
            // the upgraded screen shown after the server replies.
            ArmorySpriteManager.GetAbilityImage(_abilityType).Done(abilityImageSprite =>
            {
                _upgradeAbilityData = new UpgradeAbilityData(_armoryItemData.UpgradeData.Cash, _abilityType,
                    _armoryItemData.Level,
                    _armoryItemData.Amount, _armoryItemData.UpgradeData.Amount, abilityImageSprite);
                UpgradeAbilityPopup.Instance.Show(_upgradeAbilityData,
                    () => MetaServerWrapper.UpgradeItem(_abilityType, UpgradeItemCallback));
            });
        }

        private void UpgradeItemCallback(Response<UpgradeItemResponse> response)
        {
            // A transport-level failure is ignored silently; a server reply that rejects the
            // upgrade goes to HandleFailedUpgrade.
            if (!response.IsOk)
            {
                return;
            }
            UpgradeItemResponse data = response.ResponseData;

            if (!data.IsOk)
            {
                HandleFailedUpgrade(data);
                return;
            }

            var inArmory = MonoSingleton<ArmoryUiManager>.instance.IsInArmory;
            // Outside the armory, the in-game player proxy also refreshes its player data.
            if (!inArmory && PlayerControllerClient.Me != null)
            {
                PlayerControllerClient.Me.OwningProxy.UpdatePlayerData();
            }

            PlayerMetaStateClientManager.ClientInstance.UpdatePlayerData(response.ResponseData.PlayerData);

            // Analytics runs before Setup below, so it reads the pre-upgrade UpgradeData and
            // attribute setter held by this tile.
            SendAnalyticEvent(response);

            // Plays the monster sound when the displayed unit type is a monster, and the army
            // sound otherwise; no sound plays if no unit type is displayed.
            if (MonoSingleton<ArmoryUiManager>.instance.CurrentDisplayedUnitType.HasValue)
            {
                MonoSingleton<UISoundManager>.instance.PlayUiSound(
                    MonoSingleton<ArmoryUiManager>.instance.CurrentDisplayedUnitType.Value.IsMonsterUnitType()
                        ? UISoundManager.UiSoundType.MonsterAbilityUpgrade
                        : UISoundManager.UiSoundType.ArmyAbilityUpgrade);
            }
            Debug.LogFormat("Upgraded: {0} to Level: {1}!", response.ResponseData.Id, response.ResponseData.CurrentLevel);
            MonoSingleton<ArmoryUiManager>.instance.ShowUpgradedScreen(_upgradeAbilityData);
            // Rebuilds the tile from the refreshed meta state, so level, progress and upgrade
            // button show the new level.
            Setup(_abilityType);
            MonoSingleton<MetaTopBarNotificationManager>.instance.UpdateAbilityUpgradeNotifications();
        }

        private void SendAnalyticEvent(Response<UpgradeItemResponse> response)
        {
            var armoryAbilitySuccessfulUpgradeData = new ArmoryAbilitySuccessfulUpgradeData(
                _armoryItemData.UpgradeData,
                response.ResponseData,
                _armoryAbilityAttributesSetter.GetAbilityAttributeUpgradeDatas());
            
            ArmoryAbilitySuccessfulUpgrade.SafeInvoke(armoryAbilitySuccessfulUpgradeData, true);
        }

        private static void HandleFailedUpgrade(UpgradeItemResponse data)
        {
            // Only the two insufficient-resources codes are logged; other failure codes are
            // ignored.
            if (data.StatusCode == StatusCodeType.InsufficientAmountForLevelUp ||
                data.StatusCode == StatusCodeType.InsufficientCashForLevelUp)
            {
                Debug.Log("You too poor :(");
            }
        }

        private void SetSelectedMode(bool isSelected)
        {
            // Selection is tracked through the component's enabled flag, which also turns the
            // Update deselect check on and off.
            enabled = isSelected;
        }

        public override void SetClicked(bool isClicked)
        {
            // Switches between unit scale and the 1.05 selected scale on x and y.
            gameObject.transform.localScale = !isClicked ? _unselectedScale : _selectedScale;
        }
    }
}
