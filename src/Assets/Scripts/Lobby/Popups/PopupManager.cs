/*
 * Routes popup requests to the matching popup component and drives the shared frame around it. At
 * init it collects every IPopup under this object, including inactive ones, and starts closed.
 * ShowPopup waits for the MetaUi scene, then offers the request to each popup in order; the first
 * that accepts it is shown, and every other popup is hidden. The request then sets which shared
 * buttons appear, which clicks close the popup and whether a timer closes it. Close, confirm, yes
 * and no each hide every popup and the container; close and confirm also raise events naming the
 * popup that was displayed.
 */
using Assets.Scripts.Lobby.Popups.Requests;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Networking.Meta.Types;
using Assets.Scripts.Types;
using Assets.Scripts.UI;
using Assets.Scripts.Utils;
using RSG;
using System;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.Lobby.Popups
{
    /// <summary>
    /// Shows a popup to the player.
    /// </summary>
    public class PopupManager : MonoSingleton<PopupManager>
    {
        /// <summary>
        /// Raised from InternalInit once the popup list is filled, before the initial Close.
        /// </summary>
        public static event Action Initialized;

        /// <summary>
        /// Called when a popup is shown.
        /// </summary>
        public event Action<IPopup> PopupOpened;

        /// <summary>
        /// Called when the confirm button on a popup is clicked.
        /// </summary>
		public event Action<IPopup, PopupTerminationType> ClickedConfirm;

        /// <summary>
        /// Called when the popup manager is closed (by any means).
        /// </summary>
        public event Action<IPopup, PopupTerminationType> Closed;

        [SerializeField]
        [Tooltip("The main container that holds the entire generic popup structure")]
        private GameObject _popupContainer;

        /// <summary>
        /// The shared close button
        /// </summary>
        [Tooltip("The shared close button")]
        [SerializeField]
        private GameObject _closeButton;

        /// <summary>
        /// The shared confirm button
        /// </summary>
        [Tooltip("The shared confirm button")]
        [SerializeField]
        private GameObject _confirmButton;

        /// <summary>
        /// The button used for popups that close on any click
        /// </summary>
        [Tooltip("The button used for popups that close on any click")]
        [SerializeField]
        private Button _bodyButton;

        [SerializeField]
        [Tooltip("The button used for popups that close on any click on the background")]
        private Button _backgroundBody;

        /// <summary>
        /// The shared background click blocker
        /// </summary>
        [Tooltip("The shared background click blocker")]
        [SerializeField]
        private Image _clickBlocker;

        [SerializeField]
        [Tooltip("The shared background click blocker")]
        private GameObject _yesNoButtonContainer;

        /// <summary>
        /// The title text
        /// </summary>
        [SerializeField]
        [Tooltip("The title text")]
        private TextAdapter _titleText;

        /// <summary>
        /// The content text
        /// </summary>
        [Tooltip("The content text")]
        [SerializeField]
        private TextAdapter _contentText;

        /// <summary>
        /// Shared popup prefabs for reuse.
        /// </summary>
        private IPopup[] _popups;

        /// <summary>
        /// Set while an auto-closing request is shown; Close with forceClose false returns early
        /// until the next show clears it. Close() and BackgroundClose() pass true and still close.
        /// </summary>
        private bool _onlyForceClose;

        /// <summary>
        /// Gets the title text component.
        /// </summary>
        public TextAdapter TitleText
        {
            get
            {
                return _titleText;
            }
        }

        /// <summary>
        /// Gets the content text component.
        /// </summary>
        public TextAdapter ContentText
        {
            get
            {
                return _contentText;
            }
        }

        protected override void InternalInit()
        {
            // Passing true includes inactive children, so popups that start hidden are still
            // found.
            _popups = GetComponentsInChildren<IPopup>(true);

            Initialized.SafeInvoke();

            // Starts with every popup and the container hidden; Closed fires here only if some
            // popup already reports being displayed.
            Close();
        }

        protected override void InternalOnDestroy()
        {
            // Clearing the instance events drops every subscriber when this object is destroyed.
            PopupOpened = null;
            ClickedConfirm = null;
            Closed = null;
        }

        public void Close()
        {
            Close(true, PopupTerminationType.CloseClicked);
        }

        public void BackgroundClose()
        {
            Close(true, PopupTerminationType.BackgroundClicked);
        }

        public void Close(bool forceClose = true, PopupTerminationType popupTerminationType = PopupTerminationType.ForcefullyClosed)
        {
            if(_onlyForceClose && !forceClose)
            {
                return;
            }

            // Ends as the last displayed popup in array order; every popup is hidden whether or
            // not it was displayed.
            IPopup openPopup = null;

            foreach (var popup in _popups)
            {
                if (popup.IsDisplayed)
                {
                    openPopup = popup;
                }

                popup.Hide(false, forceClose);
            }

            _popupContainer.SetActive(false);

            if (openPopup != null)
            {
                // Not raised when nothing was displayed, so repeated closes report a popup only
                // once.
                Closed.SafeInvoke(openPopup, popupTerminationType);
            }
        }

        /// <summary>
        /// Hides every popup with true and no event is raised; OnNoClicked below does the same with
        /// false.
        /// </summary>
        public void OnYesClicked()
        {
            foreach (var popup in _popups)
            {
                popup.Hide(true);
            }

            _popupContainer.SetActive(false);
        }

        public void OnNoClicked()
        {
            foreach (var popup in _popups)
            {
                popup.Hide(false);
            }

            _popupContainer.SetActive(false);
        }

        public void ConfirmClicked()
        {
            IPopup openPopup = null;

            foreach (var popup in _popups)
            {
                if (popup.IsDisplayed)
                {
                    openPopup = popup;
                }

                popup.Hide(true);
            }

            _popupContainer.SetActive(false);

            // Raised even when no popup was displayed, in which case the popup argument is null.
            ClickedConfirm.SafeInvoke(openPopup, PopupTerminationType.ConfirmClicked);
        }

        public static void ShowPopup(BasePopupRequest popupRequest)
        {
            // The promise from ShowPopupInternal is discarded; callers of ShowPopup get nothing
            // back.
            SceneUtil.EnsureScenesLoadAdditiveBeforeAction(() => {
                instance.ShowPopupInternal(popupRequest);
            }, SceneDependency.MetaUi);
        }

        private IPromise ShowPopupInternal(BasePopupRequest popupRequest)
        {
            if (popupRequest == null)
            {
                // A null request returns a new Promise that the code here never settles.
                return new Promise();
            }

            // Cancels a pending AutoForceClose from an earlier request so it cannot close this
            // one.
            StopAllCoroutines();

            _titleText.text = popupRequest.Title;
            _contentText.text = popupRequest.Text;

            bool foundPopup = false;
            IPromise promise = new Promise();

            IPopup openPopup = null;

            foreach (var popup in _popups)
            {
                // After a popup accepts, the short-circuit stops asking the rest, so promise keeps
                // the winner's value; if none accepts, it holds the last popup's out value.
                if (foundPopup || !popup.TryShow(popupRequest, out promise))
                {
                    popup.Hide(false, isForceClose: false);
                }
                else
                {
                    openPopup = popup;
                    foundPopup = true;
                }
            }

            if (!foundPopup)
            {
                Debug.LogWarning("Failed to find popup to handle " + popupRequest.GetType());
                return promise;
            }

            // Yes/no and confirm are exclusive; any other button type shows neither.
            _yesNoButtonContainer.SetActive(popupRequest.ButtonType == PopupButtonType.YesNo);
            _confirmButton.SetActive(popupRequest.ButtonType == PopupButtonType.Confirm);

            _closeButton.SetActive(popupRequest.HasCloseButton);

            _backgroundBody.enabled = popupRequest.BackgroundClickCloses;
            _bodyButton.enabled = popupRequest.BodyClickCloses;

            PopupOpened.SafeInvoke(openPopup);

            if (popupRequest.AutoCloseAfterTime > 0f)
            {
                StartCoroutine(AutoForceClose(popupRequest.AutoCloseAfterTime));
                _onlyForceClose = true;
            }
            else
            {
                _onlyForceClose = false;
            }

            // The container is activated before the layout pass because GetComponentsInChildren
            // without true skips inactive objects.
            _popupContainer.SetActive(true);

            // Forces an immediate layout rebuild so the frame fits the new title and content text
            // in this frame.
            var contentsizeFitters = _popupContainer.GetComponentsInChildren<ContentSizeFitter>();

            foreach(var con in contentsizeFitters)
            {
                con.enabled = true;
                con.SetLayoutVertical();
                LayoutRebuilder.ForceRebuildLayoutImmediate(con.transform as RectTransform);
            }

			var verticalLayoutGroups = _popupContainer.GetComponentsInChildren<VerticalLayoutGroup>();

			foreach(var vert in verticalLayoutGroups)
			{
				vert.enabled = true;
				vert.SetLayoutVertical();
                LayoutRebuilder.ForceRebuildLayoutImmediate(vert.transform as RectTransform);
			}

            return promise;
        }

        /// <summary>
        /// Uses a forced close with the Timeout type, so it passes the _onlyForceClose guard.
        /// </summary>
        private System.Collections.IEnumerator AutoForceClose(float autoCloseAfterTime)
        {
            yield return new WaitForSeconds(autoCloseAfterTime);
            Close(true, PopupTerminationType.Timeout);
        }

        /// <summary>
        /// Unity calls this both when the app pauses and when it resumes, and either call closes
        /// any open popup.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            Close();
        }
    }
}
