using Assets.Scripts.Lobby.Popups;
using Assets.Scripts.Tutorial;
using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.UI.MetaTopBar;
using RSG;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Phases.Lobby_Phase_1
{
	/// <summary>
	/// This tutorial lobby step displays a narrator popup after the user has completed the tutorial successfully and has received an opportuntity to upgrade an upgradeable ability
	/// Once this step completes we mark the tutorial as complete
	/// </summary>
	public class LobbyPhaseCompletedArmoryTutorialPopupStep : TutorialStepBehaviour
	{
		/// <summary>
		/// Called when the step is entered
		/// </summary>
		protected override IPromise<StepResult> OnStepEnter()
		{
			Promise<StepResult> promise = new Promise<StepResult>();
			
			// The meta screen is switched to Lobby before the narrator popup is shown.
			MonoSingleton<MetaTopBarUIManager>.instance.SetMetaScreenType(MetaScreenType.Lobby, null, null);
			
			// A background or popup click only closes the narrator popup. The step succeeds
			// through the ShowNarratorPopup promise, not through these handlers.
			MonoSingleton<TutorialPopups>.instance.BackgroundClicked += OnNarratorPopupClicked;
			MonoSingleton<TutorialPopups>.instance.NarratorPopupClicked += OnNarratorPopupClicked;
			
			MonoSingleton<TutorialPopups>.instance.ShowNarratorPopup(new NarratorPopupRequest
			{
				ShowBackgroundBlocker = true,
				IsBackgroundBlockerClickable = true,
				PopupText =
					$"Congratulations! You successfully upgraded an ability! You may now continue playing the game!"
			}, true).Done(() => promise.Resolve(StepResult.Success));
			
			return promise;
		}

		private void OnNarratorPopupClicked()
		{
			MonoSingleton<TutorialPopups>.instance.CloseNarratorPopup();
		}

		/// <summary>
		/// Called when the step exits with success
		/// </summary>
		protected override void OnStepExitSuccess()
		{
			// The lobby phase is completed only on a successful exit.
			MonoSingleton<TutorialFlowManager>.instance.CompleteCurrentLobbyPhase();
		}

		/// <summary>
		/// Called when the step exits with fail
		/// </summary>
		protected override void OnStepExitFailed()
		{
		}

		/// <summary>
		/// Called every frame while this step is being executed
		/// </summary>
		protected override void OnStepUpdate()
		{
		}

		/// <summary>
		/// This method should be used to clear any events listeners from this step behaviour
		/// </summary>
		protected override void ClearEventsListeners()
		{
			MonoSingleton<TutorialPopups>.instance.BackgroundClicked -= OnNarratorPopupClicked;
			MonoSingleton<TutorialPopups>.instance.NarratorPopupClicked -= OnNarratorPopupClicked;
		}
	}
}
