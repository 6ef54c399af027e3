/*
 * Shows one ability attribute as a UI row with an icon, a name, the current value and the
 * next-upgrade delta. Bind attaches a SimpleAbilityAttribute and clears the texts, RefreshData
 * computes the values from an ArmoryItemData's level and id, and RunAttributeValueFromZero counts
 * the value text up from 0. GetMultiplier scales most types by 100; Cooldown is stored scaled but
 * divided by 100 wherever it is shown.
 */
using System;
using Assets.Abilities;
using Assets.Scripts.Abilities;
using Assets.Scripts.Abilities.Simple_Attributes;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Objects;
using Assets.Scripts.Types;
using Assets.Scripts.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Armory
{
    [RequireComponent(typeof(Animator))]
    public class ArmoryAbilityAttribute : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Count-up durations in seconds; the shorter one is used once SetAnimatorSpeed has been
        /// called.
        /// </summary>
        private const float RUNNING_NUMBER_TIME = 0.5f;
        private const float SPEED_UP_RUNNING_NUMBER_TIME = 0.2f;

        [Tooltip("The attribute type image component")]
        [SerializeField] private Image _attributeImage;

        [Tooltip("The progress bar text component")]
        [SerializeField] private TextMeshProUGUI _valueText;

        [Tooltip("The upgrade progress bar text component")]
        [SerializeField] private TextMeshProUGUI _upgradeValueText;


        [Tooltip("The name of the attribute")]
        [SerializeField] private TextMeshProUGUI _name;

        [Tooltip("The name of the attribute")]
        [SerializeField] private GameObject _atttributeData;

        private SimpleAttributeType _attributeType;
        private SimpleAbilityAttribute _attribute;

        private float _currentUpgradeValue;
        private float _currentValue;
        /// <summary>
        /// Set by SetAnimatorSpeed, including the call made by ResetAnimatorSpeed, and cleared only
        /// by Bind.
        /// </summary>
        private bool _animationSpeedUp;

        private Animator _animator;
        
        #endregion Fields

        #region Properties
        
        public float CurrentUpgradeValue
        {
            get { return _currentUpgradeValue; }
        }

        public float CurrentValue
        {
            get { return _currentValue; }
        }

        public SimpleAttributeType AttributeType
        {
            get { return _attributeType; }
        }


        #endregion Properties

        #region PublicMethods

        /// <summary>
        /// Must run before RefreshData, which returns early while no attribute is bound.
        /// </summary>
        public void Bind(SimpleAbilityAttribute attribute)
        {
            _animationSpeedUp = false;

            if (_name != null)
            {
                var attributeType = attribute.Type.ToString();
                _name.text = StringUtil.InsertCharacterBeforeCaps(attributeType, " ");
            }

            _attributeType = attribute.Type;
            _attribute = attribute;

            _valueText.text = "0";
            _upgradeValueText.text = string.Empty;

            SetIcon();
        }

        private void ResetAnimatorSpeed()
        {
            SetAnimatorSpeed(1);
        }

        public void SetAnimatorSpeed(float speed)
        {
            // Even a reset to speed 1 sets the flag, so the next count-up uses the shorter time
            // until Bind clears it.
            _animationSpeedUp = true;
            _animator.speed = speed;
        }

        public void RefreshData(ArmoryItemData abilityData, bool showUpgradeValueOverride = false, bool setTextValue = true)
        {
            if (_attribute == null)
            {
                return;
            }

            var multiplier = GetMultiplier();

            if (abilityData != null)
            {
                // Example: a Damage attribute whose Calculate result reads as 0.25 yields
                // _currentValue 25.
                _currentValue = float.Parse(_attribute.Calculate(abilityData.Level, abilityData.Id).ToString()) * multiplier;

                if (abilityData.HasEnoughItemsForUpgrade || showUpgradeValueOverride)
                {
                    SetUpgradeValue(abilityData.Level, abilityData.Id);
                }
                else
                {
                    _upgradeValueText.gameObject.SetActive(false);
                }
            }
            else
            {
                // Without item data the value is computed for level 1 with AbilityType.None, and
                // no upgrade text is shown.
                _currentValue = float.Parse(_attribute.Calculate(1, AbilityType.None).ToString()) * multiplier;

                _upgradeValueText.gameObject.SetActive(false);
            }

            if (setTextValue)
            {
                var valueToDivide = _currentValue;

                // Cooldown is divided back for the text, e.g. a calculated 1.5 is stored as 150
                // and written from 1.5.
                if (AttributeType == SimpleAttributeType.Cooldown)
                {
                    valueToDivide /= 100;
                }
                
                SetAttribteText(valueToDivide);
            }
        }

        /// <summary>
        /// The delta is the next level's scaled value minus the current one, e.g. Damage values of
        /// 0.2 at level 3 and 0.25 at level 4 give 20 and 25, shown as +5; a zero delta hides the
        /// text.
        /// </summary>
        private void SetUpgradeValue(int level, AbilityType id)
        {
            var upgradeLevel = level + 1;
            var upgradeValueString = _attribute.Calculate(upgradeLevel, id).ToString();
            var upgradeValue = float.Parse(upgradeValueString) * GetMultiplier();

            _currentUpgradeValue = upgradeValue - _currentValue;

            if (AttributeType == SimpleAttributeType.Cooldown)
            {
                _currentUpgradeValue /= 100;
            }

            var isvalid = _currentUpgradeValue != 0;

            if (isvalid)
            {
                // A plus sign is added only for a positive delta; a negative one carries its own
                // minus from ToString("0.###").
                _upgradeValueText.text = string.Format("{0}{1:N2}", _currentUpgradeValue > 0 ? "+" : string.Empty,
                    _currentUpgradeValue.ToString("0.###"));
            }

            _upgradeValueText.gameObject.SetActive(isvalid);
        }

        /// <summary>
        /// Attribute types with no case here throw ArgumentOutOfRangeException.
        /// </summary>
        private int GetMultiplier()
        {
            var multiplier = 1;

            switch (_attribute.Type)
            {
                case SimpleAttributeType.Damage:
                case SimpleAttributeType.Speed:
                case SimpleAttributeType.FireRate:
                case SimpleAttributeType.Power:
                case SimpleAttributeType.Cooldown:
                    multiplier = 100;
                    break;

                case SimpleAttributeType.Range:
                case SimpleAttributeType.Duration:
                case SimpleAttributeType.Amount:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
            return multiplier;
        }

        #endregion

        #region PrivateMethods
        private void SetIcon()
        {
            ArmorySpriteManager.GetAttributeImage(_attributeType)
                .Done(attributeImageSprite => { _attributeImage.sprite = attributeImageSprite; });
        }

        /// <summary>
        /// Runs the value text from 0 to the displayed value over 0.5 s, or over 0.2 s after a
        /// speed change.
        /// </summary>
        public void RunAttributeValueFromZero()
        {
            var numberTime = !_animationSpeedUp ? RUNNING_NUMBER_TIME : SPEED_UP_RUNNING_NUMBER_TIME;

            var targetValue = AttributeType == SimpleAttributeType.Cooldown ? _currentValue / 100 : _currentValue;

            StartCoroutine(FastTween.Tween(0, targetValue, numberTime, SetAttribteText, TweenEases.EaseType.linear, SetAttribteTextFinal, false));
        }

        /// <summary>
        /// Writes the final value with up to two decimals, so the last frame shows fractions that
        /// SetAttribteText may have cut off.
        /// </summary>
        private void SetAttribteTextFinal()
        {
            var finalValue = AttributeType == SimpleAttributeType.Cooldown ? _currentValue / 100 : _currentValue;
            _valueText.text = string.Format("{0:N2}", finalValue.ToString("0.##"));
        }

        private void SetAttribteText(float value)
        {
            // While the value is more than 1 below _currentValue, only its integer part is
            // written; e.g. against 25.5, a value of 10.7 shows 10 and a value of 24.8 shows 24.8.
            if (_currentValue - value > 1)
            {
                _valueText.text = string.Format("{0:N2}", ((int) value).ToString("0.##"));
            }
            else
            {
                _valueText.text = string.Format("{0:N2}", value.ToString("0.##"));
            }
        }

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }
        #endregion

        #region Cleanup
        /// <summary>
        /// Restores animator speed 1 and hides the icon, name and data objects; Bind does not
        /// re-enable them.
        /// </summary>
        public void Reset()
        {
            ResetAnimatorSpeed();

            _attributeImage.gameObject.SetActive(false);
            _name.gameObject.SetActive(false);
            _atttributeData.gameObject.SetActive(false);
        }
        
        #endregion
    }
}
