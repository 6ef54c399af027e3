/*
 * Drives one army chest slot in the lobby. It renders the slot as empty, locked, counting down or
 * ready to claim from an ArmyChestData, and turns clicks into server requests. Setup is the entry
 * point: it picks a state and, for an active chest with time left, starts a Timer. The timer's
 * ticks refresh the countdown and gem price, and its completion marks the chest claimable. Clicks
 * go through popups to MetaServerWrapper calls, and while a call is pending, IsAwaitingResponse
 * blocks clicks on every slot through ArmyChestButtonRow. State changes raise ButtonStateUpdated
 * so the row can recompute its summary.
 */
using System;
using Assets.Scripts.Analytics.Events.Data;
using Assets.Scripts.Lobby.Chest_Buttons;
using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.UI.MetaTopBar;
using Assets.Scripts.Utils;
using Cobra.Scripts.UI.Store;
using MideRel.ServerComms.GameServerComms;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
[RequireComponent(typeof(RectTransform))]
public class ArmyChestButton : MonoBehaviour
{
    [Tooltip("The color property of the sprite when the chest is available")]
    [SerializeField]
    private Color _chestAvailableColor = Color.white;

    [Tooltip("The color property of the sprite when the chest is unavailable")]
    [SerializeField]
    private Color _chestUnavailableColor = new Color(0.25f, 0.25f, 0.4f, 1f);

    [Tooltip("This chest's call to action component")]
    [SerializeField]
    [Header("Call To Action")]
    protected ChestCallToActionView _ChestCallToActionView;

    [Tooltip("Image thats behind the chest")]
    [SerializeField]
    [Header("Background Sprite")]
    private Image _backgroundImage;

    [Tooltip("The color property of the sprite when the chest is available")]
    [SerializeField]
    private Sprite _chestAvailableBackgroundSprite;

    [Tooltip("The chest button")]
    [SerializeField]
    private Button _chestButton;

    [Tooltip("The color property of the sprite when the chest is available")]
    [SerializeField]
    private Sprite _chestUnvailableBackgroundSprite;

    [Tooltip("Image representing the chest type")]
    [SerializeField]
    [Header("Chest Sprite")]
    [Space]
    private Image _chestImage;

    [Tooltip("Image of the chest's shadow")]
    [SerializeField]
    private Image _chestShadowImage;

    [Tooltip("The cost in gems to immediately unlock")]
    [SerializeField]
    private TextMeshProUGUI _gemCost;

    [Tooltip("Contains all the opening chest UI elements")]
    [SerializeField]
    private GameObject _openingContainer;

    [Tooltip("Contains all the locked chest UI elements")]
    [SerializeField]
    private GameObject _lockedContainer;

    [Tooltip("Text showing the time left for unlocking")]
    [SerializeField]
    private TextMeshProUGUI _timerText;

    [Tooltip("Text showing the time required for unlocking")]
    [SerializeField]
    private TextMeshProUGUI _lockedText;

    [Tooltip("Text showing the chest can be opened")]
    [SerializeField]
    private TextMeshProUGUI _openText;

    [Tooltip("Text showing the chest's arena")]
    [SerializeField]
    private TextMeshProUGUI _arenaText;

    /// <summary>
    /// Null until Setup is given chest data; most methods return early or show the empty state when
    /// it is null.
    /// </summary>
    private ArmyChestData _chestData;
    /// <summary>
    /// Countdown for an active chest. Setup and completion dispose it and set it to null, so a
    /// non-null value means a countdown is in progress.
    /// </summary>
    private Timer _timer;
    /// <summary>
    /// Slot position in the row, sent to the server to identify which chest to unlock or open.
    /// </summary>
    private int _index;

    /// <summary>
    /// Set only by OnTimerDone and cleared by Setup; decides whether a click opens the chest or
    /// offers to unlock it.
    /// </summary>
    private bool _IsAvailableForClaim;

    public RectTransform RectTransform { get; private set; }
    public ArmyChestData ChestData => _chestData;

    public bool IsAvailableForClaim => _IsAvailableForClaim;

    public event Action<ArmyChestButton> ButtonStateUpdated;
    public event Action<ArmyChestButton> PopupOpened;

    /// <summary>
    /// True while a countdown runs for an unclaimed chest; the row uses it to find the one chest
    /// currently unlocking.
    /// </summary>
    public bool IsBeingUnlocked => !_IsAvailableForClaim && _timer != null && !_timer.Finished;
    /// <summary>
    /// Reads _chestData without a null check, so it is only valid once Setup has been given
    /// non-null data.
    /// </summary>
    public bool HasUnlockTimeLeft => _chestData.OpenEndTime > 0;
    /// <summary>
    /// Set by SetInteractability; true only between sending an open or unlock request and handling
    /// its callback.
    /// </summary>
    public bool IsAwaitingResponse { get; private set; }

    private void Awake()
    {
        RectTransform = GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        // A slot that was never given data has nothing to redraw on enable.
        if (_chestData == null)
        {
            return;
        }

        // Reapplies the background from the stored claim state when the object becomes active
        // again.
        SetBackground(_IsAvailableForClaim);
    }

    public void Setup(int index, ArmyChestData chestData)
    {
        // Drops any countdown from the previous chest so its ticks and completion cannot update
        // the new one.
        if (_timer != null)
        {
            _timer.Dispose();
            _timer = null;
        }

        _IsAvailableForClaim = false;
        _index = index;
        _chestData = chestData;

        SetButtonState();
    }

    private void SetButtonState()
    {
        // Null data and ChestType.None both mean an empty slot.
        if (_chestData == null || _chestData.ChestType == ChestType.None)
        {
            SetNoChest();
        }
        else
        {
            SetChestExists();
        }

        // Raised after every state change, including resets to empty, so the row's summary stays
        // current.
        ButtonStateUpdated.SafeInvoke(this);
    }

    private void SetChestExists()
    {
        SetInteractability(true);

        _chestImage.enabled = true;
        _chestShadowImage.enabled = true;

        _chestImage.sprite = SpriteManager.instance.GetChestImage(_chestData.ChestType);
        _chestImage.color = _chestAvailableColor;
        // The arena label shows only while the chest has not been activated.
        _arenaText.gameObject.SetActive(!_chestData.IsActive);
        
        _ChestCallToActionView.Setup(_chestData.ChestType, false);
        
        // An active chest either still counts down (OpenEndTime above 0) or is ready to claim; an
        // inactive one shows the locked view with its unlock time.
        if (_chestData.IsActive)
        {
            if (HasUnlockTimeLeft)
            {
                BeginTimer(_chestData.OpenEndTime, _chestData.Gems);
            }
            else
            {
                OnTimerDone();
            }

            SetBackground(!HasUnlockTimeLeft);
        }
        else
        {
            SetLockedChest(true);
            _openingContainer.SetActive(false);
            SetBackground(false);
        }
    }

    private void SetNoChest()
    {
        SetInteractability(false);

        _openingContainer.SetActive(false);
        _chestImage.color = _chestUnavailableColor;
        _chestShadowImage.enabled = false;
        SetBackground(false);

        _openText.gameObject.SetActive(false);
        _arenaText.gameObject.SetActive(false);

        SetLockedChest(false);
    }

    private void SetLockedChest(bool isActive)
    {
        _lockedContainer.SetActive(isActive);

        if (_chestData == null)
        {
            return;
        }

        // OpenEndTime is read as seconds and shown in hour format; in the locked view it is the
        // time the unlock will take.
        _lockedText.text = TimeSpanUtil.GetHourFormattedTime(TimeSpanUtil.AsTimeSpanFromSeconds(_chestData.OpenEndTime));
        _arenaText.text = $"Class {_chestData.Arena}";
    }

    private void BeginTimer(int openEndTime, int gemCost)
    {
        // Guards against a second countdown on the same slot; Setup and OnTimerDone clear the
        // timer so a fresh one can start.
        if (_timer != null)
        {
            Debug.LogWarning("Tried to set timer more than once!");
            return;
        }

        _openingContainer.SetActive(true);
        SetLockedChest(false);

        // OnTickCallback receives the remaining seconds on each tick; OnTimerDone runs when the
        // countdown ends.
        _timer = new Timer(openEndTime, OnTickCallback, false, OnTimerDone);
        _gemCost.text = gemCost.ToString("N0");
        SetBackground(false);
        ButtonStateUpdated.SafeInvoke(this);
    }

    private void OnTimerDone()
    {
        // Marks the chest claimable before raising the event, so listeners see the new state.
        _IsAvailableForClaim = true;
        _timerText.enabled = true;
        _openingContainer.SetActive(false);
        _openText.gameObject.SetActive(true);
        SetBackground(true);
        ButtonStateUpdated.SafeInvoke(this);

        // The timer is null here when SetChestExists calls this directly for an active chest with
        // no time left.
        if (_timer != null)
        {
            _timer.Dispose();
            _timer = null;
        }
    }

    private void OnDestroy()
    {
        ButtonStateUpdated = null;
        PopupOpened = null;

        if (_timer != null)
        {
            _timer.Dispose();
        }
    }

    private void OnTickCallback(int remainingTime)
    {
        if (_chestData != null)
        {
            // The price is one gem per started 600 seconds. For example, 1500 seconds left gives
            // 2.5, rounded up to 3. Tutorial chests cost 0. The price is written back into the
            // chest data so popups and gem checks use the live value.
            _chestData.Gems = _chestData.ChestType != ChestType.Tutorial
                ? Mathf.CeilToInt(remainingTime / 600f)
                : 0;
            _gemCost.text = _chestData.Gems.ToString("N0");
        }

        _timerText.text = TimeSpanUtil.GetLetterFormattedTime(TimeSpanUtil.AsTimeSpanFromSeconds(remainingTime));
    }

    public void Clicked()
    {
        // A pending request on any slot blocks clicks on all slots, so only one server call runs
        // at a time.
        if (MonoSingleton<ArmyChestButtonRow>.instance.IsAnyButtonAwaitingResponse())
        {
            return;
        }

        if (_chestData == null || _chestData.ChestType == ChestType.None)
        {
            return;
        }

        if (_IsAvailableForClaim)
        {
            _openText.gameObject.SetActive(false);

            OpenChest();
        }
        else
        {
            // Only one chest may count down. If one does, whether this one or another, the click
            // offers to open this chest with gems instead of starting a second unlock.
            ArmyChestButton button = MonoSingleton<ArmyChestButtonRow>.instance.GetButtonCurrentlyUnlocking();

            if (button != null)
            {
                ShowOpenWithGemsPopup(button);
            }
            else
            {
                ShowUnlockPopup();
            }
        }
    }

    private void ShowOpenWithGemsPopup(ArmyChestButton button)
    {
        // The message changes when the chest counting down is this one. The request carries this
        // button's chest data either way, and the gem check uses the price as it stands now.
        OpenArmyChestWithGemsPopupRequest popupRequest = new OpenArmyChestWithGemsPopupRequest("Open chest with gems?", button != this ? "You already have another chest unlocking.\nWould you like to unlock it with gems?" : "Would you like to unlock this chest with gems?",
            PopupButtonType.Confirm, _chestData)
        {
            ConfirmClickedCallback = OpenChestForGemsConfirmClickedCallback,
            BackgroundClickCloses = true,
            BodyClickCloses = false,
            HasCloseButton = true,
            HasEnoughGems = HasEnoughGemsToUnlock()
        };
        PopupManager.ShowPopup(popupRequest);

        PopupOpened.SafeInvoke(this);
    }

    private bool HasEnoughGemsToUnlock()
    {
        // Compares against the price stored in the chest data, which each tick lowers as time runs
        // out.
        return PlayerMetaStateClientManager.ClientInstance.PlayerData.Gems >= _chestData.Gems;
    }

    private void OpenChestForGemsConfirmClickedCallback(BasePopupRequest request)
    {
        OpenArmyChestWithGemsPopupRequest popupRequest = (OpenArmyChestWithGemsPopupRequest)request;

        // Checked again on confirm because the player's gems or the price may have changed since
        // the popup opened.
        if (!HasEnoughGemsToUnlock())
        {
            StartCoroutine(ShowNotEnoughGemsPopup());
            return;
        }

        OpenedArmyChestWithGemsData data = new OpenedArmyChestWithGemsData
        {
            PaidGems = popupRequest.ChestData.Gems,
            Index = popupRequest.ChestData.Index,
        };

        // The response goes to the button at the chest data's index, which is the slot the server
        // opens.
        MetaServerWrapper.OpenArmyChestWithGems(data,
            MonoSingleton<ArmyChestButtonRow>.instance[popupRequest.ChestData.Index].OpenChestWithGemsCallback);
    }

    private System.Collections.IEnumerator ShowNotEnoughGemsPopup()
    {
        // Waits one frame, so the popup is shown on the next frame rather than from inside the
        // confirm callback.
        yield return null;
        BasicTextPopupRequest popupRequest =
            new BasicTextPopupRequest("Not enough gems!", "You ran out of gems, visit the shop to get more",
                PopupButtonType.Confirm, "NotEnoughGemsPopup")
            {
                ConfirmClickedCallback = OnGoToShopButtonClick,
                BackgroundClickCloses = true,
            };

        PopupManager.ShowPopup(popupRequest);
    }

    private void OnGoToShopButtonClick(BasePopupRequest request)
    {
        OpenArmyChestButtonNavigationData navigationData =
            new OpenArmyChestButtonNavigationData(StoreItemType.Gems);
        // Switches the meta screen to the store, with navigation data pointing at gem items.
        MonoSingleton<MetaTopBarUIManager>.instance.SetMetaScreenType(MetaScreenType.Store, null, navigationData);
    }


    private void OpenChestWithGemsCallback(
        Response<OpenChestResponse> response)
    {
        // On this path the button was never disabled, so a failed response only returns or logs
        // without restoring anything.
        if (!response.IsOk)
        {
            return;
        }

        if (!response.ResponseData.IsOk)
        {
            Debug.Log("Failed - probably you don't have enough gems.");
            return;
        }

        OpenChestCallback(response);
    }

    private void OpenChest()
    {
        // Disables the button and flags a pending request, which blocks clicks on every slot until
        // the callback runs.
        SetInteractability(false, true);
        MetaServerWrapper.OpenArmyChest(_index, OpenChestCallback);
    }

    private void OpenChestCallback(Response<OpenChestResponse> response)
    {
        // On failure the button is re-enabled and the pending flag cleared, so the player can try
        // again.
        if (!response.IsOk || !response.ResponseData.IsOk)
        {
            SetInteractability(true);
            return;
        }

        // Kept because Setup below sets _chestData to null, and removing the chest from player
        // state still needs it.
        ArmyChestData openedChestData = _chestData;

        SetNoChest();
        // Resets the slot to empty through the normal path: this disposes any timer, clears the
        // claim flag and raises ButtonStateUpdated.
        Setup(_index, null);

        // The reward screen uses the chest data returned by the server, not the local copy.
        MonoSingleton<LobbyUiManager>.instance.ShowChestUnlock(response.ResponseData.ChestData);

        PlayerMetaStateClientManager.RemoveArmyChest(openedChestData);
        PopupOpened.SafeInvoke(this);
    }

    private void ShowUnlockPopup()
    {
        BeginChestUnlockPopupRequest popupRequest =
            new BeginChestUnlockPopupRequest("Begin unlocking chest?", PopupButtonType.Confirm, _chestData)
            {
                ConfirmClickedCallback = BeginOpenChestConfirmClickedCallback,
                BackgroundClickCloses = true,
                BodyClickCloses = false,
                HasCloseButton = true
            };
        PopupManager.ShowPopup(popupRequest);

        PopupOpened.SafeInvoke(this);
    }

    private void BeginOpenChestConfirmClickedCallback(BasePopupRequest request)
    {
        // Blocks all slots until the unlock response arrives.
        SetInteractability(false, true);
        MetaServerWrapper.UnlockArmyChest(_index, UnlockChestCallback);
    }

    private void UnlockChestCallback(Response<UnlockArmyChestResponse> response)
    {
        if (!response.IsOk || !response.ResponseData.IsOk)
        {
            SetInteractability(true);
            return;
        }

        SetInteractability(true);
        // Starts the countdown from the server's end time; the gem price stays the stored one
        // until the first tick replaces it.
        BeginTimer(response.ResponseData.OpenEndTime, _chestData.Gems);
    }

    private void SetInteractability(bool isInteractable, bool isAwaitingResponse = false)
    {
        // Unless isAwaitingResponse is passed, this also clears the pending flag, so every
        // callback path ends a pending request by calling it.
        _chestButton.interactable = isInteractable;
        IsAwaitingResponse = isAwaitingResponse;
    }

    private void SetBackground(bool isAvailableToOpen)
    {
        // The call-to-action view is shown only when the chest can be opened now.
        _ChestCallToActionView.SetActive(isAvailableToOpen);
        _backgroundImage.sprite = !isAvailableToOpen
            ? _chestUnvailableBackgroundSprite
            : _chestAvailableBackgroundSprite;
    }
}
