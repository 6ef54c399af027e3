namespace UI.Game
{
	using System;
	using Assets.Scripts.FX;
	using Assets.Scripts.Game.Objectives;
	using Assets.Scripts.Managers;
	using Assets.Scripts.StateMachine;
	using Assets.Scripts.Types;
	using Assets.Scripts.Utils;
	using RSG.Promises;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// This represents the progress bar for city destruction
	/// </summary>
	public class CityDestructionProgressUI : MonoSingleton<CityDestructionProgressUI>
	{
		/// <summary>
		/// Filled with a truncated integer, e.g. 0.473 becomes "47%".
		/// </summary>
		private const string PROGRESS_TEXT_STRING_FORMAT = "{0}%";

		[SerializeField, Tooltip("The Slider controlling the progress fill images")]
		private Slider _progressSlider;

		[SerializeField, Tooltip("The Slider controlling the reversed progress fill images")]
		private Slider _negativeSlider;

		[Space]
		[Header("Images and Colors")]

		[SerializeField, Header("Fill"), Tooltip("Fill - Base - Image")]
		private Image _fillImage;

		[SerializeField, Tooltip("Fill - Base - Color - Army")]
		private Color _fillColorArmy;

		[SerializeField, Tooltip("Fill - Base - Color - Monster")]
		private Color _fillColorMonster;

		[SerializeField, Header("Background - Base"), Tooltip("Background - Base - Image")]
		private Image _backgroundImage;

		[SerializeField, Tooltip("Background - Base - Color - Army")]
		private Color _backgroundColorArmy;

		[SerializeField, Tooltip("Background - Base - Color - Monster")]
		private Color _backgroundColorMonster;

		[SerializeField, Header("From To Animations"), Tooltip("The object to emit from building to destruction progress bar on progress")]
		private FromToAnimationObject _fromToAnimationPrefab;

		[SerializeField, Tooltip("A pivot transform representing the world position of the progress bar (this should be docked to camera")]
		private Transform _destructionProgressBarWorldSpacePositionPivot;

		[SerializeField, Tooltip("An animator used to animate the bar when particles hit it")]
		private Animator _barAnimator;

		[SerializeField, Header("Progress Text"), Tooltip("The percent text displaying destruciton progress")]
		private Text _progressText;

		[SerializeField, Header("Stars"), Tooltip("Star Area (should match slider) - Left edge")]
		private Transform _starAreaLeft;

		[SerializeField, Tooltip("Star Area (should match slider) - Right edge")]
		private Transform _starAreaRight;

		[SerializeField, Tooltip("All Star objects")]
		private ProgressionStar[] _stars;

		private int _currentStep;

		/// <summary>
		/// Returns the position of the progress bar for particles to emit to
		/// </summary>
		public Transform DestructionProgressBarWorldSpacePositionPivot { get { return _destructionProgressBarWorldSpacePositionPivot; } }

		/// <summary>
		/// From to animation prefab to use for particles
		/// </summary>
		public FromToAnimationObject FromToAnimationObject { get { return _fromToAnimationPrefab; } }

		/// <summary>
		/// Initialises the city destruction progress UI
		/// </summary>
		protected override void InternalInit()
		{

		}

		/// <summary>
		/// Called when this object spawns
		/// </summary>
		private void Start()
		{
			// Removed again in InternalOnDestroy.
			GameObjectiveManager.NewObjectivesStarted += OnNewObjectivesStarted;
			CobraStateMachine.GameStateChanged += OnGameStateChanged;
			// C# event handlers still run while the object is inactive, which lets
			// OnNewObjectivesStarted show it again.
			SetActive(false);
		}

		/// <summary>
		/// Called when game state changes
		/// </summary>
		/// <param name="gameStateType">Game state type</param>
		private void OnGameStateChanged(GameStateType gameStateType)
		{
			// Only clients drive this bar. Non-client instances ignore state changes.
			if (!WelrenexNetworkManager.IsClient)
			{
				return;
			}

			if (gameStateType == GameStateType.Running)
			{
				// Setup needs the local unit to choose monster or army styling, so it waits until
				// that unit has spawned.
				Assets.Scripts.Player.Controller.PlayerControllerClient.WhenLocalUnitSpawned().Done(() =>
				{
					// "as" yields null for other objective types, and Setup ignores null.
					Setup(GameObjectiveManager.MonsterObjective as DestroyCityGameObjective);
				});
			}

			if (gameStateType == GameStateType.RoundOver)
			{
				TryStopAllBarParticleEmissions();
			}
		}

		/// <summary>
		/// Attempts to stop all bar particle emissions
		/// </summary>
		private void TryStopAllBarParticleEmissions()
		{
			// The UI manager or its animation manager may already be gone when the round ends.
			if (MonoSingleton<GameUIManager>.instance == null || MonoSingleton<GameUIManager>.instance.FromToAnimationsManager == null)
			{
				return;
			}

			MonoSingleton<GameUIManager>.instance.FromToAnimationsManager.StopAllEmissions();
		}

		/// <summary>
		/// Sets the progress bar active state
		/// </summary>
		/// <param name="isActive">Whether or not the progress bar should be active</param>
		private void SetActive(bool isActive)
		{
			gameObject.SetActive(isActive);

			if (isActive)
			{
				// Removing before adding keeps exactly one subscription however often the bar is
				// activated. Deactivating does not unsubscribe.
				GameObjectiveNetworkSyncronizer.Instance.OnObjectivesProgressUpdatedClient -= OnObjectivesProgressUpdatedClient;
				GameObjectiveNetworkSyncronizer.Instance.OnObjectiveCompletedClient -= OnObjectiveCompletedClient;

				GameObjectiveNetworkSyncronizer.Instance.OnObjectivesProgressUpdatedClient += OnObjectivesProgressUpdatedClient;
				GameObjectiveNetworkSyncronizer.Instance.OnObjectiveCompletedClient += OnObjectiveCompletedClient;
			}
		}

		/// <summary>
		/// Called when the world destruction progress updates
		/// </summary>
		/// <param name="armyProgress">Army progress value</param>
		/// <param name="monsterProgress">Monster progress value</param>
		private void OnObjectivesProgressUpdatedClient(float armyProgress, float monsterProgress)
		{
			// Only monster progress drives the bar. Army progress is ignored.
			UpdateProgress(monsterProgress);
		}

		/// <summary>
		/// Called when an objective is completed
		/// </summary>
		/// <param name="currentStep">Current step</param>
		private void OnObjectiveCompletedClient(int currentStep)
		{
			// Steps are 1-based, so step 1 lights _stars[0]. A step of 0 or above the star count
			// throws.
			_stars[currentStep - 1].Activate();
		}

		/// <summary>
		/// Updates the UI progress
		/// </summary>
		/// <param name="monsterProgress">Monster progress</param>
		private void UpdateProgress(float monsterProgress)
		{
			// The two sliders mirror each other, e.g. 0.3 sets 0.3 and 0.7.
			_progressSlider.normalizedValue = monsterProgress;
			_negativeSlider.normalizedValue = 1 - monsterProgress;

			// Truncates rather than rounds, so 0.999 shows 99%.
			int percent = (int)(monsterProgress * 100);
			_progressText.text = string.Format(PROGRESS_TEXT_STRING_FORMAT, percent);
		}

		/// <summary>
		/// Plays the from to animation from the start to the pivot
		/// </summary>
		/// <param name="startPosition">Start position</param>
		/// <param name="normalizedDestructionValue">The current destruction normalized value</param>
		public void PlayFromToBarParticles(Vector3 startPosition, float normalizedDestructionValue)
		{
			// Particles play only for a local monster player and only from a start position the
			// camera can see.
			if (Assets.Scripts.Player.Controller.PlayerControllerClient.Me == null || 
			    Assets.Scripts.Player.Controller.PlayerControllerClient.Me.Unit == null ||
			    !Assets.Scripts.Player.Controller.PlayerControllerClient.Me.Unit.Type.IsMonsterUnitType() ||
				MonoSingleton<CameraManager>.instance == null ||
			    !MonoSingleton<CameraManager>.instance.IsPositionInCameraView(startPosition))
			{
				return;
			}

			// PlayBarAnimation is handed over as the callback that pulses the bar.
			MonoSingleton<GameUIManager>.instance.FromToAnimationsManager.InstantiateFromToAnimatedObjects(FromToAnimationObject, startPosition, 
			                                                                                               DestructionProgressBarWorldSpacePositionPivot, 
			                                                                                               normalizedDestructionValue, PlayBarAnimation);
		}

		/// <summary>
		/// Plays bar animation
		/// </summary>
		private void PlayBarAnimation()
		{
			_barAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterName.Play);
		}

		/// <summary>
		/// Called when new objective starts
		/// </summary>
		private void OnNewObjectivesStarted()
		{
			// Clears the last round's value before the bar may be shown.
			UpdateProgress(0f);
			// Visible only on clients whose monster objective is a city destruction.
			SetActive(WelrenexNetworkManager.IsClient && GameObjectiveManager.MonsterObjective is DestroyCityGameObjective);
		}

		/// <summary>
		/// Sets up the destruction objectes
		/// </summary>
		/// <param name="objective">The objective to use for setting up</param>
		private void Setup(DestroyCityGameObjective objective)
		{
			if (objective == null)
			{
				return;
			}

			_currentStep = 0;

			_stars.Each(star =>
			{
				// Hide every star first, so army players and an early return without a local unit
				// leave none showing.
				star.gameObject.SetActive(false);
			});

			if (Assets.Scripts.Player.Controller.PlayerControllerClient.Me == null || 
				Assets.Scripts.Player.Controller.PlayerControllerClient.Me.Unit == null)
			{
				return;
			}

			var isForMonster = Assets.Scripts.Player.Controller.PlayerControllerClient.Me.Unit.Type.IsMonsterUnitType();

			if (isForMonster)
			{
				_stars.Each(star =>
				{
					star.gameObject.SetActive(true);
					star.Reset();
				});

				// The last threshold is taken as the full width. Every star is placed relative to
				// it.
				float max = objective.GameObjectiveData.DestructionPercentage[objective.GameObjectiveData.DestructionPercentage.Length - 1];

				for (int i = 0; i < _stars.Length; i++)
				{
					// Star i sits at DestructionPercentage[i] / max between the edges. Thresholds
					// 25, 50 and 100 put stars at a quarter, at half and at the right edge. Needs
					// at least as many thresholds as stars.
					_stars[i].transform.position = _starAreaLeft.position + (_starAreaRight.position - _starAreaLeft.position) * (objective.GameObjectiveData.DestructionPercentage[i] / max);
				}
			}

			// Colors are applied for army players too, even though their stars stay hidden.
			var color = !isForMonster ? _fillColorArmy : _fillColorMonster;
			_progressText.color = color;
			_fillImage.color = color;
			_backgroundImage.color = !isForMonster ? _backgroundColorArmy : _backgroundColorMonster;
		}

		/// <summary>
		/// Called internally on destroy
		/// </summary>
		protected override void InternalOnDestroy()
		{
			GameObjectiveManager.NewObjectivesStarted -= OnNewObjectivesStarted;
			CobraStateMachine.GameStateChanged -= OnGameStateChanged;
		}
	}
}
