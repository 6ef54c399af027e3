/*
 * Shows server-defined promotional popups one at a time and runs the action of the confirm button.
 * A request is validated first. It is then either shown at once or queued behind the popup on
 * screen, and the queue resumes when a popup closes or when the meta screen returns to the lobby.
 * Showing activates the object, loads the background and button textures from their URLs, lays
 * them out and fades the content in. Confirming runs the action for the popup type. A direct
 * purchase waits for the store's redemption event, then plays queued coin, gem and chest
 * animations before closing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Analytics.Events.Objects;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Objects.Chests;
using Assets.Scripts.Networking.Meta.Objects.IAP;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.UI;
using Assets.Scripts.UI.MetaTopBar;
using Assets.Scripts.UI.PromotionalPopup;
using Assets.Scripts.Utils;
using Cobra.Scripts.UI.Store;
using MideRel.Billing.ProductObject;
using MideRel.Extensions;
using MideRel.Utils;
using RSG;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Types;

/// <summary>
/// The CanvasGroup on this object fades the whole popup, backdrop included, while
/// _contentCanvasGroup fades only the content.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class PromotionalPopupManager : MonoSingleton<PromotionalPopupManager>
{
    [SerializeField] private Image _backgroundImage;
    [SerializeField] private Button _confirmButton;
    [SerializeField] private Image _buttonImage;
    [SerializeField] private TextMeshProUGUI _buttonText;
    [SerializeField] private Image _closeButtonImage;
    [SerializeField]
    [Tooltip("The canvas group for the content")]
    private CanvasGroup _contentCanvasGroup;
    [SerializeField]
    [Tooltip("Confirm button")]
    private RectTransform _confirmButtonTransform;
    [SerializeField, Range(0f, 2f)]
    [Tooltip("The time fade in/out will tween")]
    private float _fadeTime = .5f;
    /// <summary>
    /// Passed as the timeout to WWWUtil.WaitForWww for each of the two image downloads.
    /// </summary>
    [Tooltip("The time to wait before timing out on image load")]
    [SerializeField, Range(1f, 20f)] private int _imageLoadTimeout = 5;
    
    public event Action<PromotionalPopupData> PromotionalPopupOpened;
    public event Action<PromotionalPopupData> PromotionalPopupClosed;
    public event Action<string> PromotionalPopupRequestFailed;
    public event Action Destroyed;

    /// <summary>
    /// The popup on screen, or null when none is. TryShow queues new requests while it is set, and
    /// Close clears it before fading out.
    /// </summary>
    private PromotionalPopupData _displayedPopupData;
    private CanvasGroup _canvasGroup;
    /// <summary>
    /// Player data from the last matching IAP redemption, applied to the client state once the
    /// purchase animations finish.
    /// </summary>
    private PlayerData _newPlayerData;
    /// <summary>
    /// Set when a matching purchase is redeemed and cleared only at the end of Close, so further
    /// confirm clicks cannot start a second purchase meanwhile.
    /// </summary>
    private bool _inRedeemingState;
    // queue system to accommodate purchase coin + chest with one CTA action
    private readonly Queue<PromotionalPopupData> _popupDataQueue = new Queue<PromotionalPopupData>();
    /// <summary>
    /// Filled in the order coins, gems, chest by QueuePurchaseAnimations and drained one item per
    /// store AnimationEnd event.
    /// </summary>
    private readonly Queue<PromotionalPurchaseAnimationQueueItem> _purchaseAnimationsQueue = new Queue<PromotionalPurchaseAnimationQueueItem>();
    public static event Action Initialized;

    /// <summary>
    /// Caches the root CanvasGroup, raises Initialized, then deactivates the object so nothing is
    /// visible until Show activates it.
    /// </summary>
    protected override void InternalInit()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        
        Initialized.SafeInvoke();
        gameObject.SetActive(false);
    }

    private void Start()
    {
        MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen += OnChangeInMetaScreen;
        StoreManager.IapPackageRedeemed += OnIapPurchaseRedeemed;
    }

    /// <summary>
    /// Unhooks from the top bar and the store and drops queued popups. It then clears the public
    /// events so subscribers are not kept alive once this instance is gone.
    /// </summary>
    protected override void InternalOnDestroy()
    {
        if (MonoSingleton<MetaTopBarUIManager>.instance)
        {
            MonoSingleton<MetaTopBarUIManager>.instance.ChangeInMetaScreen -= OnChangeInMetaScreen;
        }
        StoreManager.IapPackageRedeemed -= OnIapPurchaseRedeemed;
        _popupDataQueue.Clear();
        _displayedPopupData = null;

        PromotionalPopupClosed = null;
        PromotionalPopupOpened = null;
        PromotionalPopupRequestFailed = null;
        Destroyed.SafeInvoke();
        Destroyed = null;
    }

    /// <summary>
    /// Resumes queued popups only when the lobby becomes active. Popups that were queued while an
    /// in-game redirect was open wait here until the player comes back.
    /// </summary>
    private void OnChangeInMetaScreen(MetaScreenType metaScreenType, TriggeredByData triggeredByData,
        ScreenNavigationData navigationData)
    {
        if (metaScreenType != MetaScreenType.Lobby || _popupDataQueue.Count == 0)
        {
            return;
        }

        ProceedWithPopupQueue();
    }

    public void ShowPopup(PromotionalPopupData data)
    {
        if (data == null)
        {
            Debug.LogWarning("Attempted to show null popup data.");
            return;
        }

        TryShow(data);
    }
    
    /// <summary>
    /// Validation runs before queuing, so every item in _popupDataQueue has already passed
    /// ValidatePopupRequest.
    /// </summary>
    private void TryShow(PromotionalPopupData data)
    {
        if (!ValidatePopupRequest(data)) { return; }

        if (_displayedPopupData != null)
        {
            _popupDataQueue.Enqueue(data);
            return;
        }

        Show(data);
    }

    /// <summary>
    /// Validates fields in the <see cref="PromotionalPopupData"/> returned from the server.<br/>
    /// If one or more fields are found invalid - a callback is raised to notify who listen,
    /// and this method returns false. <br/>
    /// Otherwise it returns true. 
    /// </summary>
    /// <param name="data">Popup data to validate</param>
    /// <returns>True if data is valid, false otherwise.</returns>
    private bool ValidatePopupRequest(PromotionalPopupData data)
    {
        string error = String.Empty;

        if (data == null)
        {
            error = "PromotionalPopupData is null";
            PromotionalPopupRequestFailed.SafeInvoke(error);
            return false;
        }

        if (data.BackgroundImageUrl.IsNullOrEmpty() || data.ButtonImageUrl.IsNullOrEmpty())
        {
            error = "Popup button or background is null";
            Debug.LogError(error);
            PromotionalPopupRequestFailed.SafeInvoke(error);
            return false;
        }

        // A direct IAP popup takes its button text from the store's formatted price, not from
        // ButtonText. That is why only the other types must carry text.
        if (data.Type == PromotionalPopupType.DirectIap)
        {
            if (data.IapData == null || String.IsNullOrEmpty(data.IapData.Id))
            {
                error = "Popup IAP type with invalid IAP parameters";
                Debug.LogError(error);
                PromotionalPopupRequestFailed.SafeInvoke(error);
                return false;
            }

            if (!StoreManager.IsBillingEngineSuccessfullyInitialized)
            {
                error = "Unable to Show IAP Popup because StoreManager.BillingEngine is not initialized";
                Debug.LogError(error);
                PromotionalPopupRequestFailed.SafeInvoke(error);
                return false;
            }
        }
        else if (data.ButtonText.IsNullOrEmpty())
        {
            error = "Invalid button text received";
            Debug.Log(error);
            PromotionalPopupRequestFailed.SafeInvoke(error);
            return false;
        }

        // This check runs after the branch above, so an external redirect needs both button text
        // and a URL.
        if (data.Type == PromotionalPopupType.ExternalRedirect && data.ExternalUrl.IsNullOrEmpty())
        {
            error = "External redirect with empty URL";
            Debug.LogError(error);
            PromotionalPopupRequestFailed.SafeInvoke(error);
            return false;
        }
        
        return true;
    }
    
    /// <summary>
    /// Stale purchase animations from an earlier popup are dropped. Content alpha is zeroed so only
    /// the backdrop fades in while the images load.
    /// </summary>
    private void Show(PromotionalPopupData data)
    {
        _purchaseAnimationsQueue.Clear();
        _displayedPopupData = data;
        _contentCanvasGroup.alpha = 0f;
        gameObject.SetActive(true);

        // Wait until 1 frame is finished before loading
        PromiseUtils.WaitForEndOfFrame()
            .Done(() => StartCoroutine(LoadPopup()));
    }

    /// <summary>
    /// Runs after one frame. The backdrop fade is started as a separate coroutine, so the two
    /// downloads run in sequence alongside it while the loading blocker is shown.
    /// </summary>
    private IEnumerator LoadPopup()
    {
        _confirmButton.interactable = true;
        
        // The balance UI is set back to the pre-reward amounts so the reward animation shown on
        // confirm starts from the old values.
        if (_displayedPopupData.Reward != null)
        {
            var reward = _displayedPopupData.Reward;

            MonoSingleton<MetaTopBarUIManager>.instance.BalanceUi.SetCurrency(reward.PrevCoins);
            MonoSingleton<MetaTopBarUIManager>.instance.BalanceUi.SetPremiumCurrency(reward.PrevGems);
        }
        
        StartCoroutine(Fade(0f, 1f, _fadeTime, _canvasGroup));
        MonoSingleton<RequestLoadingBlocker>.instance.Show();
        Texture2D background = null;
        Texture2D button = null;
        yield return LoadImage(_displayedPopupData.BackgroundImageUrl, texture => background = texture);
        yield return LoadImage(_displayedPopupData.ButtonImageUrl, texture => button = texture);
        MonoSingleton<RequestLoadingBlocker>.instance.Close();

        // If either download failed or timed out, its texture stays null. The balance is then set
        // to the final reward amounts, since no reward animation will play.
        if (background == null || button == null)
        {
            if (_displayedPopupData.Reward != null)
            {
                var reward = _displayedPopupData.Reward;

                MonoSingleton<MetaTopBarUIManager>.instance.BalanceUi.SetCurrency(reward.Coins);
                MonoSingleton<MetaTopBarUIManager>.instance.BalanceUi.SetPremiumCurrency(reward.Gems);
            }

            string error = "Promotional Popup failed loading assets";
            PromotionalPopupRequestFailed.SafeInvoke(error);
            StopPopupDisplay();
            yield break;
        }
        
        SetImageSprite(_buttonImage, button);
        SetImageSprite(_backgroundImage, background);

        // Both button positions come from the popup data and are applied as anchored positions
        // after the sprites are given their native size.
        _buttonImage.rectTransform.anchoredPosition = _displayedPopupData.ConfirmButtonPosition;
        _closeButtonImage.rectTransform.anchoredPosition = _displayedPopupData.CloseButtonPosition;

        SetupPopupButtonText();
        // SetupPopupButtonText may call StopPopupDisplay. Close runs synchronously up to its first
        // yield and clears _displayedPopupData, so this check ends the coroutine instead of
        // announcing a popup that is already closing.
        if (_displayedPopupData == null) { yield break; }
        PromotionalPopupOpened.SafeInvoke(_displayedPopupData);
        yield return Fade(0f, 1f, _fadeTime, _contentCanvasGroup);
    }

    /// <summary>
    /// StopAllCoroutines halts the image loading and the fades on this behaviour. Close is started
    /// on the helper object, so this call does not stop it, and it still moves on to the next
    /// queued popup.
    /// </summary>
    private void StopPopupDisplay()
    {
        StopAllCoroutines();
        JBMonoHelper.HelperGameObject.StartCoroutine(Close(shouldProceedWithQueue: true));
    }

    /// <summary>
    /// The lookup matches the store product by IapData.ExternalCode, while the purchase and the
    /// redemption check both use IapData.Id.
    /// </summary>
    private void SetupPopupButtonText()
    {
        if (_displayedPopupData.Type != PromotionalPopupType.DirectIap)
        {
            _buttonText.text = _displayedPopupData.ButtonText;
            return;
        }

        string error = string.Empty;
        if (!StoreManager.BillingManager.IsBillingInitialized)
        {
            error = $"Tried to display IAP popup before IAP was initialized!";
            Debug.LogError(error);
            PromotionalPopupRequestFailed.SafeInvoke(error);
            StopPopupDisplay();
            return;
        }

        StoreProductDetails iapData =
            StoreManager.BillingManager.AvailableProducts.FirstOrDefault(product => product != null &&
                product.ProductId == _displayedPopupData.IapData.ExternalCode);
        if (iapData == null)
        {
            error = $"Tried to display IAP, but failed to find IAP product in billing manager: '{_displayedPopupData.IapData.Id}'";
            Debug.LogError(error);
            PromotionalPopupRequestFailed.SafeInvoke(error);
            StopPopupDisplay();
            return;
        }

        _buttonText.text = iapData.FormattedPrice;
    }

    /// <summary>
    /// Returns at once if the group already has the target alpha. Otherwise it tweens linearly from
    /// the given start value, not from the current alpha.
    /// </summary>
    private IEnumerator Fade(float from, float to, float time, CanvasGroup canvasGroup)
    {
        if (canvasGroup.alpha.Equals(to)) { yield break; }

        yield return FastTween.Tween(from, to, time, alpha => canvasGroup.alpha = alpha, TweenEases.EaseType.linear);
    }

    /// <summary>
    /// Creates a sprite from given texture and Sets the image source.
    /// </summary>
    private static void SetImageSprite(Image image, Texture2D texture)
    {
        image.sprite = Sprite.Create(texture,
            new Rect(0, 0, texture.width, texture.height),
            new Vector2(texture.width * 0.5f, texture.height * 0.5f));
        image.SetNativeSize();
    }
    
    /// <summary>
    /// On error or timeout the callback is not invoked, so the caller's texture variable stays
    /// null; LoadPopup checks for exactly that.
    /// </summary>
    private IEnumerator LoadImage(string url, Action<Texture2D> callback)
    {
        if (callback != null)
        {
            Debug.LogFormat("Loading {0}", url);

            var w = new WWW(url);
            yield return WWWUtil.WaitForWww(w, _imageLoadTimeout);
            if (w.isDone && w.error.IsNullOrEmpty())
            {
                callback(w.textureNonReadable);
            }
            else
            {
                Debug.LogFormat("Failed to load popup image");
            }
        }
    }
    
    /// <summary>
    /// The button is disabled at once to block repeat clicks, and LoadPopup re-enables it for the
    /// next popup.
    /// </summary>
    public void ConfirmClicked()
    {
        if (_displayedPopupData == null) { return; }

        _confirmButton.interactable = false;
        // By default the popup closes right away. Example: NoAction closes and continues the
        // queue, while InGameRedirect closes without continuing, so the queue waits for the lobby.
        bool shouldProceedWithQueue = false;
        bool skipClose = true;
        switch (_displayedPopupData.Type)
        {
            case PromotionalPopupType.NoAction:
                shouldProceedWithQueue = true;
                break;
            case PromotionalPopupType.DirectIap:
                // A direct purchase keeps the popup open; it closes after the redemption
                // animations in DequeueAndPlayAnimation.
                skipClose = false;
                HandleIapPromo();
                break;
            case PromotionalPopupType.InGameRedirect:
                HandleInGameRedirectPromo();
                break;
            case PromotionalPopupType.ExternalRedirect:
                Application.OpenURL(_displayedPopupData.ExternalUrl);
                shouldProceedWithQueue = true;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // With a reward, the close is deferred until the coin, gem and chest steps resolve. This
        // also covers a direct IAP popup that carries a reward.
        if (_displayedPopupData.Reward != null)
        {
            skipClose = false;
            AnimatePopupReward(_displayedPopupData.Reward).Done(() => StartCoroutine(Close(shouldProceedWithQueue)));
        }

        if (skipClose)
        {
            StartCoroutine(Close(shouldProceedWithQueue));
        }
    }

    /// <summary>
    /// Chains the three steps in order and resolves its own promise when the last one completes.
    /// Steps with nothing to show resolve immediately.
    /// </summary>
    private IPromise AnimatePopupReward(PromotionalPopupRewardData reward)
    {
        var promise = new Promise();
        TryAnimateCoinsReward(reward)
            .Then(() => TryAnimateGemsReward(reward)
                .Then(() => TryOpenRewardChest(reward)))
            .Done(() =>
            {
                promise.Resolve();
            });

        return promise;
    }
    
    /// <summary>
    /// Animates only when the balance changed. Example: PrevCoins 100 and Coins 150 plays the coin
    /// animation toward 150, while equal values skip it.
    /// </summary>
    private IPromise TryAnimateCoinsReward(PromotionalPopupRewardData reward)
    {
        var shouldAnimate = reward.PrevCoins != reward.Coins;

        if (!shouldAnimate)
        {
            var promise = new Promise();
            promise.Resolve();
            return promise;
        }

        return StoreAnimationsManager.Play(StoreAnimationType.Coins, _buttonImage.rectTransform.position, reward.Coins);
    }
    
    private IPromise TryAnimateGemsReward(PromotionalPopupRewardData reward)
    {
        var shouldAnimate = reward.PrevGems != reward.Gems;

        if (!shouldAnimate)
        {
            var promise = new Promise();
            promise.Resolve();
            return promise;
        }

        return StoreAnimationsManager.Play(StoreAnimationType.Gems, _buttonImage.rectTransform.position, reward.Gems);
    }

    /// <summary>
    /// The chest unlock screen is opened and the promise resolves at once, without waiting for the
    /// player to dismiss it.
    /// </summary>
    private IPromise TryOpenRewardChest(PromotionalPopupRewardData reward)
    {
        var promise = new Promise();

        if (reward.ChestData == null)
        {
            promise.Resolve();
            return promise;
        }

        MonoSingleton<LobbyUiManager>.instance.ShowChestUnlock(reward.ChestData);
        promise.Resolve();
        return promise;
    }

    /// <summary>
    /// The trigger data tags the navigation with this popup's Id. The three store redirects also
    /// pass the redirection type so the store can open the matching section.
    /// </summary>
    private void HandleInGameRedirectPromo()
    {
        TriggeredByData triggeredByData = new TriggeredByData(TriggeredByType.PromotionalPopup, _displayedPopupData.Id);
        switch (_displayedPopupData.RedirectionType)
        {
            case InGameRedirectionType.SpecialOffersStore:
            case InGameRedirectionType.GemsStore:
            case InGameRedirectionType.CoinStore:
                var navigationData = new PromoPopupNavigationData(_displayedPopupData.RedirectionType);
                MonoSingleton<MetaTopBarUIManager>.instance.SetMetaScreenType(MetaScreenType.Store, triggeredByData,
                    navigationData);
                break;
            case InGameRedirectionType.Leaderboards:
                MonoSingleton<MetaTopBarUIManager>.instance.SetMetaScreenType(MetaScreenType.LeaderBoard, triggeredByData);
                break;
            case InGameRedirectionType.MonsterArmory:
                MonoSingleton<MetaTopBarUIManager>.instance.SetMetaScreenType(MetaScreenType.Monstery, triggeredByData);
                break;
            case InGameRedirectionType.ArmyArmory:
                MonoSingleton<MetaTopBarUIManager>.instance.SetMetaScreenType(MetaScreenType.Armory, triggeredByData);
                break;
            // Settings performs no navigation; the popup still closes.
            case InGameRedirectionType.Settings:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void HandleIapPromo()
    {
        if (_inRedeemingState) { return; }

        _purchaseAnimationsQueue.Clear();
        StoreManager.IapPurchase(_displayedPopupData.IapData.Id, TriggeredByType.PromotionalPopup,
            _displayedPopupData.Id);
    }
    
    /// <summary>
    /// Ignores failed responses and redemptions for any product other than the one this popup
    /// offered, matched by InternalCode against IapData.Id.
    /// </summary>
    private void OnIapPurchaseRedeemed(ProcessTransactionResponse transactionResponse)
    {
        if (transactionResponse == null || !transactionResponse.IsOk)
        {
            return;
        }

        if (_displayedPopupData == null || _displayedPopupData.IapData == null ||
            transactionResponse.InternalCode != _displayedPopupData.IapData.Id)
        {
            return;
        }

        _inRedeemingState = true;
        _newPlayerData = transactionResponse.PlayerData;

        QueuePurchaseAnimations(transactionResponse.Gems, transactionResponse.Coins, transactionResponse.ChestData);
    }

    /// <summary>
    /// Reads _newPlayerData, so it has to be set first, as OnIapPurchaseRedeemed does. Coins and
    /// gems only decide whether an animation is queued; the amounts animated are the new totals
    /// from the player data. Example: coins 500 and gems 0, with a chest, queues [Coins, Chest].
    /// </summary>
    public void QueuePurchaseAnimations(int gems, int coins, ClaimChestData claimChestData)
    {
        if (coins > 0)
        {
            var playCoinAnimation = new PromotionalPurchaseAnimationQueueItem(StoreAnimationType.Coins, _newPlayerData.Cash);
            _purchaseAnimationsQueue.Enqueue(playCoinAnimation);
        }

        if (gems > 0)
        {
            var playGemAnimation = new PromotionalPurchaseAnimationQueueItem(StoreAnimationType.Gems, _newPlayerData.Gems);
            _purchaseAnimationsQueue.Enqueue(playGemAnimation);
        }
        
        if (claimChestData != null && claimChestData.ChestData != null)
        {
            var playChestAnimation = new PromotionalPurchaseAnimationQueueItem(claimChestData.ChestData);
            _purchaseAnimationsQueue.Enqueue(playChestAnimation);
        }

        // Removing the handler before adding it keeps a single subscription even when this runs
        // more than once. The first item is played only after the store management scene is
        // loaded.
        SceneUtil.EnsureScenesLoadAdditiveBeforeAction(delegate
        {
            MonoSingleton<StoreAnimationsManager>.instance.AnimationEnd -= OnStoreAnimationEnd;
            MonoSingleton<StoreAnimationsManager>.instance.AnimationEnd += OnStoreAnimationEnd;
            DequeueAndPlayAnimation();
        }, SceneType.StoreManagement);
    }

    private void OnStoreAnimationEnd(StoreAnimationType animationType)
    {
        DequeueAndPlayAnimation();
    }

    /// <summary>
    /// Each AnimationEnd event calls back here, so the queue plays one item at a time until it is
    /// empty.
    /// </summary>
    private void DequeueAndPlayAnimation()
    {
        // When the queue is empty, the new player data is applied, the handler is removed and the
        // popup closes without showing queued popups.
        if (_purchaseAnimationsQueue.Count <= 0)
        {
            PlayerMetaStateClientManager.ClientInstance.UpdatePlayerData(_newPlayerData);

            MonoSingleton<StoreAnimationsManager>.instance.AnimationEnd -= OnStoreAnimationEnd;
            StartCoroutine(Close(shouldProceedWithQueue: false));
            return;
        }

        var queueItem = _purchaseAnimationsQueue.Dequeue();
        // A chest item ends the chain right away. Since the chest is always queued last, no coin
        // or gem item is left behind.
        if (queueItem.IsChestAnimation)
        {
            ChestUnlockUi.Show(queueItem.ChestData);
            PlayerMetaStateClientManager.ClientInstance.UpdatePlayerData(_newPlayerData);
            MonoSingleton<StoreAnimationsManager>.instance.AnimationEnd -= OnStoreAnimationEnd;
            StartCoroutine(Close(shouldProceedWithQueue: false));
        }
        else
        {
            MonoSingleton<StoreAnimationsManager>.instance.PlayAnimation(queueItem.AnimationType, StoreAnimationStartUiPosition, queueItem.PurchasedResourceAmount);
        }
    }

    // Used to display animations of coins and gems from the button
    public Vector3 StoreAnimationStartUiPosition => _confirmButtonTransform.transform.position;

    public void CloseClicked()
    {
        StartCoroutine(Close(shouldProceedWithQueue: true));
    }

    /// <summary>
    /// The closed event fires and the displayed data is cleared before the fade. A new ShowPopup
    /// during the fade is therefore shown at once instead of being queued.
    /// </summary>
    private IEnumerator Close(bool shouldProceedWithQueue)
    {
        PromotionalPopupClosed.SafeInvoke(_displayedPopupData);
        _displayedPopupData = null;

        // Continuing only makes sense when something is queued. In that case only the content
        // fades and the backdrop stays up for the next popup. Otherwise the whole popup fades and
        // the object is deactivated.
        shouldProceedWithQueue &= _popupDataQueue.Count > 0;

        yield return Fade(1f, 0f, _fadeTime,
            shouldProceedWithQueue ? _contentCanvasGroup : _canvasGroup);

        _inRedeemingState = false;

        if (shouldProceedWithQueue)
        {
            ProceedWithPopupQueue();
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Callers check beforehand that the queue is not empty, as Dequeue on an empty queue throws.
    /// </summary>
    private void ProceedWithPopupQueue()
    {
        Show(_popupDataQueue.Dequeue());
    }
}
