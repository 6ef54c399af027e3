/*
 * Tracks one combo counter, of the score, kill or destroy type passed to the constructor, and
 * drives a ScoreIndicationView with it. UpdateScore adds each non-zero gain to the running combo,
 * raises the combo level through the thresholds from SetComboData, and refreshes the view's
 * counter. A coroutine started on the view resets the combo once no gain has arrived within the
 * sliding window, then restarts itself. SetSlidingWindowDuration and SetComboData need to run
 * before InitializeScoreSlidingWindowTimer or UpdateScore, because the timer and the level math
 * read those fields.
 */
using UnityEngine;
using Assets.Scripts.Units;
using System.Collections;

namespace Assets.Scripts.UI.ScoreIndication
{
	public class ScoreIndicationTypeManager
	{
		private UnitType _unitType;
		private Assets.Scripts.UI.ScoreIndication.ScoreIndicationType _scoreIndicationType;

		/// <summary>
		/// Sum of all gains since the last reset; _currentScoreComboLevel counts how many
		/// thresholds that sum has passed, with 0 meaning none.
		/// </summary>
		private int _currentScoreCombo;
		private int _scoreGainedSinceLastUpdate;
		private float _lastGainedScoreTime;

		private int _currentScoreComboLevel;

		private Coroutine _slidingWindowCoroutine;
		private float _slidingWindowDuration;
		/// <summary>
		/// Built once in the constructor and yielded on every poll, so waiting allocates nothing
		/// per tick.
		/// </summary>
		private readonly WaitForSeconds _waitForSlidingWindowRefreshInterval;

		private int[] _scoreComboLevels;
		private string[] _scoreComboLevelTexts;

		private ScoreIndicationView _view;

		public float ComboProgress { get; private set; }

		public ScoreIndicationTypeManager(ScoreIndicationType scoreIndicationType, float slidingWindowRefreshInterval, ScoreIndicationView view)
		{
			_view = view;
			_scoreIndicationType = scoreIndicationType;
			_waitForSlidingWindowRefreshInterval = new WaitForSeconds(slidingWindowRefreshInterval);
		}

		public void SetSlidingWindowDuration(float slidingWindowDuration)
		{
			_slidingWindowDuration = slidingWindowDuration;
		}

		public void SetComboData(int[] comboLevels, string[] comboLevelTexts)
		{
			_scoreComboLevels = comboLevels;
			_scoreComboLevelTexts = comboLevelTexts;
		}

		public void InitializeScoreSlidingWindowTimer()
		{
			_lastGainedScoreTime = Time.time;
			_slidingWindowCoroutine = _view.StartCoroutine(SlidingWindowTimer());
		}

		private IEnumerator SlidingWindowTimer()
		{
			// The window is measured from the latest gain and checked only at refresh ticks. With
			// a duration of 3 and a last gain at 10.0, the reset comes on the first tick after
			// 13.0.
			while (Time.time - _lastGainedScoreTime <= _slidingWindowDuration)
			{
				yield return _waitForSlidingWindowRefreshInterval;
			}

			ResetScoreCombo();
			// Restarting records a fresh start time and stores the new coroutine, so
			// EndSlidingWindowTimer stops the one that is running now.
			InitializeScoreSlidingWindowTimer();
		}

		public void EndSlidingWindowTimer()
		{
			if (_slidingWindowCoroutine == null)
			{
				return;
			}

			_view.StopCoroutine(_slidingWindowCoroutine);
			ResetScoreCombo();
		}

		public void UpdateScore(int scoreGainedSinceLastUpdate)
		{
			// A zero gain returns before the timestamp is touched, so it does not extend the
			// window.
			if (scoreGainedSinceLastUpdate == 0)
			{
				return;
			}

			_scoreGainedSinceLastUpdate = scoreGainedSinceLastUpdate;
			_lastGainedScoreTime = Time.time;

			RefreshScoreComboLevel();
		}

		public void ResetScoreCombo()
		{
			// The combo-end announcement appears whenever a level was reached, whatever
			// AlwaysShowComboAnnouncement says.
			if (_currentScoreComboLevel > 0)
			{
				ShowComboAnnouncement();
			}

			_currentScoreCombo = 0;
			_currentScoreComboLevel = 0;
			_view.UpdateScoreDisplay(_scoreIndicationType, _currentScoreCombo, true);
		}

		private void ShowComboAnnouncement()
		{
			string comboLevelText = _scoreComboLevelTexts[_currentScoreComboLevel - 1] + " - " + _scoreComboLevels[_currentScoreComboLevel - 1];
			// The scale runs linearly from 1 at the first level to 1.5 at the last. With 3 levels,
			// level 2 gives 1 + (1/2)*0.5 = 1.25.
			float scale = 1 + ((_currentScoreComboLevel - 1f) / (_scoreComboLevels.Length - 1f)) * 0.5f;

			_view.AnimateComboAnnouncementDisplay(comboLevelText, scale);
			_view.PlayComboLevelUpSound();
		}

		private void RefreshScoreComboLevel()
		{
			if (_scoreGainedSinceLastUpdate == 0)
			{
				return;
			}

			_currentScoreCombo += _scoreGainedSinceLastUpdate;
			int scoreLevel = this.CalculateComboLevel(_scoreComboLevels, _currentScoreComboLevel, _currentScoreCombo);

			bool leveledUp = scoreLevel > _currentScoreComboLevel;
			if (leveledUp)
			{
				_currentScoreComboLevel = scoreLevel;

				if (_view.AlwaysShowComboAnnouncement)
				{
					ShowComboAnnouncement();
				}
			}

			_view.UpdateScoreDisplay(_scoreIndicationType, _currentScoreCombo, true);
			// Cleared so that each gain is added only once.
			_scoreGainedSinceLastUpdate = 0;
		}

		/// <summary>
		/// Traverses currentScore to furthest score level it hits
		/// also sets the combo progress accordingly
		/// </summary>
		private int CalculateComboLevel(int[] comboLevels, int currentComboLevel, int currentComboScore) {
			// Thresholds are passed only when strictly exceeded. With levels {10, 25, 50}, level 0
			// and score 30, levels 1 and 2 pass and 50 stops the loop, giving level 2 and progress
			// (30-25)/(50-25) = 0.2.
			for (int level = currentComboLevel + 1; level <= comboLevels.Length; level++) {
				if (currentComboScore > comboLevels[level - 1]) {
					currentComboLevel = level;
				} else {
					break;
				}
			}

			// At or beyond the top level there is no next goal, so progress is pinned at 1.
			if (currentComboLevel >= comboLevels.Length) {
				ComboProgress = 1.0f;
			} else {
				int levelStart = currentComboLevel <= 0 ? 0 : comboLevels [currentComboLevel - 1];
				int levelGoal = comboLevels [currentComboLevel];
				ComboProgress = (float)(currentComboScore - levelStart) / (levelGoal - levelStart);
			}

			return currentComboLevel;
		}
	}
}
