using Assets.Scripts.Tutorial.Popups;
using Assets.Scripts.Utils;

using MideRel.Utils;

using System;

using RSG;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Tutorial.Popups
{
    /// <summary>
    /// Manages the display of all tutorial pop-ups, for now, only the Narrator Pop-up's publicity API.
    /// </summary>
    public class TutorialPopups : MonoSingleton<TutorialPopups>
    {
        #region Events

        public event Action NarratorPopupClicked;

        public event Action BackgroundClicked;

        #endregion

        #region Inspector Members

        [SerializeField]
        private NarratorPopupController _narratorPopupController;

        [SerializeField]
        private Image _backgroundBlockerImage;

        [SerializeField]
        private Button _backgroundBlockerButton;

        #endregion

        #region Public Methods

        /// <summary>
        /// The result resolves only after the controller's show promise does: once the popup is
        /// open and any running text has ended. A null request logs an error and returns a promise
        /// that never resolves.
        /// </summary>
        public IPromise ShowNarratorPopup(NarratorPopupRequest request, bool runText = true)
        {
            if (request == null)
            {
                Debug.LogError("Attemp to display narrator popup with empty request");
                return new Promise();
            }

            // A separate promise is returned because the inner chain only exists after the frame
            // wait.
            var promise = new Promise();
            
            /* we need to present the popup 1 frame after Narrator Pop-up component will be initialized,
            after Awake is called so all relevant references are set. */
            PromiseUtils.WaitForEndOfFrame(1)
            .Then(() => InternalShowNarratorPopup(request, runText))
            .Done(() =>
            {
                promise.Resolve();
            });

            return promise;
        }

        private IPromise InternalShowNarratorPopup(NarratorPopupRequest request, bool runText)
        {
            // The blocker state is set on every show, so a request without a blocker hides one
            // left by an earlier popup.
            if (request.ShowBackgroundBlocker)
            {
                ShowBackgroundBlocker(request.IsBackgroundBlockerClickable);
            }
            else
            {
                HideBackgroundBlocker();
            }
            
            return _narratorPopupController.Show(request, runText);
        }

        /// <summary>
        /// The blocker is hidden only when Close actually starts closing. A click that merely skips
        /// running text leaves both the popup and the blocker shown.
        /// </summary>
        public void CloseNarratorPopup()
        {
            // If the popup is already closed there is no point in closing it again
            if (!_narratorPopupController.IsPopupVisible)
            {
                return;
            }
            
            //Returns if the popup is animating
            if (!_narratorPopupController.Close())
            {
                return;
            }

            HideBackgroundBlocker();
        }

        #endregion

        private void ShowBackgroundBlocker(bool clickable)
        {
            _backgroundBlockerImage.enabled = true;
            _backgroundBlockerImage.raycastTarget = clickable;             // If this is false the background wont be able to get tapped
            // With clickable false, the blocker is visible but lets touches through and raises no
            // click.
            _backgroundBlockerButton.enabled = clickable;
            _backgroundBlockerButton.interactable = clickable;
        }

        private void HideBackgroundBlocker()
        {
            // Disabling the image is enough to stop it catching touches, so raycastTarget is left
            // as it is.
            _backgroundBlockerImage.enabled = false;
            _backgroundBlockerButton.enabled = false;
        }

        /// <summary>
        /// To comply with our MonoSingleton generic
        /// </summary>
        protected override void InternalInit()
        {
            SubscribeToPopupsEvents();

            HideBackgroundBlocker();
        }

        protected override void InternalOnDestroy()
        {
            UnsubscribeFromPopupsEvents();
        }

        #region Popups Event Handling

        private void SubscribeToPopupsEvents()
        {
            // Removing first keeps the handler from being added twice if InternalInit runs more
            // than once.
            _narratorPopupController.PopupClicked -= OnNarratorPopupClicked;
            _narratorPopupController.PopupClicked += OnNarratorPopupClicked;
        }

        private void UnsubscribeFromPopupsEvents()
        {
            _narratorPopupController.PopupClicked -= OnNarratorPopupClicked;
        }

        /// <summary>
        /// This method is called from the Animation itself (on touch event -> invoke pointer down)
        /// </summary>
        public void BackgroundBlockerClicked()
        {
            // A tap on the background first completes any running text, then notifies listeners.
            _narratorPopupController.TrySpeedUpRunningText();

            BackgroundClicked.SafeInvoke();
        }

        private void OnNarratorPopupClicked()
        {
            _narratorPopupController.TrySpeedUpRunningText();

            NarratorPopupClicked.SafeInvoke();
        }
        #endregion
    }
}
