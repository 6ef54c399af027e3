/*
 * Drives the chest-opening screen as a sequence of clicks. The chest opens, then one focus card is
 * shown for each ability item in the chest data, then a coins card if the chest holds coins,
 * followed by a gems card if it also holds gems, and finally a summary board that a further click
 * closes. Progress is kept in shared fields: the current card type, the next item index, the
 * screen state, and the chest-open and summary flags. OnClick reads these fields to decide whether
 * to start, skip or advance an animation. Each step waits for an animator's
 * OnExitStateMachineBehaviour to report a named exit event; the handler registered for that step
 * checks the name, unregisters itself and starts the next step. Show must run first, because it
 * loads the Meta scene, sorts the items and resets this state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.AnimatorScripts;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Types;
using Assets.Scripts.UI;
using Assets.Scripts.Units;
using Assets.Scripts.Utils;
using MideRel.Extensions;
using RSG;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class that controls the chest unlock screen
/// </summary>
public class ChestUnlockUi : MonoSingleton<ChestUnlockUi>
{
    #region inspector

    /// <summary>
    /// Enabled by ShowInternal and disabled one frame after the summary out animation finishes; its
    /// active state makes the whole screen visible.
    /// </summary>
    [SerializeField, Tooltip("The container used to show / hide the summary screen")] private GameObject _chestUnlockContainer;
    [SerializeField, Tooltip("The animator controlling the Focus Card")] private Animator _focusCardAnimator;
    /// <summary>
    /// Animator for the summary board. ShowSummary and Hide read its exit behaviours to learn when
    /// SummaryIn and SummaryOut finish, and SkipToSummaryOpened jumps it straight to the opened
    /// state.
    /// </summary>
    [SerializeField, Tooltip("The animator controlling the Focus Card")] private Animator _summaryAnimator;
    /// <summary>
    /// Its exit behaviours report when the open animation ends, and ActivateChestAnimation sets an
    /// OpenNext trigger on it, chosen by rarity, for each card.
    /// </summary>
    [SerializeField, Tooltip("The animator controlling the Chest")] private Animator _chestAnimator;
    [SerializeField, Tooltip("The animator controlling the UI elements")] private Animator _uiAnimator;

    [SerializeField, Tooltip("The UI elements container")] private GameObject _uiContainer;
    /// <summary>
    /// Active while the screen waits for clicks. PlayChestOpenAnimation turns it off during the
    /// chest opening, and OnChestAnimatorOpenAnimationComplete turns it back on.
    /// </summary>
    [SerializeField, Tooltip("A fullscreen button over everything that catches clicks instead of other components' UI elements")] private GameObject _fullscreenButton;

    /// <summary>
    /// SetChest shows the first entry whose ChestType equals the chest data's type and hides all
    /// others; with no match, no chest is shown.
    /// </summary>
    [SerializeField, Tooltip("The gameobjects containing the chest visuals")] private ChestTypeVisual[] _chestTypeVisuals;
    /// <summary>
    /// Looked up by rarity in SetCardRarityEffects; only the first entry for a given rarity is ever
    /// played.
    /// </summary>
    [SerializeField, Tooltip("The gameobjects containing the chest visuals")] private CardRarityEffectsVisual[] _cardRarityTypeVisuals;

    /// <summary>
    /// SetFocusCard scales this to zero when no cards remain and to 5 otherwise.
    /// </summary>
    [SerializeField, Tooltip("The gameobject containing the amount of cards left text")] private GameObject _cardAmountContainer;
    /// <summary>
    /// Set to the full count by UpdateCardAmountText, then overwritten with the remaining count by
    /// each SetFocusCard call.
    /// </summary>
    [SerializeField, Tooltip("The text component displaying the amount of cards left")] private Text _cardAmountText;

    /// <summary>
    /// Summary slots filled in order by ShowSummary: one per item, then a coins slot at index
    /// Items.Count and a gems slot at Items.Count + 1. Surplus or empty slots are hidden, and items
    /// beyond the slot count are not shown.
    /// </summary>
    [SerializeField, Tooltip("The summary card view controllers")] private ChestUnlockCardView[] _chestUnlockSummaryCards;

    [HeaderAttribute("Colors")]
    [SerializeField, Tooltip("The title color an ability item"), SpaceAttribute] private Color _itemTitleTextColor = Color.white;
    [SerializeField, Tooltip("The title color coins")] private Color _coinTitleTextColor = Color.yellow;
    [SerializeField, Tooltip("The title color gems")] private Color _gemTitleTextColor = Color.red;

    [SerializeField, Tooltip("The unit name text color for an army unit")] private Color _armyUnitNameTextColor = Color.red;
    [SerializeField, Tooltip("The unit name text color for a monster unit")] private Color _monsterUnitNameTextColor = Color.red;
    /// <summary>
    /// SetQuantityBar picks between these color pairs depending on whether the owned amount has
    /// reached the upgrade amount.
    /// </summary>
    [SerializeField, Tooltip("The quantity bar color for an upgradable item")] private Color _upgradableItemQuantityBarColor = Color.red;
    [SerializeField, Tooltip("The quantity bar background color for an upgradable item")] private Color _upgradableItemQuantityBarBackgroundColor = Color.red;
    [SerializeField, Tooltip("The quantity bar color for a non-upgradable item")] private Color _nonUpgradableItemQuantityBarColor = Color.red;
    [SerializeField, Tooltip("The quantity bar background color for a non-upgradable item")] private Color _nonUpgradableItemQuantityBarBackgroundColor = Color.red;

    [HeaderAttribute("Focus Card")]
    [SerializeField, Tooltip("The gameobjects containing the focus card background visuals"), SpaceAttribute] private CardTypeVisual[] _focusCardTypeBackgroundVisuals;
    /// <summary>
    /// Cleared by ResetFocusCardVisuals before each card and set asynchronously for item cards.
    /// </summary>
    [SerializeField, Tooltip("The focus card ability sprite renderer")] private SpriteRenderer _focusCardAbilitySpriteRenderer;
    [SerializeField, Tooltip("The focus card coin image container")] private GameObject _coinImageContainer;
    [SerializeField, Tooltip("The focus card gem image container")] private GameObject _gemImageContainer;
    [SerializeField, Tooltip("The text component displaying the amount of the focus card")] private Text _focusCardQuantityText;
    [SerializeField, Tooltip("The text component displaying the focus card item name")] private Text _itemNameText;
    [SerializeField, Tooltip("The text component displaying the focus card unit type (for ability cards)")] private Text _abilityUnitText;
    [SerializeField, Tooltip("The image displaying the focus card unit type (for ability cards)")] private Image _abilityUnitImage;
    [SerializeField, Tooltip("The image displaying the focus card unit type (for ability cards)")] private Image _abilityUnitBackgroundImage;
    [SerializeField, Tooltip("The text component displaying the received focus card's armory level (for ability cards)")] private Text _abilityLevelText;
    [SerializeField, Tooltip("The text component displaying the received focus card's armory quantity (for ability cards)")] private Text _abilityQuantityText;
    /// <summary>
    /// Shown by SetQuantityBar for item cards and hidden by the coins and gems setups.
    /// </summary>
    [SerializeField, Tooltip("The container holding the received focus card's quantity bar")] private GameObject _abilityQuantityBarContainer;
    [SerializeField, Tooltip("The slider controlling the bar showing the received focus card's quantity")] private Slider _abilityQuantityBarSlider;
    [SerializeField, Tooltip("The image of the bar showing the received focus card's quantity")] private Image _abilityQuantityBarFillImage;
    [SerializeField, Tooltip("The background image of the bar showing the received focus card's quantity")] private Image _abilityQuantityBarBackgroundImage;
    /// <summary>
    /// Shown only for item cards whose ability is flagged as new; ResetFocusCardVisuals hides it
    /// before each card.
    /// </summary>
    [SerializeField, Tooltip("The container holding the NEW visual")] private GameObject _focusCardNewVisual;

    [HeaderAttribute("Card renderers")]
    [SerializeField, Tooltip("The renderers for the outer card frame"), SpaceAttribute] private Renderer[] _cardOuterFrameRenderers;
    [SerializeField, Tooltip("The renderers for the inner card frame")] private Renderer[] _cardInnerFrameRenderers;

    [HeaderAttribute("Materials")]
    [SerializeField, Tooltip("The materials to use for the outer card frame"), SpaceAttribute] private Material[] _cardOuterFrameMaterials;
    [SerializeField, Tooltip("The materials to use for the inner card frame")] private Material[] _cardInnerFrameMaterials;

    [HeaderAttribute("Animator event names")]
    [SerializeField, Tooltip("The name of the Ui Animator in animation on exit event"), SpaceAttribute] private string _uiAnimatorInExitEventName = "InExit";
    [SerializeField, Tooltip("The name of the Ui Animator in animation on exit event")] private string _chestAnimatorOpenAnimationCompleteEventName = "ChestOpenComplete";
    [SerializeField, Tooltip("The name of the card Animator summary out animation on exit event")] private string _cardAnimatorSummaryOutEventName = "SummaryOutExit";
    [SerializeField, Tooltip("The name of the card Animator summary out animation on exit event")] private string _cardAnimatorSummaryInEventName = "SummaryInExit";
    [SerializeField, Tooltip("The name of the card Animator open animation on exit event")] private string _cardAnimatorOpenEventName = "OpenExit";
    [SerializeField, Tooltip("The name of the card Animator open animation on exit event")] private string _cardAnimatorCloseCycleEventName = "CloseCycle";

    #endregion

    /// <summary>
    /// Possible card types
    /// </summary>
    public enum CardType { Item = 0, Army, Monster, Coins, Gems }

    /// <summary>
    /// Title text shown on coins and gems focus cards in place of an ability name.
    /// </summary>
    private readonly string COIN_TITLE_STRING = "Coins";
    private readonly string GEM_TITLE_STRING = "Gems";

    /// <summary>
    /// Frame material index shared by coins and gems cards, both on the focus card and in the
    /// summary.
    /// </summary>
    private const int GEM_COINS_FRAME_MATERIAL_INDEX = 3;

    /// <summary>
    /// Kept from Show onward. ShowInternal replaces its Items dictionary on the caller's object
    /// with one rebuilt in rarity order.
    /// </summary>
    private ChestData _currentChestData;
    /// <summary>
    /// Index of the next item to set up. SetItemFocusCard reads it and then increments it, and
    /// TryShowNextFocusCard leaves the item phase once it reaches Items.Count.
    /// </summary>
    private int _currentItemIndex;
    /// <summary>
    /// Set by UpdateCardAmountText to the total card count and decremented by each SetFocusCard
    /// call, so it holds the number of cards still to come.
    /// </summary>
    private int _initialCardAmount;
    /// <summary>
    /// The reveal phase: Item covers all ability cards, then Coins, then Gems. TryShowNextFocusCard
    /// only moves it forward, and ShowInternal resets it to Item.
    /// </summary>
    private CardType _currentFocusCardType;
    /// <summary>
    /// Rarity that drives the next chest trigger and the rarity effects; coins and gems cards set
    /// it to Epic.
    /// </summary>
    private AbilityRarityType _currentFocusCardRarity;
    /// <summary>
    /// Routes OnClick. It becomes true when ShowSummary runs and false again only on the next Show.
    /// </summary>
    private bool _isShowingSummary;
    /// <summary>
    /// False until the first chest click; OnClick plays the chest open animation only while it is
    /// false.
    /// </summary>
    private bool _isChestOpen;
    /// <summary>
    /// IsOpening while an in animation plays, IsOpened once that animation has finished or been
    /// skipped, and IsClosing after Hide. OnClick uses it to decide whether to skip or advance.
    /// </summary>
    private ScreenState _screenState;

    private OnExitStateMachineBehaviour[] _uiAnimatorOnExitStateMachineBehaviours;
    /// <summary>
    /// Shared by the focus card handler and the summary in and out handlers.
    /// TriggerFocusCardInAnimations, ShowSummary and Hide each overwrite it, and each unregister
    /// call removes its handler from whatever array is stored here at that moment.
    /// </summary>
    private OnExitStateMachineBehaviour[] _cardAnimatorOnExitStateMachineBehaviours;
    private OnExitStateMachineBehaviour[] _chestAnimatorOnExitStateMachineBehaviours;

    /// <summary>
    /// Raised with true when the screen is shown and with false after it has been torn down.
    /// </summary>
    public event Action<bool> VisibilityChanged;
    /// <summary>
    /// Raised after OnClick handles a card click and when Hide starts closing. It is not raised for
    /// the click that opens the chest, nor for summary clicks other than the one that calls Hide.
    /// </summary>
    public event Action<ScreenState> ScreenStateUpdated;

    /// <summary>
    /// Possible screen states
    /// </summary>
    public enum ScreenState { IsOpening = 0, IsOpened = 1, IsClosing = 2 }

    /// <summary>
    /// Ability type and levels, to be shown in summary
    /// </summary>
    public class AbilityAmount
    {
        public AbilityType AbilityType;
        public int Amount;
    }

    /// <summary>
    /// Declares a chest type and it's visual
    /// </summary>
    [Serializable]
    public class ChestTypeVisual
    {
        /// <summary>
        /// SetChest matches this against the chest data's type and toggles both visuals together.
        /// </summary>
        public ChestType ChestType;
        public GameObject ChestVisual;
        public GameObject TopVisual;
    }

    /// <summary>
    /// Effects for one rarity. SetCardRarityEffects plays ChestEffectVisual and activates
    /// CardEffectVisual for the entry matching the focus card's rarity, and stops and hides every
    /// other entry.
    /// </summary>
    [Serializable]
    public class CardRarityEffectsVisual
    {
        public AbilityRarityType RarityType;
        public ParticleSystem ChestEffectVisual;
        public GameObject CardEffectVisual;

    }

    /// <summary>
    /// Declares a card type and its background visual
    /// </summary>
    [Serializable]
    public class CardTypeVisual
    {
        public CardType CardType;
        public GameObject CardVisual;
    }

    protected override void InternalInit()
    {
    }

    protected override void InternalOnDestroy()
    {
    }

    /// <summary>
    /// Returns a promise that resolves once the Meta scene is loaded and ShowInternal has run on
    /// the singleton instance. It resolves even when ShowInternal rejects null chest data, because
    /// that case only logs.
    /// </summary>
    public static IPromise Show(ChestData chestData)
    {
        Promise promise = new Promise();

        SceneUtil.EnsureScenesLoadAdditiveBeforeAction(() =>
        {
            instance.ShowInternal(chestData);
            promise.Resolve();
        }, SceneId.Meta);

        return promise;
    }

    /// <summary>
    /// Shows this screen.
    /// </summary>
    private void ShowInternal(ChestData chestData)
    {
        // Null data leaves the screen and all state untouched.
        if (chestData == null)
        {
            Debug.LogError("Tried to show chest unlock screen but chest data is null");
            return;
        }

        _currentChestData = chestData;

        // Order items by rarity
        if (_currentChestData.Items != null)
        {
            // A stable ascending sort on each ability's Rarity metadata: items run from the lowest
            // rarity value upward, and equal rarities keep their previous order. The rebuilt
            // dictionary is written back to the caller's ChestData.
            _currentChestData.Items = _currentChestData.Items.OrderBy(keyPairValue => DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(keyPairValue.Key).Rarity)
                .ToDictionary(x => x.Key, x => x.Value);
        }
        else
        {
            // An empty dictionary lets later Count and IsNullOrEmpty checks run without null
            // checks; with no items, the sequence goes straight to coins, gems or the summary.
            _currentChestData.Items = new Dictionary<AbilityType, int>();
        }

        // Resetting these fields lets the singleton be shown again after an earlier chest.
        _currentItemIndex = 0;

        _chestUnlockContainer.SetActive(true);
        _isChestOpen = false;
        _uiContainer.SetActive(true);
        _screenState = ScreenState.IsOpening;
        _isShowingSummary = false;

        VisibilityChanged.SafeInvoke(true);

        SetChest();

        // Must be set before UpdateCardAmountText, whose count depends on the phase; it also
        // clears a Coins or Gems phase left by an earlier chest. Example: 3 items, 50 coins and 0
        // gems give a total of 4.
        _currentFocusCardType = CardType.Item;
        UpdateCardAmountText();

        // Allow clicks onto animation objects
        _fullscreenButton.SetActive(true);
    }

    /// <summary>
    /// Plays the chest open animation
    /// </summary>
    private void PlayChestOpenAnimation()
    {
        // Behaviours are fetched from the animator each time and the completion handler is added
        // to all of them; OnChestAnimatorOpenAnimationComplete removes it again.
        _chestAnimatorOnExitStateMachineBehaviours = _chestAnimator.GetBehaviours<OnExitStateMachineBehaviour>();
        RegisterCallbacksToBehaviours(_chestAnimatorOnExitStateMachineBehaviours, OnChestAnimatorOpenAnimationComplete);
        // The fullscreen button stops catching clicks here until the chest open animation reports
        // completion.
        _fullscreenButton.SetActive(false);
        _chestAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.In);
    }

    /// <summary>
    /// Plays the ui animations needed before focus card animation
    /// </summary>
    private void PlayUiFocusCardInAnimations()
    {
        _uiAnimatorOnExitStateMachineBehaviours = _uiAnimator.GetBehaviours<OnExitStateMachineBehaviour>();
        RegisterCallbacksToBehaviours(_uiAnimatorOnExitStateMachineBehaviours, OnUiAnimatorExitInAnimation);
        _uiAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.In);
    }

    /// <summary>
    /// Callback when a click is made on the focus card or ticket
    /// </summary>
    public void OnClick()
    {
        // Showing the summary board
        if (_isShowingSummary)
        {
            // On the summary, a click during the in animation jumps to its end, a click once
            // opened starts Hide, and a click while closing finishes the close at once.
            switch (_screenState)
            {
                case ScreenState.IsOpening:
                    SkipToSummaryOpened();
                    break;
                case ScreenState.IsOpened:
                    Hide();
                    break;
                case ScreenState.IsClosing:
                    // Calling the handler directly with its own event name unregisters it, so the
                    // real SummaryOutExit event later finds nothing to run.
                    OnSummaryOutAnimationComplete(_cardAnimatorSummaryOutEventName); // Premature, skip to stop
                    break;
            }
            return;
        }
        // Not showing summary, this means a chest click is happening
        else
        {
            // Open the chest, start playing animation
            if (!_isChestOpen)
            {
                // The first chest click only starts the chest opening; the first card is set up
                // when that animation reports completion.
                PlayChestOpenAnimation();
                _isChestOpen = true;
                return;
            }
            // Chest is open, depending on the current state, skip the focus card animation or start the next one
            else
            {
                // A click while IsClosing changes nothing here.
                switch (_screenState)
                {
                    case ScreenState.IsOpening:
                        SkipToCardOpened();
                        break;
                    case ScreenState.IsOpened:
                        SkipToNextCardOpening();
                        break;
                }
            }
        }

        ScreenStateUpdated.SafeInvoke(_screenState);
    }

    /// <summary>
    /// Plays the next card animation
    /// </summary>
    private void SkipToNextCardOpening()
    {
        // Marks the next card as opening before TryShowNextFocusCard runs, which may show the
        // summary instead and set the state itself.
        _screenState = ScreenState.IsOpening;
        TryShowNextFocusCard();
    }

    /// <summary>
    /// Gets the material at the specified index, depending on if it's an inner material or an outer one
    /// </summary>
    private Material GetCardMaterialAtIndex(int materialIndex, bool outerFrame)
    {
        // The rarity value cast to int, or the coins and gems index, is used directly as the array
        // index; the error names the index that has no material.
        if (materialIndex >= (outerFrame ? _cardOuterFrameMaterials.Length : _cardInnerFrameMaterials.Length))
        {
            Debug.LogErrorFormat("Missing material reference for rarity type {0} on chest unlock card outer frame material array", materialIndex.ToString());
        }

        return outerFrame ? _cardOuterFrameMaterials[materialIndex] : _cardInnerFrameMaterials[materialIndex];
    }

    /// <summary>
    /// Callback called when ui animator animation ends
    /// </summary>
    private void OnUiAnimatorExitInAnimation(string eventName)
    {
        if (eventName != _uiAnimatorInExitEventName) return;

        UnregisterCallbacksFromBehaviours(_uiAnimatorOnExitStateMachineBehaviours, OnUiAnimatorExitInAnimation);

        TryShowNextFocusCard();
    }

    /// <summary>
    /// Callback called when the chest animator open animation ends
    /// </summary>
    private void OnChestAnimatorOpenAnimationComplete(string eventName)
    {
        // Other exit events from the chest animator are ignored; only the open-complete event
        // proceeds.
        if (eventName != _chestAnimatorOpenAnimationCompleteEventName) return;

        _fullscreenButton.SetActive(true);

        UnregisterCallbacksFromBehaviours(_chestAnimatorOnExitStateMachineBehaviours, OnChestAnimatorOpenAnimationComplete);

        // SetFocusCard prepares the first card and consumes one from the remaining-card count.
        SetFocusCard();

        // The first item card is already set up, play it directly
        if (_currentFocusCardType == CardType.Item && !_currentChestData.Items.IsNullOrEmpty())
        {
            // With items present, the prepared item card plays straight away, using the rarity
            // SetItemFocusCard just stored.
            PlayFocusCard();
            ActivateChestAnimation();
        }
        else
        {
            // Without items, index 0 already equals Items.Count, so TryShowNextFocusCard moves the
            // phase to Coins or shows the summary.
            TryShowNextFocusCard();
        }
    }

    /// <summary>
    /// Registers callbacks for the behaviours given
    /// </summary>
    private void RegisterCallbacksToBehaviours(OnExitStateMachineBehaviour[] stateMachineBehaviours, Action<string> callback)
    {
        // Handlers run for every exit event of each behaviour, so callers check the event name.
        // Adding the same handler twice without removing it makes it run twice per event.
        if (stateMachineBehaviours.IsNullOrEmpty())
        {
            Debug.LogError("Tried to register callbacks to behaviours but behaviour array is null or empty");
            return;
        }

        for (int i = 0; i < stateMachineBehaviours.Length; i++)
        {
            OnExitStateMachineBehaviour stateMachineBehaviour = stateMachineBehaviours[i];
            stateMachineBehaviour.OnStateExitAction += callback;
        }
    }

    /// <summary>
    /// Unregisters callbacks for the behaviours given
    /// </summary>
    private void UnregisterCallbacksFromBehaviours(OnExitStateMachineBehaviour[] stateMachineBehaviours, Action<string> callback)
    {
        if (stateMachineBehaviours.IsNullOrEmpty())
        {
            Debug.LogError("Tried to unregister callbacks from behaviours but behaviour array is null or empty");
            return;
        }

        for (int i = 0; i < stateMachineBehaviours.Length; i++)
        {
            OnExitStateMachineBehaviour stateMachineBehaviour = stateMachineBehaviours[i];
            // Removes one registration of the handler per behaviour; removing a handler that was
            // never added does nothing.
            stateMachineBehaviour.OnStateExitAction -= callback;
        }
    }

    /// <summary>
    /// Jumps to the card opened state skipping the focus card entry animation prematurely
    /// </summary>
    private void SkipToCardOpened()
    {
        // Sets the Opened trigger on both animators to jump past the card's in animation; the
        // state is set here directly instead of waiting for the OpenExit event.
        _screenState = ScreenState.IsOpened;
        _focusCardAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Opened);
        _uiAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Opened);
    }

    /// <summary>
    /// Jumps to the summary opened state skipping the summary entry animation prematurely
    /// </summary>
    private void SkipToSummaryOpened()
    {
        // Sets the state directly instead of waiting for SummaryInExit, so the next click calls
        // Hide.
        _screenState = ScreenState.IsOpened;
        _summaryAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.SummaryOpened);
    }

    // Tries to show the next focus card - if there isn't anymore focus cards to show, show the summary board
    // called after the chest open animation terminates
    private void TryShowNextFocusCard()
    {
        // Advances the phase before playing. Item stays while items remain. After the last item,
        // the phase becomes Coins only if coins are positive, and from Coins it becomes Gems only
        // if gems are positive; every other case ends at the summary. Example: 2 items, 0 coins
        // and 10 gems show two item cards and then the summary, with no gems card.
        switch (_currentFocusCardType)
        {
            case CardType.Item:
                // No more items and no coins to give, show summary
                if (_currentItemIndex >= _currentChestData.Items.Count)
                {
                    // Check if there's coins left to show
                    if (_currentChestData.Coins <= 0)
                    {
                        ShowSummary();
                        return;
                    }
                    _currentFocusCardType = CardType.Coins;
                }
                break;
            case CardType.Coins:
                // Not gems left to show
                if (_currentChestData.Gems <= 0)
                {
                    ShowSummary();
                    return;
                }
                _currentFocusCardType = CardType.Gems;
                break;
            case CardType.Gems:
                // Gems is the last, show summary
                ShowSummary();
                return;
            default:
                ShowSummary();
                return;
        }

        // Only the animations start here; the new card's visuals are filled in by SetFocusCard
        // when the CloseCycle event reaches OnCardInStateExit.
        PlayFocusCard();
        ActivateChestAnimation();
    }

    /// <summary>
    /// Depending on card rarity type, plays rarity specific animation
    /// </summary>
    private void ActivateChestAnimation()
    {
        AnimatorConsts.AnimatorParameterName openAnimation;
        // Epic, which coins and gems cards assign and which the last item card assigns, maps to
        // the middle trigger; unknown rarities fall back to the low trigger.
        switch (_currentFocusCardRarity)
        {
            case AbilityRarityType.Common:
                openAnimation = AnimatorConsts.AnimatorParameterName.OpenNextLow;
                break;
            case AbilityRarityType.Rare:
                openAnimation = AnimatorConsts.AnimatorParameterName.OpenNextMiddle;
                break;
            case AbilityRarityType.Epic:
                openAnimation = AnimatorConsts.AnimatorParameterName.OpenNextMiddle;
                break;
            case AbilityRarityType.Legendary:
                openAnimation = AnimatorConsts.AnimatorParameterName.OpenNextHigh;
                break;
            default:
                openAnimation = AnimatorConsts.AnimatorParameterName.OpenNextLow;
                break;
        }
        // Effects are switched before the trigger is set, so the matching particle system is
        // already running when the chest animation starts.
        SetCardRarityEffects();

        _chestAnimator.TrySetTrigger(openAnimation);
    }

    private void SetCardRarityEffects()
    {
        // Finds the first entry with the current rarity. The loop then compares by reference, so
        // only that entry plays, and every other entry, including a second entry of the same
        // rarity, is stopped and hidden. With no match, all effects are stopped.
        CardRarityEffectsVisual activeCardTypeVisual = _cardRarityTypeVisuals.ToList().Find(visual => visual.RarityType == _currentFocusCardRarity);

        for (int i = 0; i < _cardRarityTypeVisuals.Length; i++)
        {
            if (_cardRarityTypeVisuals[i] == activeCardTypeVisual)
            {
                _cardRarityTypeVisuals[i].ChestEffectVisual.Play();
                _cardRarityTypeVisuals[i].CardEffectVisual.SetActive(true);
            }
            else
            {
                _cardRarityTypeVisuals[i].ChestEffectVisual.Stop();
                _cardRarityTypeVisuals[i].CardEffectVisual.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Starts the focus card animations
    /// </summary>
    private void PlayFocusCard()
    {
        TriggerFocusCardInAnimations();
    }

    /// <summary>
    /// Sets the focus card visuals based on the current focus card type
    /// </summary>
    private void SetFocusCard()
    {
        // Every card element is turned off first, because each Set*FocusCard method turns on only
        // the elements its card type uses.
        ResetFocusCardVisuals();

        // Example: with 4 cards in total, the first call leaves 3 and shows "3"; the fourth call
        // reaches 0 and hides the counter.
        _initialCardAmount--;
        if (_initialCardAmount <= 0)
        {
            _cardAmountContainer.transform.localScale = Vector3Util.Zero;
        }
        else
        {
            _cardAmountContainer.transform.localScale = Vector3Util.One * 5;
            _cardAmountText.text = _initialCardAmount.ToString();
        }

        CardType cardType;
        int quantity;
        // Each branch fills in the card and returns the background type and amount; an unhandled
        // phase goes to the summary without setting a background.
        switch (_currentFocusCardType)
        {
            case CardType.Item:
                cardType = SetItemFocusCard(out quantity);
                break;
            case CardType.Coins:
                cardType = SetCoinsFocusCard(out quantity);
                break;
            case CardType.Gems:
                cardType = SetGemsFocusCard(out quantity);
                break;
            default:
                Debug.LogErrorFormat("Tried to show card of type {0} but there is no handling for this type", _currentFocusCardType);
                ShowSummary();
                return;
        }

        SetCardBackground(cardType);
        SetFocusCardQuantityText(quantity);
    }

    /// <summary>
    /// Triggers the focus's card in animation flow
    /// </summary>
    private void TriggerFocusCardInAnimations()
    {
        _focusCardAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.In);
        _uiAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.CardIn);

        // The card's exit handler is added on every in trigger and removed only when OpenExit
        // arrives, so CloseCycle events received before then rebuild the card through
        // SetFocusCard.
        _cardAnimatorOnExitStateMachineBehaviours = _focusCardAnimator.GetBehaviours<OnExitStateMachineBehaviour>();
        RegisterCallbacksToBehaviours(_cardAnimatorOnExitStateMachineBehaviours, OnCardInStateExit);
    }

    /// <summary>
    /// Callback for when the current focus card florish's animation exits
    /// </summary>
    private void OnCardInStateExit(string eventName)
    {
        // Unlock, show new visual and activate chest open
        if (eventName == _cardAnimatorOpenEventName)
        {
            // The card now counts as fully shown, so the next click advances to the following
            // card.
            _screenState = ScreenState.IsOpened;
            UnregisterCallbacksFromBehaviours(_cardAnimatorOnExitStateMachineBehaviours, OnCardInStateExit);
        }
        // Reset for next card
        else if (eventName == _cardAnimatorCloseCycleEventName)
        {
            // Builds the next card's visuals for the phase TryShowNextFocusCard has already
            // chosen; the handler stays registered until OpenExit.
            SetFocusCard();
        }
    }

    /// <summary>
    /// Sets the ui quantity text of the focus card, + symbol for coins and gems, x symbol for items
    /// </summary>
    private void SetFocusCardQuantityText(int amount)
    {
        // N0 adds digit grouping and drops decimals, so 1500 coins show as "+1,500" under an
        // English culture and 3 copies of an item show as "x3".
        string symbol = _currentFocusCardType == CardType.Coins || _currentFocusCardType == CardType.Gems ? "+" : "x";
        _focusCardQuantityText.text = symbol + amount.ToString("N0");
    }

    /// <summary>
    /// Sets up gem focus card
    /// </summary>
    private CardType SetGemsFocusCard(out int amount)
    {
        // Returns the current phase, Gems, which SetCardBackground uses to pick the gems
        // background.
        CardType cardType = _currentFocusCardType;

        _gemImageContainer.SetActive(true);
        SetCardFrameRendererMaterials(_cardOuterFrameRenderers, GEM_COINS_FRAME_MATERIAL_INDEX, true);
        SetCardFrameRendererMaterials(_cardInnerFrameRenderers, GEM_COINS_FRAME_MATERIAL_INDEX, false);

        // Epic feeds the chest trigger and the rarity effects used for this card.
        _currentFocusCardRarity = AbilityRarityType.Epic;
        amount = _currentChestData.Gems;

        _itemNameText.text = GEM_TITLE_STRING;
        _itemNameText.color = _gemTitleTextColor;

        // Set to empty
        _abilityUnitText.text = string.Empty;
        // Ability-only fields are blanked so that text from a previous item card does not remain.
        _abilityLevelText.text = string.Empty;
        _abilityQuantityText.text = string.Empty;
        _abilityQuantityBarContainer.SetActive(false);
        _abilityUnitImage.enabled = false;
        _abilityUnitBackgroundImage.enabled = false;

        return cardType;
    }

    /// <summary>
    /// Sets up coins focus card
    /// </summary>
    private CardType SetCoinsFocusCard(out int amount)
    {
        // Mirrors the gems setup with the coin image, title, color and amount.
        CardType cardType = _currentFocusCardType;

        _coinImageContainer.SetActive(true);
        SetCardFrameRendererMaterials(_cardOuterFrameRenderers, GEM_COINS_FRAME_MATERIAL_INDEX, true);
        SetCardFrameRendererMaterials(_cardInnerFrameRenderers, GEM_COINS_FRAME_MATERIAL_INDEX, false);

        _currentFocusCardRarity = AbilityRarityType.Epic;
        amount = _currentChestData.Coins;

        _itemNameText.text = COIN_TITLE_STRING;
        _itemNameText.color = _coinTitleTextColor;

        // Set to empty
        _abilityUnitText.text = string.Empty;
        _abilityLevelText.text = string.Empty;
        _abilityQuantityText.text = string.Empty;
        _abilityQuantityBarContainer.SetActive(false);
        _abilityUnitImage.enabled = false;
        _abilityUnitBackgroundImage.enabled = false;

        return cardType;
    }

    /// <summary>
    /// Sets an item (ability) focus card visuals
    /// </summary>
    private CardType SetItemFocusCard(out int amount)
    {
        // Each guard logs and returns Item with an amount of 0, leaving the card as
        // ResetFocusCardVisuals left it.
        if (_currentChestData == null)
        {
            Debug.LogError("Current chest data is null");
            amount = 0;
            return CardType.Item;
        }

        if (_currentChestData.Items.IsNullOrEmpty())
        {
            Debug.LogError("CurrentChestData.Items is null");
            amount = 0;
            return CardType.Item;
        }

        // An index past the end is clamped to the last item, so any extra call shows the last item
        // again.
        if (_currentItemIndex >= _currentChestData.Items.Count)
        {
            _currentItemIndex = _currentChestData.Items.Count - 1;
        }

        KeyValuePair<AbilityType, int> currentItemData = _currentChestData.Items.GetElementAt(_currentItemIndex);
        // The next-item index is clamped as well, so for the last item the next item is the item
        // itself.
        KeyValuePair<AbilityType, int> nextItemData = _currentChestData.Items.GetElementAt(Mathf.Min(_currentItemIndex + 1, _currentChestData.Items.Count - 1));
        // Incremented before the lookups below, so an early return on missing data still moves on
        // to the following item.
        _currentItemIndex++;

        CardType cardType;
        amount = currentItemData.Value;
        DynamicAbilityMetadata dynamicAbilityMetadata = DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(currentItemData.Key);
        DynamicAbilityMetadata nextDynamicAbilityMetadata = DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(nextItemData.Key);

        if (dynamicAbilityMetadata == null)
        {
            Debug.LogError("Couldn't get dynamic ability metadata for id " + currentItemData.Key);
            return CardType.Item;
        }

        ArmoryItemData armoryItemData = PlayerMetaStateClientManager.ClientInstance.GetArmoryItemDataById(currentItemData.Key);
        if (armoryItemData == null)
        {
            Debug.LogError("Couldn't get armory item data for id " + currentItemData.Key);
            return CardType.Item;
        }

        // Rarity rule, after the increment: the first item uses its own rarity, the last item uses
        // Epic, and any other item uses the next item's rarity. Example: sorted rarities Common,
        // Rare, Legendary give Common for the first card, Legendary for the second and Epic for
        // the third.
        _currentFocusCardRarity = _currentItemIndex != 1 ? (_currentItemIndex >= _currentChestData.Items.Count ? AbilityRarityType.Epic : nextDynamicAbilityMetadata.Rarity) : dynamicAbilityMetadata.Rarity;
        // The unit type chooses the Army or Monster background, independent of rarity.
        cardType = dynamicAbilityMetadata.UnitType.IsArmyUnitType() ? CardType.Army : CardType.Monster;

        // Set card visuals
        SetCardFrameRendererMaterials(_cardOuterFrameRenderers, (int)dynamicAbilityMetadata.Rarity, true);
        // Frame materials follow the item's own rarity, unlike the chest rarity chosen above.
        SetCardFrameRendererMaterials(_cardInnerFrameRenderers, (int)dynamicAbilityMetadata.Rarity, false);

        if (_focusCardAbilitySpriteRenderer == null)
        {
            Debug.LogError("Focus Card Ability Sprite Renderer is null!");
        }
        else
        {
            // The sprite loads asynchronously and is assigned when the promise completes, after
            // this method has returned.
            ArmorySpriteManager.GetAbilityImage(currentItemData.Key)
                .Done((abilityImageSprite) =>
                {
                    _focusCardAbilitySpriteRenderer.sprite = abilityImageSprite;
                });
        }

        SetItemName(currentItemData);

        // Set card text and unit sprite
        SetUnitName(dynamicAbilityMetadata.UnitType, armoryItemData);
        SetUnitSprite(dynamicAbilityMetadata.UnitType);
        SetQuantityBar(armoryItemData);

        bool isAbilityNew = PlayerMetaStateClientManager.IsAbilityFlaggedAsNew(armoryItemData.Id);
        if (_focusCardNewVisual == null)
        {
            Debug.LogError("Focus card new visual is null!");
        }
        else
        {
            _focusCardNewVisual.SetActive(isAbilityNew);
        }

        return cardType;
    }

    /// <summary>
    /// Sets the unit sprite based on the unit type
    /// </summary>
    private void SetUnitSprite(UnitType unitType)
    {
        // The unit images stay disabled, as ResetFocusCardVisuals left them, until the sprite
        // arrives.
        ArmorySpriteManager.GetUnitImage(unitType)
           .Done((unitImageSprite) =>
           {
               _abilityUnitImage.enabled = true;
               _abilityUnitBackgroundImage.enabled = true;
               _abilityUnitImage.sprite = unitImageSprite;
           });
    }

    /// <summary>
    /// Sets the item's unit's name (which is connected to the ability's god name)
    /// </summary>
    private void SetUnitName(UnitType unitType, ArmoryItemData armoryItemData)
    {
        _abilityUnitText.text = DisplayNameManager.instance.GetUnitName(unitType);
        _abilityUnitText.color = unitType.IsArmyUnitType() ? _armyUnitNameTextColor : _monsterUnitNameTextColor;
        // Shows owned copies against required copies; for example, 7 owned of 10 needed reads
        // "7/10".
        _abilityLevelText.text = string.Format("Level {0}", armoryItemData.Level);
        _abilityQuantityText.text = string.Format("{0}/{1}", armoryItemData.Amount, armoryItemData.UpgradeData.Amount);
    }

    /// <summary>
    /// Sets the upgrade bar's level and color 
    /// </summary>
    private void SetQuantityBar(ArmoryItemData armoryItemData)
    {
        _abilityQuantityBarContainer.SetActive(true);
        // The float cast avoids integer division: 7 of 10 gives 0.7, where integer division would
        // give 0. A ratio above 1, such as 12 of 10, fills the bar because the slider clamps it.
        _abilityQuantityBarSlider.normalizedValue = (float)armoryItemData.Amount / armoryItemData.UpgradeData.Amount;
        // Reaching the requirement exactly counts as upgradable, so 10 of 10 uses the upgradable
        // colors.
        bool isUpgradable = armoryItemData.Amount >= armoryItemData.UpgradeData.Amount;
        _abilityQuantityBarFillImage.color = isUpgradable ? _upgradableItemQuantityBarColor : _nonUpgradableItemQuantityBarColor;
        _abilityQuantityBarBackgroundImage.color = isUpgradable ? _upgradableItemQuantityBarBackgroundColor : _nonUpgradableItemQuantityBarBackgroundColor;
    }

    /// <summary>
    /// Sets the material for all of the given renderers
    /// </summary>
    public void SetCardFrameRendererMaterials(Renderer[] cardFrameRenderers, int materialIndex, bool outerFrame)
    {
        // Each renderer gets the material at the same index from either the outer or the inner
        // array.
        for (int i = 0; i < cardFrameRenderers.Length; i++)
        {
            Renderer cardFrameRenderer = cardFrameRenderers[i];
            cardFrameRenderer.material = GetCardMaterialAtIndex(materialIndex, outerFrame);
        }
    }

    /// <summary>
    /// Disables all focus card elements
    /// </summary>
    private void ResetFocusCardVisuals()
    {
        // Clearing the sprite keeps a previous ability image off coins and gems cards.
        _focusCardAbilitySpriteRenderer.sprite = null;
        _coinImageContainer.SetActive(false);
        _gemImageContainer.SetActive(false);
        _focusCardNewVisual.SetActive(false);
        _abilityUnitImage.enabled = false;
        _abilityUnitBackgroundImage.enabled = false;
    }

    /// <summary>
    /// Sets the focus card item name and color
    /// </summary>
    private void SetItemName(KeyValuePair<AbilityType, int> currentItemData)
    {
        string abilityName = DisplayNameManager.instance.GetAbilityName(currentItemData.Key);
        _itemNameText.text = abilityName;
        _itemNameText.color = _itemTitleTextColor;
    }

    /// <summary>
    /// Updates the card amount text
    /// </summary>
    private void UpdateCardAmountText()
    {
        // Counts every card for the chest: the items, plus one for coins and one for gems when
        // each is positive. ShowInternal calls this only in the Item phase; in a Gems phase it
        // would count just the gems card.
        int totalCards = 0;
        switch (_currentFocusCardType)
        {
            case CardType.Item:
                totalCards = _currentChestData.Items.Count;
                if (_currentChestData.Coins > 0) totalCards++;
                break;
            case CardType.Coins:
                totalCards = 1;
                break;
        }
        if (_currentChestData.Gems > 0) totalCards++;

        _initialCardAmount = totalCards;
        _cardAmountText.text = totalCards.ToString();
    }

    /// <summary>
    /// Sets the card background visual based on the current card type
    /// </summary>
    private void SetCardBackground(CardType cardBackgroundType)
    {
        CardTypeVisual cardTypeVisual;
        for (int i = 0; i < _focusCardTypeBackgroundVisuals.Length; i++)
        {
            cardTypeVisual = _focusCardTypeBackgroundVisuals[i];
            cardTypeVisual.CardVisual.SetActive(false);
        }

        // With no matching entry, every background stays hidden.
        cardTypeVisual = _focusCardTypeBackgroundVisuals.ToList().Find(visual => visual.CardType == cardBackgroundType);
        if (cardTypeVisual != null)
            cardTypeVisual.CardVisual.SetActive(true);
    }

    /// <summary>
    /// Show a summary board displaying the chest items and quantities
    /// </summary>
    private void ShowSummary()
    {
        // From here on, OnClick routes every click to the summary branch.
        _isShowingSummary = true;

        _screenState = ScreenState.IsOpening;

        for (int i = 0; i < _chestUnlockSummaryCards.Length; i++)
        {
            ChestUnlockCardView chestUnlockSummaryCard = _chestUnlockSummaryCards[i];
            int itemCount = _currentChestData.Items.Count;

            bool toDisplay = true;
            // Example: 2 items, no coins and 30 gems fill slots 0 and 1 with items, hide slot 2,
            // put the gems in slot 3 and hide any further slots.
            if (i < itemCount)
            {
                KeyValuePair<AbilityType, int> currentItemData = _currentChestData.Items.GetElementAt(i);
                DynamicAbilityMetadata dynamicAbilityMetadata =
                    DynamicAbilityMetadataManager.GetDynamicAbilityMetadataById(currentItemData.Key);
                CardType cardType = dynamicAbilityMetadata.UnitType.IsArmyUnitType() ? CardType.Army : CardType.Monster;

                ArmoryItemData armoryItemData = PlayerMetaStateClientManager.ClientInstance
                    .GetArmoryItemDataById(currentItemData.Key);
                // An item without armory data has its slot hidden instead of set up.
                if (armoryItemData != null)
                {
                    bool isAbilityNew = PlayerMetaStateClientManager.IsAbilityFlaggedAsNew(armoryItemData.Id);
                    // The last argument is the same rarity-based frame index the focus card uses.
                    chestUnlockSummaryCard.Setup(this, cardType, currentItemData.Value, currentItemData.Key, isAbilityNew, (int)dynamicAbilityMetadata.Rarity);
                }
                else
                {
                    toDisplay = false;
                }
            }
            else if (i == itemCount)
            {
                if (_currentChestData.Coins > 0)
                {
                    chestUnlockSummaryCard.Setup(this, CardType.Coins, _currentChestData.Coins, AbilityType.None, false, GEM_COINS_FRAME_MATERIAL_INDEX);
                }
                else
                {
                    toDisplay = false;
                }
            }
            else if (i == itemCount + 1)
            {
                if (_currentChestData.Gems > 0)
                {
                    chestUnlockSummaryCard.Setup(this, CardType.Gems, _currentChestData.Gems, AbilityType.None, false, GEM_COINS_FRAME_MATERIAL_INDEX);
                }
                else
                {
                    toDisplay = false;
                }
            }
            else
            {
                toDisplay = false;
            }

            SetCardVisibility(chestUnlockSummaryCard, toDisplay);
        }

        // Stored in the shared behaviour field, replacing the focus card array; the summary in
        // handler is removed from it when SummaryInExit arrives.
        _cardAnimatorOnExitStateMachineBehaviours = _summaryAnimator.GetBehaviours<OnExitStateMachineBehaviour>();
        RegisterCallbacksToBehaviours(_cardAnimatorOnExitStateMachineBehaviours, OnSummaryInAnimationComplete);
        _summaryAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.SummaryIn);
        // The focus card animates out and the UI is forced empty while the summary animates in.
        _focusCardAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Out);
        _uiAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ForceEmpty);
    }

    /// <summary>
    /// Callback called when  the summary screen opening animation is complete
    /// </summary>
    private void OnSummaryInAnimationComplete(string eventName)
    {
        if (eventName != _cardAnimatorSummaryInEventName) return;

        // Once the summary is opened, the next click calls Hide.
        _screenState = ScreenState.IsOpened;
        UnregisterCallbacksFromBehaviours(_cardAnimatorOnExitStateMachineBehaviours, OnSummaryInAnimationComplete);
    }

    private static void SetCardVisibility(ChestUnlockCardView chestUnlockSummaryCard, bool show)
    {
        chestUnlockSummaryCard.gameObject.SetActive(show);
        // The quantity text is toggled separately from the card object.
        chestUnlockSummaryCard.CardQuantityText.gameObject.SetActive(show);
    }

    /// <summary>
    /// Sets the chest visual, depending in the type
    /// </summary>
    private void SetChest()
    {
        ChestTypeVisual chestTypeVisual;
        for (int i = 0; i < _chestTypeVisuals.Length; i++)
        {
            chestTypeVisual = _chestTypeVisuals[i];
            chestTypeVisual.ChestVisual.SetActive(false);
            chestTypeVisual.TopVisual.SetActive(false);
        }

        chestTypeVisual = _chestTypeVisuals.ToList().Find(visual => visual.ChestType == _currentChestData.Type);
        if (chestTypeVisual != null)
        {
            chestTypeVisual.ChestVisual.SetActive(true);
            chestTypeVisual.TopVisual.SetActive(true);
        }
    }

    /// <summary>
    /// Callback called when the summary screens out animation is complete
    /// </summary>
    private void OnSummaryOutAnimationComplete(string eventName)
    {
        // Also reached directly from OnClick while the out animation is still playing, which ends
        // the close early.
        if (eventName != _cardAnimatorSummaryOutEventName) return;

        UnregisterCallbacksFromBehaviours(_cardAnimatorOnExitStateMachineBehaviours, OnSummaryOutAnimationComplete);
        // Both animators get ForceClosed before their objects are deactivated.
        _summaryAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ForceClosed);
        _uiAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ForceClosed);

        // Deactivation and the false visibility event wait one end-of-frame, so the ForceClosed
        // triggers are set while the animators are still active.
        PromiseUtils.WaitForEndOfFrame(1).Done(() =>
        {
            _fullscreenButton.SetActive(false);
            _chestUnlockContainer.SetActive(false);

            VisibilityChanged.SafeInvoke(false);
            MetaTopBarNotificationManager.instance.UpdateAbilityUpgradeNotifications();
        });
    }

    public void Hide()
    {
        // Marks the screen as closing before listeners are notified, so a click during the out
        // animation finishes the close at once.
        _screenState = ScreenState.IsClosing;
        ScreenStateUpdated.SafeInvoke(_screenState);

        // The summary out handler is registered on freshly fetched behaviours, replacing the array
        // held in the shared field.
        _cardAnimatorOnExitStateMachineBehaviours = _summaryAnimator.GetBehaviours<OnExitStateMachineBehaviour>();
        RegisterCallbacksToBehaviours(_cardAnimatorOnExitStateMachineBehaviours, OnSummaryOutAnimationComplete);
        _summaryAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.SummaryOut);
        _uiAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Out);
        _chestAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Out);

        MetaTopBarNotificationManager.instance.UpdateNotifications();
    }
}
