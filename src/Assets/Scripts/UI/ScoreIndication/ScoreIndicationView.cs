/*
 * Unity view for the combo HUD that holds inspector references to three counter components, one
 * each for score, kill and destroy, plus the announcement text, animator and level-up sound.
 * Callers such as ScoreIndicationTypeManager pass an indication type, and UpdateScoreDisplay
 * routes it to the matching component. AnimateComboAnnouncementDisplay and PlayComboLevelUpSound
 * present a level announcement. The view also creates its ScoreIndicationController and destroys
 * the announcement container along with itself.
 */
using UnityEngine;
using Cobra.Scripts.UI.Leaderboards;
using UnityEngine.UI;
using Assets.Scripts.Utils;

namespace Assets.Scripts.UI.ScoreIndication
{
	public class ScoreIndicationView : BaseScreenView
	{
		/// <summary>
		/// Read by the manager to decide whether each level-up is announced immediately, not just
		/// at combo end.
		/// </summary>
		public bool AlwaysShowComboAnnouncement { get {return  _alwaysShowComboAnnouncement; } }

		[SerializeField]
		[Tooltip("The text displaying the combo level")]
		private Text _comboAnnouncementText;

		[SerializeField]
		[Tooltip("The faded text displaying the combo level")]
		private Text _comboAnnouncementFadedText;

		[Space()]
		[SerializeField]
		[Tooltip("The container holding all announcement related objects")]
		private GameObject _comboAnnouncementContainer;

		[SerializeField]
		[Tooltip("The animator controlling combo announcement animations")]
		private Animator _comboAnnouncementAnimator;

		[Space()]
		[SerializeField]
		[Tooltip("The component controlling score combo indication")]
		private ScoreIndicationTypeComponent _scoreIndicationTypeComponent;
		[SerializeField]
		[Tooltip("The component controlling kill combo indication")]
		private ScoreIndicationTypeComponent _killIndicationTypeComponent;
		[SerializeField]
		[Tooltip("The component controlling destroy combo indication")]
		private ScoreIndicationTypeComponent _destroyIndicationTypeComponent;

		[Space()]
		[SerializeField]
		[Tooltip("If checked, the combo level announcement will show on every combo levelup, and not just when the combo ends")]
		private bool _alwaysShowComboAnnouncement = true;

		[Space()]
		[SerializeField]
		[Tooltip("Combo Level Up Sound")]
		private AudioClip _comboLevelUpAudioClip;

		[SerializeField]
		[Range(0, 1)]
		[Tooltip("Combo Level Up Sound Volume")]
		private float _comboLevelUpAudioClipVolume = .4f;

		protected override BaseScreenController InitializeController()
		{
			return new ScoreIndicationController(this);
		}

		public void Initialize()
		{
			// All three counters start at 0 with no animation, so nothing pulses on first display.
			_scoreIndicationTypeComponent.UpdateScoreDisplay(0, false);
			_killIndicationTypeComponent.UpdateScoreDisplay(0, false);
			_destroyIndicationTypeComponent.UpdateScoreDisplay(0, false);
		}

		public void DestroyRelatedObjects()
		{
			// The container is destroyed explicitly as well as the view's own object, so it goes
			// even when it is not a child of this GameObject.
			Destroy(_comboAnnouncementContainer);
			Destroy(gameObject);
		}

		public void PlayComboLevelUpSound()
		{
			// A missing SoundManager is tolerated silently, while a missing clip is logged as a
			// setup error.
			if (SoundManager.instance == null)
			{
				return;
			}

			if (_comboLevelUpAudioClip == null)
			{
				Debug.LogError("Combo level up audio clip reference missing on Score Indication View");
				return;
			}

			SoundManager.instance.Play2DClip(_comboLevelUpAudioClip, _comboLevelUpAudioClipVolume);
		}

		public void UpdateScoreDisplay(ScoreIndicationType scoreIndicationType, int comboScore, bool doAnimation)
		{
			// Types other than the three handled here leave every counter untouched.
			switch(scoreIndicationType)
			{
				case ScoreIndicationType.Score:
					_scoreIndicationTypeComponent.UpdateScoreDisplay(comboScore, doAnimation);
					break;
				case ScoreIndicationType.Kill:
					_killIndicationTypeComponent.UpdateScoreDisplay(comboScore, doAnimation);
					break;
				case ScoreIndicationType.Destroy:
					_destroyIndicationTypeComponent.UpdateScoreDisplay(comboScore, doAnimation);
					break;
			}
		}

		public void AnimateComboAnnouncementDisplay(string comboLevelText, float scale)
		{
			_comboAnnouncementText.text = comboLevelText;
			// Both the solid and the faded text get the same string so the animator can layer
			// them.
			_comboAnnouncementFadedText.text = comboLevelText;

			// Scale is set before the trigger fires, so the animation plays at the size for this
			// level.
			_comboAnnouncementAnimator.transform.localScale = Vector3Util.One * scale;

			_comboAnnouncementAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Play);
		}
	}
}
