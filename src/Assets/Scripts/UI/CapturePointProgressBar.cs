/*
 * Presents a capture point's progress as a UI bar that tracks a world object: Value reads and
 * writes the fill image's fillAmount directly, IsContested passes a flag to the contesting
 * animator, and SetFollowTarget hands a transform to the CanvasFollowWorldObject, which does the
 * positioning.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    public class CapturePointProgressBar : MonoBehaviour
    {
        #region Public properties
        public float Value
        {
            get => _progressBarFillImage.fillAmount;
            // Unity clamps fillAmount to the 0 to 1 range, so a value outside it reads back
            // clamped.
            set => _progressBarFillImage.fillAmount = value;
        }

        public bool IsContested
        {
            // Write-only: the contested state lives only in the animator parameter, not on this
            // component.
            set => _contestedVisualAnimator.TrySetBool(AnimatorConsts.AnimatorParameterName.ArmyOccupying, value);
        }
        #endregion

        #region Private properties
        [SerializeField]
        [Tooltip("The progress bar fill image")]
        private Image _progressBarFillImage;

        [Tooltip("The animator controlling the contesting graphic")]
        [SerializeField]
        private Animator _contestedVisualAnimator;
        #endregion

        #region Private properties
        [SerializeField]
        [Tooltip("The follow world object component")]
        private CanvasFollowWorldObject _canvasFollowWorldObject;
        #endregion

        #region Public methods
        public void SetFollowTarget(Transform followTarget)
        {
            _canvasFollowWorldObject.Follow(followTarget);
        }
        #endregion
    }
}
