using RSG;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Phases.Lobby_Phase_1
{
	/// <summary>
	/// This tutorial lobby step verifies if the user has claimed the tutorial chest after we opened it.
	/// If the chest is still available the user has not claimed it. That means we fail this step.
	/// </summary>
	public class LobbyPhaseDidClaimTutorialChestStep : TutorialStepBehaviour
	{
		/// <summary>
		/// Our main step promise
		/// </summary>
		private Promise<StepResult> _promise;

		[Tooltip("Should we complete the tutorial when resolving this step?")]
		[SerializeField] private bool _shouldCompletePhase;


		/// <summary>
		/// Called when the step is entered
		/// </summary>
		protected override IPromise<StepResult> OnStepEnter()
		{
			_promise = new Promise<StepResult>();
			// A null ChestData at the target index counts as claimed; any chest data still present
			// fails the step.
			bool isChestClaimed = MonoSingleton<ArmyChestButtonRow>.instance[MonoSingleton<TutorialFlowManager>.instance.TutorialDataManager.TargetTutorialChestIndex].ChestData == null;
			// Resolved immediately, so the step enters and finishes in one pass with no listeners.
			_promise.Resolve(isChestClaimed ? StepResult.Success : StepResult.Fail);
			return _promise;
		}

		/// <summary>
		/// Called when the step exits with success
		/// </summary>
		protected override void OnStepExitSuccess()
		{
			// Success completes the lobby phase only when the inspector flag is set.
			if(!_shouldCompletePhase)
				return;
			
			MonoSingleton<TutorialFlowManager>.instance.CompleteCurrentLobbyPhase();
		}

		/// <summary>
		/// Called when the step exits with fail
		/// </summary>
		protected override void OnStepExitFailed()
		{
		}

		/// <summary>
		/// Every frame
		/// </summary>
		protected override void OnStepUpdate()
		{
		}

		/// <summary>
		/// This method should be used to clear any events listeners from this step behaviour
		/// </summary>
		protected override void ClearEventsListeners()
		{
		}
	}
}
