/*
 * Shows a fading range marker for an ability, either a radial slice with optional edge borders or
 * a rectangle. A Bind method parents the indicator to its owner, scales it by range and subscribes
 * to the ability's Activated and Deactivated events. It also collects the images in use, recording
 * each one's alpha and making it transparent. Those events, or SetForcefullyActivateState, then
 * call SetActive, which tweens each visible image between zero and its recorded alpha. While the
 * indicator is forced on, ability events are ignored.
 */
using Assets.Scripts.Abilities;
using Assets.Scripts.Utils;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Player
{
    public class RangeIndicator : MonoBehaviour
    {
        [SerializeField, Tooltip("The fill (radial slice) image component")]
        private Image _fillImage;

        [SerializeField, Tooltip("The left border image's transform")]
        private Transform _leftBorder;

        [SerializeField, Tooltip("The right border image's transform")]
        private Transform _rightBorder;

        [Tooltip("The background image's transform")]
        [SerializeField] private Transform _circleImage;

        [Tooltip("Rectangle abilities transform")]
        [SerializeField] private RectTransform _rectangleImage;

        // This is due to the origin of the anchor on the nose of the character
        private const float Y_POSITION_OFFSET = .22f;

        private float[] _originalAlpha;
        private List<Image> _images;
        private bool _isActive;
        private bool _isForcefullyActivated;

        public void BindToAbilityRectangle(BaseAbility baseAbility, Transform owner, float range, float width, float castDistance = 0)
        {
            // base setting
            BaseAbilityBind(baseAbility, range, owner, castDistance);

            // set the size of the rectangle to the range and width
            Vector2 sizeDelta = _rectangleImage.sizeDelta;
            // Only the rectangle's width is multiplied by the width argument. The whole indicator
            // is also scaled uniformly by range in BaseAbilityBind.
            sizeDelta.x *= width;
            _rectangleImage.sizeDelta = sizeDelta;

            _rectangleImage.gameObject.SetActive(true);

            // Hide what we don't need
            _leftBorder.gameObject.SetActive(false);
            _rightBorder.gameObject.SetActive(false);
            _fillImage.gameObject.SetActive(false);
            _circleImage.gameObject.SetActive(false);

            // Put all of the images in a list
            _images = new List<Image>
                {
                _rectangleImage.GetComponent<Image>(),
            };

            // Alphas are stored by index, matching _images, so SetActive can fade each image back
            // to its authored value.
            _originalAlpha = new float[_images.Count];
            for (int i = 0; i < _images.Count; i++)
            {
                if (_images[i] == null)
                {
                    Debug.LogError("Missing image in Range Indicator prefab");
                }

                _originalAlpha[i] = _images[i].color.a;

                // Set them to be transparent
                Color color = _images[i].color;
                color.a = 0;
                _images[i].color = color;
            }
        }

        /// <summary>
        /// Sets up this effect.
        ///
        /// Note: this method is not meant to be called by the server
        /// </summary>
        public void BindToAbility(BaseAbility baseAbility, float range, Transform owner, float angle = 360, float castDistance = 0)
        {
            BaseAbilityBind(baseAbility, range, owner, castDistance);

            // A full circle shows no edge borders; any smaller angle shows both.
            bool isAngleRestricted = angle < 360;
            _fillImage.fillAmount = angle / 360;
            // An angle of 90 gives fillAmount 0.25, turns the whole indicator by -45 degrees and
            // turns the right border by -90 degrees.
            transform.localRotation = Quaternion.Euler(90, -angle / 2, 0);
            _rightBorder.localRotation = Quaternion.Euler(0, 0, -angle);
            _leftBorder.gameObject.SetActive(isAngleRestricted);
            _rightBorder.gameObject.SetActive(isAngleRestricted);
            _rectangleImage.gameObject.SetActive(false);

            // Put all of the images in a list
            _images = new List<Image>
                {
                _fillImage,
                _leftBorder.GetComponent<Image>(),
                _rightBorder.GetComponent<Image>(),
                _circleImage.GetComponent<Image>(),
            };

            _originalAlpha = new float[_images.Count];
            for (int i = 0; i < _images.Count; i++)
            {
                if (_images[i] == null)
                {
                    Debug.LogError("Missing image in Range Indicator prefab");
                }

                _originalAlpha[i] = _images[i].color.a;

                // Set them to be transparent
                Color color = _images[i].color;
                color.a = 0;
                _images[i].color = color;
            }
        }

        private void BaseAbilityBind(BaseAbility baseAbility, float range, Transform owner, float castDistance)
        {
            // Scales all three axes by range, so a range of 5 makes the prefab five times its
            // authored size.
            transform.localScale = new Vector3(range, range, range);
            transform.SetParent(owner);
            // castDistance moves the indicator forward along the owner's local z axis.
            transform.localPosition = new Vector3(0, Y_POSITION_OFFSET, castDistance);

            baseAbility.Activated += OnAbilityActivated;
            baseAbility.Deactivated += OnAbilityDeactivated;

            baseAbility.BindToRangeIndicator(this);
        }

        public void SetForcefullyActivateState(bool isForcefullyActivated)
        {
            // Repeating the current value does nothing, so no fade is restarted.
            if (_isForcefullyActivated == isForcefullyActivated)
            {
                return;
            }

            // SetActive runs before the flag is stored. Turning the force off fades the images out
            // even while the ability is still active.
            SetActive(isForcefullyActivated);
            _isForcefullyActivated = isForcefullyActivated;
        }

        #region Event Callbacks

        private void OnAbilityActivated()
        {
            // The indicator is already visible, or the forced state controls it, so the event is
            // ignored.
            if (_isActive || _isForcefullyActivated)
            {
                return;
            }
            SetActive(true);
        }

        private void SetActive(bool isActive)
        {
            _isActive = isActive;
            // Cancels fades still running so an older fade cannot overwrite the new one.
            StopAllCoroutines();
            for (int i = 0; i < _images.Count; i++)
            {
                // Images hidden for this binding, such as the borders of a full circle, stay
                // transparent.
                if (!_images[i].gameObject.activeInHierarchy)
                {
                    continue;
                }

                if (isActive)
                {
                    StartCoroutine(SetIndicatorAlpha(_images[i], 0, _originalAlpha[i]));
                }
                else
                {
                    StartCoroutine(SetIndicatorAlpha(_images[i], _originalAlpha[i], 0));
                }
            }
        }

        private void OnAbilityDeactivated()
        {
            // Fades out only when the ability itself made the indicator visible; a forced state
            // keeps it shown.
            if (!_isActive || _isForcefullyActivated)
            {
                return;
            }
            SetActive(false);
        }

        #endregion

        private IEnumerator SetIndicatorAlpha(Image image, float from, float to)
        {
            // Sets the start alpha first, so the fade begins from a known value rather than
            // wherever a cancelled fade stopped.
            Color color = image.color;
            color.a = from;
            image.color = color;

            // The tween runs for half a second and writes each step's alpha back through the
            // captured colour copy.
            yield return FastTween.Tween(from, to, .5f, delegate (float f) {
                color.a = f;
                image.color = color;
            });
        }
    }
}
