/*
 * Shows the end-of-round leaderboards, the local player's statistics and the star result.
 * ApplyLeaderboards must run first: it decides victory or defeat from the winner type and the
 * player's side, fills the army and monster leaderboard slots, and stores the four statistics that
 * later calls read. ApplyStars uses the stored outcome to pick a star animation trigger.
 * RunStatistics counts the stored numbers up on screen, while SetStatistics writes them at once.
 * The fade coroutines change the alpha of the four statistic canvas groups; each one keeps a
 * handle so its Stop method can jump straight to the final state.
 */
using System;
using System.Collections;

using Assets.Scripts.UI.RoundEnd;
using Assets.Scripts.Utils;

using TMPro;

using UnityEngine;

namespace Assets.Scripts.UI.ScoreScreen
{
	/// <summary>
	/// Score screen leaderboards view.
	/// </summary>
	public class ScoreScreenLeaderboardsView : MonoBehaviour
	{
		[Tooltip("Defeated Text")]
		[SerializeField]
		private GameObject _defeatedTextObject;

		[SerializeField]
		[Tooltip("Victory Text")]
		private GameObject _victoryTextObject;

		[SerializeField]
		[Tooltip("Star objects")]
		private GameObject[] _stars;

		[SerializeField]
		[Tooltip("Array of leaderboard items displays army top")]
		private ScoreScreenLeaderboardsItemView[] _armyLeaderboards;

		[Tooltip("Array of leaderboard items displays monsters top")]
		[SerializeField]
		private ScoreScreenLeaderboardsItemView[] _monsterLeaderboards;

		[SerializeField]
		[Tooltip("Text displays amount of damage done by local player during round")]
		private TextMeshProUGUI _damageDoneText;

		[SerializeField]
		[Tooltip("Text displays how many times local player died during last round")]
		private TextMeshProUGUI _deathsText;

		[SerializeField]
		[Tooltip("Text displays amount of damage absorbed by local player")]
		private TextMeshProUGUI _damageAbsorbedText;

		[Tooltip("Text displays stun/freeze time")]
		[SerializeField]
		private TextMeshProUGUI _stunTimeText;

		[SerializeField]
		[Tooltip("Text displays local player's position")]
		private TextMeshProUGUI _localPlayerPositionText;

		[SerializeField]
		[Tooltip("Text displays local player position's suffix")]
		private TextMeshProUGUI _localPlayerPositionSufix;

		[SerializeField]
		[Tooltip("Canvas group of damage done elements")]
		private CanvasGroup _damageDoneContainer;

		[Tooltip("Canvas group of deaths elements")]
		[SerializeField]
		private CanvasGroup _deathsContainer;

		[SerializeField]
		[Tooltip("Canvas group of damage obsorbed elements")]
		private CanvasGroup _damageAbsorbedCanvasGroup;

		[SerializeField]
		[Tooltip("Canvas group of Freeze/Stun elements")]
		private CanvasGroup _freezeStunCanvasGroup;

		[Tooltip("Stars animator")]
		[SerializeField]
		private Animator _starsAnimator;

		/// <summary>
		/// Copied from the model by ApplyLeaderboards and set back to zero by ResetState. They are
		/// shown only when RunStatistics or SetStatistics runs, and the absorbed and freeze values
		/// also decide the fade-in target alphas.
		/// </summary>
		private int _damageDone;
		private int _deaths;
		private int _damageAbsorbed;
		private int _freezeTime;

		/// <summary>
		/// A handle is non-null only while its fade runs. The completion callback or the matching
		/// Stop method clears it, and the Stop methods return early when it is null.
		/// </summary>
		private Coroutine _statisticsFadeInCoroutine;
		private Coroutine _statisticsFadeOutCoroutine;

		/// <summary>
		/// Null until ApplyLeaderboards first runs, and ApplyStars does nothing while it is null.
		/// ResetState leaves it alone, so after a reset it still holds the previous round's
		/// outcome.
		/// </summary>
		private bool? _isVictory;

		/// <summary>
		/// Used by ApplyStars to choose between the monster and army defeat variants of the one-
		/// and two-star animations.
		/// </summary>
		private bool _localPlayerWasMonster;  
		
		/// <summary>
		/// Duration in seconds of every count-up in RunStatistics.
		/// </summary>
		private float RUN_TEXT_TIME = 1.5f;

		public void Close()
		{
			// Hides the statistics by setting their alpha to zero and turning off the star
			// objects.
			ResetStatisticsAlpha();
		}

		/// <summary>
		/// Initialize the view.
		/// </summary>
		public void Initialize()
		{
			ResetStatisticsAlpha();
		}

		/// <summary>
		/// Resets state to default state.
		/// </summary>
		public void ResetState()
		{
			// Zeroing these also makes the next fade-in use the dimmed 0.5 target for absorbed
			// damage and freeze time, unless new values arrive first.
			_damageDone = 0;
			_deaths = 0;
			_damageAbsorbed = 0;
			_freezeTime = 0;
			
			ResetStatisticsAlpha();
		}

		/// <summary>
		/// Applies the leaderboards.
		/// </summary>
		/// <param name="leaderboardsModel">Leaderboards model.</param>
		public void ApplyLeaderboards(ScoreScreenLeaderboardsModel leaderboardsModel)
		{
			// Local player wasn't monster and army were winners or local player was monster and monster were winners
			_isVictory = 
				(leaderboardsModel.WinnerType == RoundWinnerType.Monster &&
				leaderboardsModel.LocalPlayerWasMonster) || 
				(leaderboardsModel.WinnerType == RoundWinnerType.Army &&
				!leaderboardsModel.LocalPlayerWasMonster);
			// Stored separately from _isVictory because a defeat on either side gives the same
			// false value.
			_localPlayerWasMonster = leaderboardsModel.LocalPlayerWasMonster;
			ApplyArmyLeaderboards(leaderboardsModel.ArmyLeaderboards);
			ApplyMonstersLeaderboards(leaderboardsModel.MonstersLeaderboards);
			// The position text is set up here, before the statistics are stored, and it does not
			// depend on them.
			SetNotPrizedPositionText(leaderboardsModel.LocalPlayerNotInPrizedArmyList, leaderboardsModel.LocalPlayerPosition, leaderboardsModel.LocalPlayerWasMonster);
            // These values are only stored here; the texts change later, in RunStatistics or
            // SetStatistics.
            _damageDone = leaderboardsModel.DamageDone;
			_deaths = leaderboardsModel.Deaths;
			_damageAbsorbed = leaderboardsModel.DamageAbsorbed;
			_freezeTime = leaderboardsModel.FreezeTime;
		}

		/// <summary>
		/// Applies the stars.
		/// </summary>
		/// <param name="stars">Stars.</param>
		public void ApplyStars(int stars)
		{
			// Star animations come in victory and defeat variants, so nothing can be chosen until
			// the outcome is known.
			if (!_isVictory.HasValue)
			{
				Debug.LogError("Score screen leaderboards tried to apply stars animation but it is unknown if victory or defeat");
				return;
			}

			// Values outside 0 to 3 match no case, so no trigger is set. Three stars uses one
			// trigger for every outcome, and zero stars has no monster or army split.
			switch (stars)
			{
				case 3: // Victory 3 stars
					_starsAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ThreeStar);
					break;
				case 2:
					if (_isVictory == true) // Victory 2 star
					{
						_starsAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.TwoStarVictory);
					}					
					else if (_localPlayerWasMonster) // Monster defeat 2 star
					{
						_starsAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.TwoStarMonsterDefeat);
					}
					else // Army defeat 2 star
					{
						_starsAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.TwoStarArmyDefeat);
					}
					break;
				case 1:
					if (_isVictory == true) // Victory 1 star
					{
						_starsAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.OneStarVictory);
					}
					else if(_localPlayerWasMonster) // Monster defeat 1 Star
					{
						_starsAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.OneStarMonsterDefeat);
					}					
					else // Army defeat 1 star
					{
						_starsAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.OneStarArmyDefeat);
					}
					break;
				case 0:
					if (_isVictory == true)
					{
						_starsAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ZeroStarVictory);
					}
					else
					{
						_starsAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.ZeroStarDefeated);
					}
					break;
			}
		}

		/// <summary>
		/// Used on open, close, reset and when a fade-out is cut short. It puts all four groups at
		/// alpha 0 and hides every star object.
		/// </summary>
		private void ResetStatisticsAlpha()
		{
			_damageDoneContainer.alpha = 0;
			_deathsContainer.alpha = 0;
			_damageAbsorbedCanvasGroup.alpha = 0;
			_freezeStunCanvasGroup.alpha = 0;

			for (int i = 0; i < _stars.Length; i++)
			{
				_stars[i].SetActive(false);
			}
		}

		/// <summary>
		/// Run statistics animation.
		/// </summary>
        public void RunStatistics()
        {
            // The three integer counters run in parallel for RUN_TEXT_TIME seconds.
            TextExtensions.RunNumber(_damageDoneText, _damageDone, RUN_TEXT_TIME);
			TextExtensions.RunNumber(_deathsText, _deaths, RUN_TEXT_TIME);
            TextExtensions.RunNumber(_damageAbsorbedText, _damageAbsorbed, RUN_TEXT_TIME);

            // Freeze time is tweened in whole seconds and shown as minutes:seconds without zero
            // padding. For example, 75 becomes "1:15" and 65 becomes "1:5". TimeSpan.Minutes only
            // covers 0 to 59, so the hours are dropped.
            if (_freezeTime > 0)
            {
                StartCoroutine(FastTween.Tween(0, _freezeTime, RUN_TEXT_TIME, (int progress) =>
                {
                    TimeSpan time = TimeSpan.FromSeconds(progress);
                    _stunTimeText.text = string.Format("{0}:{1}", time.Minutes, time.Seconds);
                }));
            }
            else
            {
                // With no freeze time, a fixed text is written and no tween starts.
                _stunTimeText.text = "00:00";
            }
        }
        
		/// <summary>
        /// Sets the statistics.
        /// </summary>
		public void SetStatistics() 
        {
            // The final values are written immediately, in the same format RunStatistics ends on.
            _damageDoneText.text = _damageDone.ToString();
            _deathsText.text = _deaths.ToString();
            _damageAbsorbedText.text = _damageAbsorbed.ToString();

            TimeSpan time = TimeSpan.FromSeconds(_freezeTime);
            _stunTimeText.text = string.Format("{0}:{1}", time.Minutes, time.Seconds);
        }

		/// <summary>
		/// Fades in statistics.
		/// </summary>
		/// <param name="fedeInTime">Fede in time.</param>
		public void FadeInStatistics(float fedeInTime)
		{
			// The handle is kept so StopStatisticsFadeIn can cut the fade short. The callback
			// clears it when the fade finishes.
			_statisticsFadeInCoroutine = StartCoroutine(FadeInStatisticsInternal(fedeInTime, () => 
			{
				_statisticsFadeInCoroutine = null;
			}));
		}

		/// <summary>
		/// Stops statistics fade in.
		/// </summary>
		public void StopStatisticsFadeIn()
		{
			if (_statisticsFadeInCoroutine == null)
			{
				return;
			}

			StopCoroutine(_statisticsFadeInCoroutine);
			_statisticsFadeInCoroutine = null;

			// Jumps to the same alphas a finished fade-in reaches, so a fade that was cut short
			// looks complete.
			ShowStatisticsFadedIn();
		}

		/// <summary>
		/// Fades the out statistics.
		/// </summary>
		/// <param name="fadeOutDuration">Fade out duration.</param>
		public void FadeOutStatistics(float fadeOutDuration)
		{
			_statisticsFadeOutCoroutine = StartCoroutine(FadeOutStatisticsInternal(fadeOutDuration, () => 
			{
				_statisticsFadeOutCoroutine = null;
			}));
		}

		/// <summary>
		/// Stops statistics fade out.
		/// </summary>
		public void StopStatisticsFadeOut()
		{
			if (_statisticsFadeOutCoroutine == null)
			{
				return;
			}

			StopCoroutine(_statisticsFadeOutCoroutine);
			_statisticsFadeOutCoroutine = null;

			// A fade-out that was cut short ends at alpha 0, and the stars are hidden too.
			ResetStatisticsAlpha();
		}

		private IEnumerator FadeOutStatisticsInternal(float fadeOutDuration, Action callback = null)
		{
			float initialTime = Time.time;			
			// Initial time and current time are equal in this frame, so the factor starts at 0.
			float timeFactor = (Time.time - initialTime) / fadeOutDuration;
			// Absorbed damage and freeze may sit at 0.5 or 1, so their start alphas are captured.
			// Damage done and deaths always fade from 1.
			float damageAbsorbedStartAlpha = _damageAbsorbedCanvasGroup.alpha;
			float freezeTimeStartAlpha = _freezeStunCanvasGroup.alpha;

			do
			{
				// Mathf.Lerp clamps its factor to 0..1, so a last factor above 1 still gives 0.
				// For example, with a 2 s fade, after 1 s the factor is 0.5 and the alpha is 0.5.
				_damageDoneContainer.alpha = Mathf.Lerp(1, 0, timeFactor);
				_deathsContainer.alpha = Mathf.Lerp(1, 0, timeFactor);
				_damageAbsorbedCanvasGroup.alpha = Mathf.Lerp(damageAbsorbedStartAlpha, 0, timeFactor);
				_freezeStunCanvasGroup.alpha = Mathf.Lerp(freezeTimeStartAlpha, 0, timeFactor);

				timeFactor = (Time.time - initialTime) / fadeOutDuration;
				yield return null;
			}
			while (timeFactor <= 1);

			// Runs once the factor has passed 1; FadeOutStatistics uses it to clear its handle.
			callback.SafeInvoke();
		}

		private IEnumerator FadeInStatisticsInternal(float fadeInDuration, Action callback = null)
		{
			float initialTime = Time.time;
			float timeFactor = 0;
			// A zero statistic fades in only to half alpha, which leaves its group dimmed.
			float damageAbsorbedTargetAlpha = _damageAbsorbed > 0 ? 1 : 0.5f;
			float freezeTargetAlpha = _freezeTime > 0 ? 1 : 0.5f;

			do
			{
				_damageDoneContainer.alpha = Mathf.Lerp(0, 1, timeFactor);
				_deathsContainer.alpha = Mathf.Lerp(0, 1, timeFactor);
				_damageAbsorbedCanvasGroup.alpha = Mathf.Lerp(0, damageAbsorbedTargetAlpha, timeFactor);
				_freezeStunCanvasGroup.alpha = Mathf.Lerp(0, freezeTargetAlpha, timeFactor);
				// For example, with a 1 s fade, after 0.25 s the next frame writes alphas of 0.25,
				// or 0.125 for a group with a 0.5 target.
				timeFactor = (Time.time - initialTime) / fadeInDuration;

				yield return null;
			}
			while (timeFactor <= 1);

			callback.SafeInvoke();
		}

		/// <summary>
		/// Shows the statistics faded in
		/// </summary>
		public void ShowStatisticsFadedIn()
		{
			// Uses the same targets as FadeInStatisticsInternal, so stopping early and finishing
			// normally look the same.
			float damageAbsorbedAlpha = _damageAbsorbed > 0 ? 1 : 0.5f;
			float freezeAlpha = _freezeTime > 0 ? 1 : 0.5f;

			_damageDoneContainer.alpha = 1;
			_deathsContainer.alpha = 1;
			_damageAbsorbedCanvasGroup.alpha = damageAbsorbedAlpha;
			_freezeStunCanvasGroup.alpha = freezeAlpha;
		}

		private void SetNotPrizedPositionText(bool notInPrizedList, int playerPosition, bool wasMonster)
		{
			// The position is shown only for an army player who is outside the prized list;
			// monsters never see it.
			bool isShow = notInPrizedList && !wasMonster;
			_localPlayerPositionText.gameObject.SetActive(isShow);
			_localPlayerPositionSufix.gameObject.SetActive(isShow);
			_localPlayerPositionText.text = playerPosition.ToString();
			// Positions 2 and below get no suffix. For example, 5 becomes "5" with "th". The texts
			// are written even when hidden.
			_localPlayerPositionSufix.text = playerPosition <= 2 ? string.Empty : "th";
		}

		private void ApplyArmyLeaderboards(ScoreScreenLeaderboardsItemModel[] armyTop)
		{
			// The slot count, not the model array, drives the loop. With 5 slots and 3 entries,
			// slots 3 and 4 get null and extra entries are ignored. An empty array clears every
			// slot.
			for (int i = 0; i < _armyLeaderboards.Length; i++)
			{
				if (i > armyTop.Length - 1)
				{
					_armyLeaderboards[i].ApplyModel(null);
					continue;
				}

				_armyLeaderboards[i].ApplyModel(armyTop[i]);
			}
		}

		private void ApplyMonstersLeaderboards(ScoreScreenLeaderboardsItemModel[] monstrsTop)
		{
			// Same slot-filling rule as the army leaderboard.
			for (int i = 0; i < _monsterLeaderboards.Length; i++)
			{
				if (i > monstrsTop.Length - 1)
				{
					_monsterLeaderboards[i].ApplyModel(null);
					continue;
				}

				_monsterLeaderboards[i].ApplyModel(monstrsTop[i]);
			}
		}
	}
}
