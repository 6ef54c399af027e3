/*
 * Fills a score-screen popup from a RoundStatsData model in a single ApplyData call, which writes
 * position, rank and class labels, the play-time texts and fill bar, and switches between the win
 * and lose objects. A null model leaves every label as it was. The ordinal suffix after the
 * position comes from a small dictionary lookup, and IsVisible reports whether the popup's
 * GameObject is active in the scene hierarchy.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.UI.RoundEnd.New;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.ScoreScreen
{
    /// <summary>
    /// Score screen stats popup.
    /// </summary>
    public class ScoreScreenStatsPopup : MonoBehaviour
    {
        /// <summary>
        /// Each {0} placeholder is replaced with the matching class value from the model in
        /// ApplyData, so MyClass 7 renders "MY CLASS [7]".
        /// </summary>
        private const string MY_CLASS_STRING_FORMAT = "MY CLASS [{0}]";
        private const string AVG_TEAM_CLASS_STRING_FORMAT = "AVG. TEAM CLASS [{0}]";
        private const string AVG_ARMY_CLASS_STRING_FORMAT = "AVG. ARMY CLASS [{0}]";
        private const string AVG_MONSTER_CLASS_STRING_FORMAT = "AVG. MONSTER CLASS [{0}]";

        [SerializeField, Tooltip("Text displaying local player's position")]
        private TextMeshProUGUI _localPlayerPositionText;
        [SerializeField, Tooltip("Text displaying local player's position prefix (st, nd, rd...)")]
        private TextMeshProUGUI _localPlayerPositionPrefixText;
        [SerializeField, Tooltip("Text displaying local player's class")]
        private TextMeshProUGUI _myClassText;
        [SerializeField, Tooltip("Text displaying average team's class")]
        private TextMeshProUGUI _avgTeamClassText;
        [SerializeField, Tooltip("Text displaying average army class")]
        private TextMeshProUGUI _avgArmyClassText;
        [SerializeField, Tooltip("Text displaying average monsters' class")]
        private TextMeshProUGUI _avgMonsterClassText;
        [SerializeField, Tooltip("Text displaying time played ")]
        private TextMeshProUGUI _timePlayedRatioText;
        [SerializeField, Tooltip("Maximum play time text")]
        private TextMeshProUGUI _maxPlayTimeText;
        [SerializeField, Tooltip("Actual play time text")]
        private TextMeshProUGUI _actualPlayTimeText;
        [SerializeField, Tooltip("Image representing fillable bar of actual / maximum play time ")]
        private Image _actualPlayTimeBarImage;
        [SerializeField, Tooltip("Win text object")]
        private GameObject _winTextGameObject;
        [SerializeField, Tooltip("Loose text object")]
        private GameObject _looseTextGameObject;
        [SerializeField, Tooltip("First rank component")]
        private TextMeshProUGUI _averageRankText;
        [SerializeField, Tooltip("Second rank component")]
        private TextMeshProUGUI _teamRankText;

        /// <summary>
        /// Only positions 1 to 4 are keys, and GetPositionPrefix clamps larger positions to 4. So
        /// any position from 4 upwards gets "th", while 0 or a negative position finds no key.
        /// </summary>
        private IDictionary<int, string> _positionToSuffix = new Dictionary<int, string>()
        {
            [1] = "st",
            [2] = "nd",
            [3] = "rd",
            [4] = "th"
        };
        
        public event Action Shown;
        public event Action Closed;
        /// <summary>
        /// Applies the data.
        /// </summary>
        /// <param name="model">Model.</param>
        public void ApplyData(RoundStatsData model)
        {
            // Returning early keeps whatever texts, bar fill and win/lose state were shown before.
            if (model == null)
            {
                return;
            }
            
            this._localPlayerPositionText.text = model.LocalPlayerPosition.ToString();
            this._localPlayerPositionPrefixText.text = this.GetPositionPrefix(model.LocalPlayerPosition);

            this._averageRankText.text = model.AverageRank.ToString();
            this._teamRankText.text = model.TeamRank.ToString();

            this._myClassText.text = string.Format(MY_CLASS_STRING_FORMAT,model.MyClass);
            this._avgTeamClassText.text = string.Format(AVG_TEAM_CLASS_STRING_FORMAT, model.AverageTeamClass);
            this._avgArmyClassText.text = string.Format(AVG_ARMY_CLASS_STRING_FORMAT, model.AverageArmyClass);
            this._avgMonsterClassText.text = string.Format(AVG_MONSTER_CLASS_STRING_FORMAT, model.AverageMonsterClass);

            // RelativePlayTime is the fraction of the maximum that was played. For 0.75 with
            // MaximumPlayTimeSecs 600, the ratio reads "* 0.75", the maximum reads "/600", the
            // actual time reads "450" and the bar is three quarters filled.
            this._timePlayedRatioText.text = $"* {model.RelativePlayTime:n2}";
            this._maxPlayTimeText.text = $"/{model.MaximumPlayTimeSecs}";
            // The "N0" format rounds the product to a whole number and adds group separators, so
            // 1234.6 shows as "1,235" in cultures that use a comma separator.
            this._actualPlayTimeText.text = (model.RelativePlayTime * model.MaximumPlayTimeSecs).ToString("N0");
            this._actualPlayTimeBarImage.fillAmount = model.RelativePlayTime;
            // These two calls use opposite flags, so exactly one of the win and lose objects is
            // active after ApplyData.
            this._winTextGameObject.SetActive(model.IsLocalPlayerWin);
            this._looseTextGameObject.SetActive(!model.IsLocalPlayerWin);
        }

        private string GetPositionPrefix(int localPlayerPosition)
        {
            // When the clamped position is not a key, TryGetValue leaves prefix at its default
            // null, and that null becomes the suffix text.
            _positionToSuffix.TryGetValue(Mathf.Min(localPlayerPosition, 4),out string prefix);
            return prefix;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is visible.
        /// </summary>
        /// <value><c>true</c> if this instance is visible; otherwise, <c>false</c>.</value>
        public bool IsVisible
        {
            get
            {
                // This is false whenever this object or any of its parents is inactive, even if
                // the object's own active flag is set.
                return this.gameObject.activeInHierarchy;
            }
        }
    }
}
