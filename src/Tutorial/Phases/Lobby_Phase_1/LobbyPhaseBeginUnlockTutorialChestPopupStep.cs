using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Types;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Phases.Lobby_Phase_1
{
	/// <summary>
	/// This tutorial lobby step completes when the user has confirmed our open chest popup
	/// </summary>
	public class LobbyPhaseBeginUnlockTutorialChestPopupStep : TutorialStepBehaviour
	{
		/// <summary>
		/// Our main step promise
		/// </summary>
		private Promise<StepResult> _promise;

		/// <summary>
		/// Called when the step is entered
		/// </summary>
		protected override IPromise<StepResult> OnStepEnter()
		{
			// A new promise on each enter; the handlers below resolve whichever promise is
			// current.
			_promise = new Promise<StepResult>();
			// Closing the popup resolves Fail and confirming it resolves Success. Both handlers
			// are removed in ClearEventsListeners.
			MonoSingleton<PopupManager>.instance.Closed += OnPopupClosed;
			MonoSingleton<PopupManager>.instance.ClickedConfirm += OnClickedConfirm;
			MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(HandpointerPositionType.PopupConfirmButton, HandpointerAnimationType.Click);
			return _promise;
		}

		private void OnPopupClosed(IPopup popup, PopupTerminationType popupTerminationType)
		{
			MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
			_promise.Resolve(StepResult.Fail);
		}

		private void OnClickedConfirm(IPopup popup, PopupTerminationType popupTerminationType)
		{
			MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
			_promise.Resolve(StepResult.Success);
		}

		/// <summary>
		/// Called when the step exits with success
		/// </summary>
		protected override void OnStepExitSuccess()
		{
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
			MonoSingleton<PopupManager>.instance.Closed -= OnPopupClosed;
			MonoSingleton<PopupManager>.instance.ClickedConfirm -= OnClickedConfirm;
		}
	}
}
