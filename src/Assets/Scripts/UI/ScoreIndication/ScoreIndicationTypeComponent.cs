/*
 * Shows one combo counter on screen. A combo of zero hides its container, and any other value is
 * written to the text and can play the display animation. Kill and destroy counters carry a
 * prefix; the score counter shows the bare number.
 */
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.ScoreIndication
{
#pragma warning disable
    public class ScoreIndicationTypeComponent : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("The type of this score indication view")]
        private ScoreIndicationType _scoreIndicationType;

        [SerializeField]
        [Tooltip("The score display animator")]
        private Animator _scoreDisplayAnimator;

        [SerializeField]
        [Tooltip("The text displaying the current combo score")]
        private Text _currentComboScoreText;

        [SerializeField]
        [Tooltip("The combo kill container")]
        private GameObject _comboContainer;

        [Tooltip("The prefix for combo counters")]
        [SerializeField]
        private string _comboCountPrefix = "x";

        public void Setup()
        {
            // Starts with the counter hidden and nothing played.
            UpdateScoreDisplay(0, false);
        }

        public void UpdateScoreDisplay(int comboScore, bool doAnimation)
        {
            bool hasCombo = comboScore != 0;
            
            _comboContainer.SetActive(hasCombo);

            if (!hasCombo)
            {
                // Early out if there is no combo
                return;
            }

            // With the default prefix, a kill combo of 3 reads "x3", while a score combo of 40
            // reads "40".
            _currentComboScoreText.text = ((this._scoreIndicationType != ScoreIndicationType.Score) ? this._comboCountPrefix : string.Empty) + comboScore;

            if (!doAnimation)
            {
                return;
            }

            // The trigger is set only on animated updates, so Setup and silent refreshes change
            // the text without playing.
            _scoreDisplayAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Play);
        }
    }
}
