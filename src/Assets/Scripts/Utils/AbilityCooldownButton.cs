/*
 * Drives one on-screen ability button, binding it to an ability and its cooldown and reflecting
 * their state every frame through fill amounts, a countdown number, colours, alpha and pressed
 * visuals. BindToAbility has to run before anything else: it subscribes to the cooldown's Ready
 * and Activated events and to the ability's blocked-state event, and it picks a display type that
 * decides how Update and SetFill turn capacity, cooldown or press state into the button and frame
 * fills. Clicked and Released switch the pressed visuals and expose IsClicked, which is set only
 * while the button is interactable and enabled. SetVisibility fades or recolours the button one
 * frame after the call, and Clear or OnDestroy drop the event subscriptions.
 */
using System;
using Assets.Scripts.Abilities;
using Assets.Scripts.Managers;
using Assets.Scripts.Weapons.Utils;
using MideRel.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Utils
{
    public class AbilityCooldownButton : MonoBehaviour
    {
        [SerializeField, Tooltip("The image representing the specific ability")]
        private Image _abilityImage;

        [SerializeField, Tooltip("The current count text for abilities that are capped by a max amount")]
        private Text _abilityNumberCurrent;

        [SerializeField, Tooltip("The max count text for abilities that are capped by a max amount")]
        private Text _abilityNumberMax;
        
        [SerializeField, Tooltip("The container holding the ability number")]
        private GameObject _abilityNumberContainer;
        
        [SerializeField, Tooltip("Countdown text displaying cooldown recharge time")]
        private Text _cooldownTimerText;
        
        [SerializeField, Tooltip("The button's click mask")]
        private Image _buttonClickMask;

        [SerializeField, Tooltip("The button container")]
        private GameObject _container;

        [SerializeField, Tooltip("Images that is fading in / out when button becomes non interactable")]
        private Image[] _fadeInOutImages;

        [SerializeField, Tooltip("Pressed button container")]
        private GameObject _pressedContainer;
        
        [SerializeField, Tooltip("Unpressed button container")] 
        private GameObject _unpressedContainer;
        
        [SerializeField, Tooltip("The frame image")] 
        private Image _frame;
        
        [SerializeField, Tooltip("Frame fill")] 
        private Image _frameFill;
        
        [SerializeField, Tooltip("The button fill")] 
        private Image _buttonFill;
        
        [SerializeField, Tooltip("The button index")] 
        private int _buttonIndex;

        [SerializeField, Tooltip("Cancel button container")]
        private GameObject _cancelContainer;

        [SerializeField, Tooltip("Tossable container")]
        private GameObject _tossableContainer;

        [SerializeField, Tooltip("Tossable image components")]
        private Image[] _tossableImages;

        [SerializeField, Tooltip("Cancel color")]
        private Color _cancelColor;

        [SerializeField, Tooltip("Blocked ability color")]
        private Color _blockedColor;

        [SerializeField, Tooltip("The blocked fill gameObject")]
        private GameObject _blockedFillGameObject;

        [SerializeField, Tooltip("The button's canvas group")] 
        private CanvasGroup _canvasGroup;

        /// <summary>
        /// Example: with the default 0.3, a 0.2 second cooldown is treated as instant, with no
        /// countdown and no radial cooldown fill, unless the ability has a capacity or is tappable.
        /// </summary>
        [SerializeField, Tooltip("The minimum cooldown that will display a with a radial fill. Lower values will use on/off state")] 
        [Range(0, 1)]
        private float _cooldownDisplayThreshold = 0.3f;

        /// <summary>
        /// Set from the ability's blocked-state event; while true, SetPressed does nothing.
        /// </summary>
        private bool _isBlocked;
        
        /// <summary>
        /// On mobile controls the pressed container's active state counts as the press; otherwise
        /// the mouse button whose number is _buttonIndex does. Only the Instant display type reads
        /// this.
        /// </summary>
        private bool IsButtonPressed => MonoSingleton<ControlManager>.instance.IsMobileControls ? 
            _pressedContainer.activeInHierarchy : 
            Input.GetMouseButton(_buttonIndex);

        public bool IsEnabled { get; private set; }
        
        private BaseAbility _ability;
        private Cooldown _cooldown;
        /// <summary>
        /// True when the bound cooldown lasts at least _cooldownDisplayThreshold; it gates the
        /// countdown text and the dimmed icon.
        /// </summary>
        private bool _shouldCountdown;
        private const float BLOCKED_ABILITY_ALPHA = 0.5f;
        private const float TRANSPARENT_ALPHA = 0.3f;
        private const float FULL_FILL = 1f;
        private const float EMPTY_FILL = 0f;
        private const float IPhoneXAbilityButtonXPositionOffset = -78f;
        /// <summary>
        /// Cleared by Activated and set again by SetButtonReady; Clicked reads it to decide whether
        /// a press counts.
        /// </summary>
        private bool _isInteractable = true;
        /// <summary>
        /// Last cooldown readiness seen by Update, so the ready and countdown handling runs only on
        /// frames where readiness changes.
        /// </summary>
        private float _previousReadiness;
        private AbilityCooldownButtonType _abilityCooldownButtonType = AbilityCooldownButtonType.Instant;
        
        private readonly static Vector3 _pressedScale = new Vector3(0.95f, 0.95f, 0.95f);
        private readonly static Vector3 _unpressedScale = Vector3Util.One;

        /// <summary>
        /// Recharge is for abilities with a maximum capacity, Tossable for ITappable abilities, and
        /// Cooldown or Instant for the rest, depending on _shouldCountdown.
        /// </summary>
        private enum AbilityCooldownButtonType
        {
            Recharge = 0,
            Cooldown = 1,
            Instant = 2,
            Tossable = 3,
        }

        private const Image.FillMethod CooldownFillMethod = Image.FillMethod.Radial360;

        /// <summary>
        /// Original colours of _fadeInOutImages, cached in Awake so the alpha can be restored after
        /// the button has been faded out.
        /// </summary>
        private Color[] _containedImageColors;
        /// <summary>
        /// Stored once so that repeated calls to HandleIPhoneX apply the offset to the original x
        /// and do not add it up.
        /// </summary>
        private float? _startPositionX = null;

        private void Awake()
        {
            IsEnabled = true;
            // The colour cache has one slot per fade image, index for index, and
            // InternalSetVisibility relies on that.
            _containedImageColors = new Color[_fadeInOutImages.Length];
            HandleIPhoneX();

            for (var i = 0; i < _fadeInOutImages.Length; i++)
            {
                ref var containedColor = ref _containedImageColors[i];
                containedColor = _fadeInOutImages[i].color;
            }
        }

        private void HandleIPhoneX()
        {
            // The offset is applied only when the button has a RectTransform and
            // DeviceUtil.IsPhoneX is true.
            if (!(transform is RectTransform rectTransform) || !DeviceUtil.IsPhoneX)
            {
                return;
            }

            if (_startPositionX == null)
            {
                _startPositionX = rectTransform.position.x;
            }

            // Example: a start x of 500 puts the button at 422.
            rectTransform.SetPositionX((float) _startPositionX + IPhoneXAbilityButtonXPositionOffset);
        }

        public Text AbilityNumberCurrent => _abilityNumberCurrent;
        public Text AbilityNumberMax => _abilityNumberMax;
        public GameObject AbilityNumberContainer => _abilityNumberContainer;
        public bool IsClicked { get; private set; }

        public void Clicked()
        {
            // The pressed visuals change even when the press is ignored; IsClicked is set only
            // when the button is interactable and enabled.
            SetPressed(true);
            if(!_isInteractable || !IsEnabled) { return; }
            IsClicked = true;
        }

        public void Released()
        {
            SetPressed(false);
            IsClicked = false;
        }

        private void OnDisable()
        {
            // Stops a press from staying registered while the button is disabled, because Released
            // may never come.
            IsClicked = false;
        }
        
        private void OnDestroy()
        {
            UnsubscribeFromEventListeners();
        }

        private void UnsubscribeFromEventListeners()
        {
            if(_ability != null)
            {
                _ability.AbilityActiveStateChanged -= OnAbilityActiveStateChanged;
            }
            
            if (_cooldown != null)
            {
                _cooldown.Ready -= CooldownOnReady;
                _cooldown.Activated -= Activated;
            }
        }
        
        private void SetPressed(bool isPressed)
        {
            if(_isBlocked) { return; }
            
            _container.transform.localScale = isPressed ?  _pressedScale : _unpressedScale;
            _pressedContainer.SetActive(isPressed);
            _unpressedContainer.SetActive(!isPressed);
        }

        public void BindToAbility(BaseAbility ability)
        {
            // A null ability hides the whole button's GameObject and stops there, so the old
            // subscriptions stay in place.
            if (ability == null)
            {
                _ability = null;
                gameObject.SetActive(false);
                return;
            }
            
            // Binding the same ability again is a no-op and does not reset the display.
            if (_ability == ability)
            {
                return;
            }

            UnsubscribeFromEventListeners();
            _ability = ability;
            _cooldown = ability.Cooldown;

            // Each handler is removed before it is added, so it is never subscribed twice to the
            // same cooldown.
            _cooldown.Ready -= CooldownOnReady;
            _cooldown.Ready += CooldownOnReady;

            _shouldCountdown = _cooldown.CooldownTime >= _cooldownDisplayThreshold;
            
            _cooldown.Activated -= Activated;
            _cooldown.Activated += Activated;

            _ability.AbilityActiveStateChanged -= OnAbilityActiveStateChanged;
            _ability.AbilityActiveStateChanged += OnAbilityActiveStateChanged;

            // A cooldown that is already running is shown as activated; otherwise the button is
            // forced into the ready state, including for abilities without a countdown.
            if (_cooldown.CurrentCooldown > 0)
            {
                Activated();
            }
            else
            {
                SetButtonReady(true);
            }

            // The type is chosen after the initial state calls above; the SetFill below then runs
            // with the new type, and Update overwrites the fill every frame after that.
            if (_ability.MaximumCapacity > 0)
            {
                _abilityCooldownButtonType = AbilityCooldownButtonType.Recharge;
            }
            else if (ability is ITappable)
            {
                _abilityCooldownButtonType = AbilityCooldownButtonType.Tossable;
            }
            else
            {
                _abilityCooldownButtonType = _shouldCountdown ? AbilityCooldownButtonType.Cooldown : AbilityCooldownButtonType.Instant;
            }
            
            _tossableContainer.SetActive(_abilityCooldownButtonType == AbilityCooldownButtonType.Tossable);
            SetFill(FULL_FILL);

            _frameFill.fillMethod = CooldownFillMethod;
            // The radial fill of button index 2 starts at the bottom; every other index starts at
            // the top.
            _frameFill.fillOrigin = _buttonIndex == 2 ? (int)Image.Origin360.Bottom : (int)Image.Origin360.Top;
            
            SetButtonImage();
        }

        /// <summary>
        /// isAbilityActivationBlocked true dims the canvas to 0.5 alpha, tints the icon and frame,
        /// hides both fills and the pressed and unpressed containers, and shows the blocked fill
        /// instead; false reverses all of it.
        /// </summary>
        private void OnAbilityActiveStateChanged(bool isAbilityActivationBlocked)
        {
            _isBlocked = isAbilityActivationBlocked;
            var color = _isBlocked ? _blockedColor : Color.white;
            _canvasGroup.alpha = _isBlocked ? BLOCKED_ABILITY_ALPHA : FULL_FILL;
            _frameFill.gameObject.SetActive(!_isBlocked);
            _buttonFill.gameObject.SetActive(!_isBlocked);
            _blockedFillGameObject.SetActive(_isBlocked);
            _abilityImage.color = color;
            _frame.color = color;
            _pressedContainer.SetActive(!_isBlocked);
            _unpressedContainer.SetActive(!_isBlocked);
            
            if (_abilityCooldownButtonType == AbilityCooldownButtonType.Tossable)
            {
                _tossableContainer.SetActive(!_isBlocked);
            }
        }

        public void Clear()
        {
            SetActive(false);
            UnsubscribeFromEventListeners();
            _ability = null;
            if (_cooldown != null)
            {
                _cooldown.Activated -= Activated;
                _cooldown.Ready -= CooldownOnReady;
            }
            _cooldown = null;
            _shouldCountdown = false;
            _abilityImage.sprite = null;
        }

        private void Activated()
        {
            // Only countdown abilities get the visible cooldown treatment: timer text, an icon at
            // 0.33 alpha and an emptied fill.
            _isInteractable = false;
            if (_shouldCountdown)
            {
                _cooldownTimerText.enabled = true;
                _abilityImage.color = new Color(FULL_FILL, FULL_FILL, FULL_FILL, 0.33f);
                SetFill(EMPTY_FILL);
            }
        }

        private void SetButtonImage()
        {
            ArmorySpriteManager.GetAbilityButtonImage(_ability.Type)
                .Done(abilityIconSprite =>
                {
                    if (abilityIconSprite == null)
                    {
                        return;
                    }

                    _abilityImage.sprite = abilityIconSprite;
                });
        }

        private void CooldownOnReady()
        {
            SetButtonReady(false);
        }

        private void SetButtonReady(bool isFirstTime)
        {
            // On the first call from BindToAbility the ready visuals are restored even for
            // abilities without a countdown, so a button left dimmed by an earlier binding is
            // reset; later Ready events restore them only for countdown abilities.
            if (_shouldCountdown || isFirstTime)
            {
                _cooldownTimerText.enabled = false;
                _abilityImage.color = Color.white;
                if (isFirstTime)
                {
                    SetFill(FULL_FILL);
                }
            }
            _isInteractable = true;
        }

        private void SetFill(float fillAmount)
        {
            // The frame fill always takes fillAmount. The button fill follows it for Recharge, is
            // full for Cooldown and Tossable while any amount remains and empty at 0, and stays
            // empty for Instant.
            var buttonFillAmount = EMPTY_FILL;
            
            switch (_abilityCooldownButtonType)
            {
                case AbilityCooldownButtonType.Recharge:
                    buttonFillAmount = fillAmount;
                    break;
                case AbilityCooldownButtonType.Cooldown:
                case AbilityCooldownButtonType.Tossable:
                    buttonFillAmount = fillAmount > 0 ? FULL_FILL : EMPTY_FILL;
                    break;
                case AbilityCooldownButtonType.Instant:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();                
            }

            _buttonFill.fillAmount = buttonFillAmount;
            _frameFill.fillAmount = fillAmount;
        }

        private void Update()
        {
            if (_ability == null)
            {
                return;
            }
            
            float fillAmount;
            
            switch (_abilityCooldownButtonType)
            {
                case AbilityCooldownButtonType.Recharge:
                    // Remaining fraction of capacity that is used up; for example, current 1 of
                    // max 4 gives 0.75 if the division keeps fractions.
                    fillAmount = FULL_FILL - (_ability.CurrentCapacity / _ability.MaximumCapacity);
                    break;
                case AbilityCooldownButtonType.Cooldown:
                case AbilityCooldownButtonType.Tossable:
                    // Example: 1.5 seconds left of a 3 second cooldown gives a fill of 0.5, which
                    // drains to 0 as the cooldown ends.
                    fillAmount = _cooldown.CurrentCooldown / _cooldown.CooldownTime;
                    break;
                case AbilityCooldownButtonType.Instant:
                    fillAmount = IsButtonPressed ? FULL_FILL : EMPTY_FILL;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            SetFill(fillAmount);

            // The ready and countdown handling below runs only when readiness has changed since
            // the last frame.
            if (_cooldown == null || _cooldown.Readiness.Equals(_previousReadiness))
               return;

            _previousReadiness = _cooldown.Readiness;

            if (_cooldown.Readiness >= FULL_FILL)
            {
                CooldownOnReady();
            }
            else if (_shouldCountdown)
            {
                _cooldownTimerText.enabled = true;
                // Rounds up, so 2.3 seconds left shows as 3 and the number reaches 0 only when the
                // cooldown is done.
                _cooldownTimerText.text =  Mathf.CeilToInt(_cooldown.CurrentCooldown).ToString();
            }
        }

        public bool IsReady => _cooldown.IsReady;

        public void SetVisibility(bool isVisible)
        {
            // The change is applied by a coroutine, one frame after this call.
            StartCoroutine(InternalSetVisibility(isVisible));
        }
        
        private System.Collections.IEnumerator InternalSetVisibility(bool isVisible)
        {
            yield return null;
            
            // A call that matches the current state does nothing, so repeated calls with the same
            // value are cheap.
            if (IsEnabled == isVisible)
            {
                yield break;
            }
            
            IsEnabled = isVisible;
            if (_abilityCooldownButtonType == AbilityCooldownButtonType.Tossable)
            {
                // Tossable buttons show the cancel container and tint their tossable images with
                // the cancel colour while hidden, rather than fading.
                _cancelContainer.SetActive(!isVisible);
                for (var i = 0; i < _tossableImages.Length; i++)
                {
                    var tossableImagesToColor = !isVisible ? _cancelColor : Color.white;
                    _tossableImages[i].color = tossableImagesToColor;
                }
            }
            else
            {
                for (var i = 0; i < _fadeInOutImages.Length; i++)
                {
                    var containedImage = _fadeInOutImages[i];
                    var containedImageColor = containedImage.color;
                    // Hidden images drop to 0.3 alpha and visible ones get back the alpha cached
                    // in Awake; their RGB is kept as it is.
                    containedImageColor.a = !isVisible ? TRANSPARENT_ALPHA : _containedImageColors[i].a;
                    _fadeInOutImages[i].color = containedImageColor;
                }
            }
        }

        public void SetActive(bool isActive)
        {
            // The container is shown only when activation is requested and an ability is bound;
            // Released then resets the pressed visuals and IsClicked.
            _container.SetActive(isActive && _ability);
            Released();
        }
    }
}
