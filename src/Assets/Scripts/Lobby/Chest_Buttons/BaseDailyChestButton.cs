/*
 * Drives a lobby chest button through three states: claimable, counting down to the next chest, or
 * waiting for more progress. Setup takes server chest data and lets the subclass read its own
 * fields first. It then picks a state, applies that state's texts and interactivity, and refreshes
 * the visuals. A countdown Timer updates the texts on each tick. When it completes, the button is
 * marked claimable and the server is asked to reprocess chests, and the subclass answers by
 * calling Setup again. Clicking defers to the subclass, which opens the chest on the server and
 * also calls Setup again with the result.
 */
using System;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects.Chests;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Notifications.Events;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;
using GameServerComms = MideRel.ServerComms.GameServerComms;

namespace Assets.Scripts.Lobby.Chest_Buttons
{
    [RequireComponent(typeof(Button))]
    public abstract class BaseDailyChestButton<TChestData> : MonoBehaviour where TChestData : BaseChestData
    {
        #region Serilaize&Const

        [SerializeField]
        [Header("Call To Action")]
        [Tooltip("This chest's call to action component")]
        protected ChestCallToActionView _ChestCallToActionView;

        [TextArea]
        [SerializeField]
        [Space]
        private string _chestPendingText;

        [TextArea]
        [SerializeField]
        private string _chestAvailableText;

        [TextArea]
        [SerializeField]
        private string _chestNotAvailableText;
        
        [SerializeField]
        [Tooltip("The text component where the call to action messages are placed")]
        protected Text _buttonText;

        [SerializeField]
        [Tooltip("The text component where the chest cooldown timer is placed")]
        protected Text _timerText;

        [SerializeField]
        [Tooltip("The text component displaying the chest cooldown timer text prefix")]
        protected Text _timerPrefixText;

        [SerializeField]
        [Tooltip("The outline component for call to action animation")]
        private Outline _outline;

        #region Background Sprites

        [SerializeField]
        [Header("Background Sprite")]
        [Tooltip("Image for the chest")]
        [Space]
        protected Image _backgroundImage;

        [SerializeField]
        [Tooltip("The color property of the sprite when the chest is available")]
        protected Sprite _chestAvailableBackgroundSprite;

        [SerializeField]
        [Tooltip("The color property of the sprite when the chest is available")]
        protected Sprite _chestUnvailableBackgroundSprite;

        #endregion

        #region Chest Sprites

        [SerializeField]
        [Header("Chest Sprite")]
        [Tooltip("Image for the chest")]
        [Space]
        protected Image ChestImage;

        [SerializeField]
        [Tooltip("The color property of the sprite when the chest is available")]
        protected Color _chestAvailableColor = Color.white;

        [SerializeField]
        [Tooltip("The color property of the sprite when the chest is available")]
        protected Color _chestUnavailableColor = new Color(0.25f, 0.25f, 0.4f, 1f);

        private readonly Color _whiteTransparent = new Color(1, 1, 1, 0f);
        private readonly Color _whiteThirdTransparent = new Color(1, 1, 1, 0.3f);

        #endregion

        #endregion

        /// <summary>
        /// Static in a generic class, so one flag is shared by every button with the same
        /// TChestData, and buttons of different chest data types each have their own flag.
        /// </summary>
        protected static bool IsAwaitingResponse { get; set; }
        protected Button Button { get; private set; }
        protected int TimeUntilNextChest { get; private set; }
        protected DailyChestStateType DailyChestStateType { get; private set; }
        protected Timer Timer { get; private set; }
        protected TChestData BaseChestData { get; private set; }
        protected Text ButtonText { get { return _buttonText; } }
        protected Text TimerText { get { return _timerText; } }
        protected Text TimerPrefixText { get { return _timerPrefixText; } }
        /// <summary>
        /// True only while counting down with a live, unfinished Timer, which lets OnTimerTick
        /// ignore ticks that arrive after the state has moved on.
        /// </summary>
        protected virtual bool IsTimerRunning { get { return DailyChestStateType == DailyChestStateType.TimerRefresh && Timer != null && Timer.Finished == false; } }

        protected abstract bool IsAvailableForClaim { get; }
        protected abstract ChestType ChestType { get; }

        protected abstract void InternalSetup(TChestData chestData);
        protected abstract void TryClaimChest();
        protected abstract void OnReprocessChests(GameServerComms.Response<ReprocessChestsResponse> response);

        private void Awake()
        {
            // Cached once here, because every state method reads Button.
            Button = GetComponent<Button>();
        }

        private void OnDestroy()
        {
            if (Timer != null)
                Timer.Dispose();

            InternalOnDestroy();
        }

        protected abstract void InternalOnDestroy();

        /// <summary>
        /// If Setup ran while the object was inactive, it skipped the call-to-action, so it is
        /// applied here once the button is enabled.
        /// </summary>
        private void OnEnable()
        {
            SetCallToActionVisible(IsAvailableForClaim);

            OnEnableInternal();
        }

        protected virtual void OnEnableInternal()
        {
        }

        public void SetVisibility(bool isActive)
        {
            gameObject.SetActive(isActive);
        }

        /// <summary>
        /// InternalSetup must run first, because IsAvailableForClaim and the SetupCallToAction
        /// overrides read the subclass fields it fills.
        /// </summary>
        public void Setup(TChestData baseChestData)
        {
            if (baseChestData == null)
            {
                Debug.LogError("Base chest data null, BaseDailyChestButton");
                return;
            }

            BaseChestData = baseChestData;
            TimeUntilNextChest = baseChestData.NextChest;

            InternalSetup(BaseChestData);
            SetupCallToAction();
            
            if (gameObject.activeInHierarchy)
                SetCallToActionVisible(IsAvailableForClaim);

            // Claimability wins over the timer. For example, one free chest with NextChest 3600 is
            // Available, zero chests with NextChest 3600 counts down from 3600, and zero chests
            // with NextChest 0 or less goes to NeedMorePoints.
            if (IsAvailableForClaim)
            {
                SetChestButtonState(DailyChestStateType.Available);
            }
            else if (TimeUntilNextChest > 0)
            {
                SetChestButtonState(DailyChestStateType.TimerRefresh, TimeUntilNextChest);
            }
            else
            {
                SetChestButtonState(DailyChestStateType.NeedMorePoints);
            }
        }

        private void SetChestButtonState(DailyChestStateType dailyChestStateType, int timeUntilNextDailyChest = 0)
        {
            // Stored before the state method and PostButtonStateChanged run, so overrides and the
            // notification events read the new state.
            DailyChestStateType = dailyChestStateType;

            switch (dailyChestStateType)
            {
                case DailyChestStateType.Available:
                    SetAvailableState();
                    break;
                case DailyChestStateType.NeedMorePoints:
                    SetNeedMorePointsState();
                    break;
                case DailyChestStateType.TimerRefresh:
                    SetTimerRefreshState(timeUntilNextDailyChest);
                    break;
                default:
                    // Any enum value outside the three handled states throws here, and no visuals
                    // are updated for it.
                    throw new ArgumentOutOfRangeException("dailyChestStateType", dailyChestStateType, null);
            }

            PostButtonStateChanged();
        }

        protected virtual void SetAvailableState()
        {
            Button.interactable = true;
            _buttonText.text = _chestAvailableText;
            SetTextsVisibility(false);
        }

        protected virtual void SetNeedMorePointsState()
        {
            Button.interactable = false;
            _buttonText.text = _chestNotAvailableText;
            SetTextsVisibility(false);
        }

        protected virtual void SetTimerRefreshState(int timeUntilNextDailyChest)
        {
            Button.interactable = false;
            TimeUntilNextChest = timeUntilNextDailyChest;
            // Replaces the Timer reference with a new one that reports ticks to OnTimerTick and
            // completion to OnTimerCompleted. This runs before PostButtonStateChanged, so the
            // visual updates already see the running timer.
            Timer = new Timer(TimeUntilNextChest, OnTimerTick, true, OnTimerCompleted);
            SetTextsVisibility(true);
        }

        protected virtual void SetupCallToAction()
        {
            _ChestCallToActionView.Setup(ChestType, false);
        }

        protected void SetTextsVisibility(bool timerOn)
        {
            // Without a separate timer text, the button text stays visible, and OnTimerTick writes
            // the pending text and the countdown into it together.
            if (_timerText == null)
                return;

            _buttonText.enabled = !timerOn;
            _timerPrefixText.enabled = timerOn;
            _timerText.enabled = timerOn;
        }

        private void OnTimerTick(int remainingTime)
        {
            if (!IsTimerRunning)
                return;

            var timeUntilNextChestFormatted = TimeSpanUtil.GetLetterFormattedTime(TimeSpanUtil.AsTimeSpanFromSeconds(remainingTime));

            if (_timerText != null)
            {
                _timerPrefixText.text = _chestPendingText;
                _timerText.text = timeUntilNextChestFormatted;
                return;
            }

            var buttonText = string.Format("{0} {1}", _chestPendingText, timeUntilNextChestFormatted);
            _buttonText.text = buttonText;
        }

        /// <summary>
        /// Clearing Timer first makes IsTimerRunning false. The button becomes claimable at once,
        /// and the server reply then resets it through Setup, which may choose a different state.
        /// </summary>
        private void OnTimerCompleted()
        {
            Timer = null;
            SetChestButtonState(DailyChestStateType.Available);
            MetaServerWrapper.ReprocessChests(OnReprocessChests);
        }

        private void SetCallToActionVisible(bool isVisible)
        {
            // If the outline is missing, the error is logged and the call-to-action animation is
            // left unchanged as well.
            if (_outline == null)
            {
                Debug.LogErrorFormat("Missing reference to 'outline' on {0}", GetType());
                return;
            }

            if (!isVisible)
            {
                _ChestCallToActionView.SetActive(false);
                _outline.enabled = false;
                return;
            }

            _outline.enabled = true;
            _ChestCallToActionView.SetActive(true);
        }

        protected virtual void UpdateVisuals()
        {
            UpdateChestsImages();
            UpdateBackgroundSprite();
        }

        protected virtual void UpdateChestsImages()
        {
            // Chooses the tint from claimability, not from the stored state.
            ChestImage.color = !IsAvailableForClaim ? _chestUnavailableColor : _chestAvailableColor;
        }

        private void UpdateBackgroundSprite()
        {
            _backgroundImage.sprite = !IsAvailableForClaim ? _chestUnvailableBackgroundSprite : _chestAvailableBackgroundSprite;
        }

        protected virtual void PostButtonStateChanged()
        {
            UpdateVisuals();
        }

        /// <summary>
        /// Public entry point. Each subclass checks the state and the pending-request flag before
        /// it sends anything.
        /// </summary>
        public void Clicked()
        {
            TryClaimChest();
        }
    }
}
