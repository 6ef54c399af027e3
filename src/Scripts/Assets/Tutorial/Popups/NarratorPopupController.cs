/*
 * Drives the narrator pop-up: Show writes the request text, either at once or as running text,
 * fires the animator's show trigger when the pop-up is hidden, and returns a promise. Awake
 * registers OnPopupOpened and OnPopupClosed for the show and close animator states, and these two
 * are the only places the visible flag changes. The promise, the running-text coroutine and the
 * current text are shared between Show, the open callback and TrySpeedUpRunningText, and whichever
 * of them finishes the text resolves and clears the promise. Close and outside clicks finish
 * running text first, so closing during running text takes a second call.
 */
using MideRel.Utils;
using RSG;
using System;
using Assets.Scripts.Utils;
using Assets.Scripts.Utils.Animation.StateMachineTriggers;
using UnityEngine;
using TMPro;

namespace Assets.Scripts.Tutorial.Popups
{
    /// <summary>
    /// Display the Narrator pop-up and handles narrator pop-up interactions
    /// </summary>
    public class NarratorPopupController : MonoBehaviour
    {
        #region Events

        public event Action PopupOpened;

        public event Action PopupClosed;

        public event Action PopupClicked;

        #endregion

        #region Inspector Members

        [SerializeField]
        private Animator _popupAnimator;

        [SerializeField]
        private TextMeshProUGUI _popupText;

        #endregion

        #region Fields

        private const string POPUP_BEGIN_SHOW_STATE_NAME = "show_popup";

        private const string POPUP_BEGIN_CLOSE_STATE_NAME = "close_popup";
        
        private AnimatorTriggersController _animatorTriggers;

        private Promise _showPopupPromise;

        private bool _isPopupVisible;

        private string _currentText;

        private Coroutine _runTextCoroutine;
        
        #endregion

        #region Properties

        public bool IsPopupVisible => _isPopupVisible;

        #endregion
        
        // this method is called from the animation itself (on touch event -> pointer down
        public void PopupAreaClicked()
        {
            // TutorialPopups subscribes here to speed up running text and raise its own
            // NarratorPopupClicked.
            PopupClicked.SafeInvoke();
        }

        private void Awake()
        {
            _isPopupVisible = false;

            // Awake must build this before Show or Close runs, because without these callbacks
            // IsPopupVisible never becomes true or false again.
            var data = new[]
            {
                // current scene state-name/animator-trigger data
                new AnimatorStateTriggerData(POPUP_BEGIN_SHOW_STATE_NAME, null, OnPopupOpened),
                new AnimatorStateTriggerData(POPUP_BEGIN_CLOSE_STATE_NAME, null, OnPopupClosed)
            };

            _animatorTriggers = new AnimatorTriggersController(_popupAnimator, data);
        }

        private void OnPopupOpened()
        {
            _isPopupVisible = true;

            // While text is still running, the promise is left to the text-finished callback or
            // TrySpeedUpRunningText, so it resolves only once the full text shows.
            if (_runTextCoroutine == null && _showPopupPromise != null)
            {
                _showPopupPromise.Resolve();
                _showPopupPromise = null;
            }

            PopupOpened.SafeInvoke();
        }

        private void OnPopupClosed()
        {
            _isPopupVisible = false;
            
            PopupClosed.SafeInvoke();
        }

        private void OnDestroy()
        {
            _animatorTriggers.Dispose();
        }

        public IPromise Show(NarratorPopupRequest request, bool runText)
        {
            // Replaces any earlier promise; the callbacks below only ever resolve the one held in
            // this field.
            _showPopupPromise = new Promise();

            _currentText = request.PopupText;
            if(runText)
            {
                // The completion callback clears the coroutine handle before resolving, so a later
                // OnPopupOpened or TrySpeedUpRunningText treats the text as done and does not
                // resolve again.
                var runningText = new TextExtensions.RunningTextData(_currentText, 0.05f, false, () =>
                {
                    _runTextCoroutine = null;

                    if (_showPopupPromise != null)
                    {
                        _showPopupPromise.Resolve();
                        _showPopupPromise = null;
                    }

                });
                _runTextCoroutine = _popupText.RunText(runningText);
            }
            else
            {
                _popupText.text = request.PopupText;
            }

            // Three cases: a hidden pop-up waits for the show state or the text; a visible one
            // with instant text resolves now; a visible one with running text waits for the text
            // to finish.
            if (!_isPopupVisible)
            {
                _popupAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.ShowNarratorPopup]);
            }
            else if (!runText)
            {
                // The field is cleared before resolving so later callbacks find no pending
                // promise.
                var promise = _showPopupPromise;
                _showPopupPromise = null;
                promise.Resolve();
                return promise;
            }

            return _showPopupPromise;
        }

        public bool Close()
        {
            // Cancels the pop-up close in-case the text is still running
            if (TrySpeedUpRunningText())
            {
                // Example: during running text the first Close shows the full text and returns
                // false; a second Close fires the close trigger and returns true.
                return false;
            }
            
            _popupAnimator.TrySetTrigger(AnimatorConsts.AnimatorParameterHashes[AnimatorConsts.AnimatorParameterName.CloseNarratorPopup]);

            return true;
        }

        public bool TrySpeedUpRunningText()
        {
            // Returning false tells Close that nothing was running, so it may go on to close the
            // pop-up.
            if (_runTextCoroutine == null)
            {
                return false;
            }

            JBMonoHelper.HelperGameObject.StopCoroutine(_runTextCoroutine);

            _runTextCoroutine = null;
            // Writes the whole text so the stopped reveal never leaves it partial.
            _popupText.text = _currentText;
            
            if (_showPopupPromise != null)
            {
                _showPopupPromise.Resolve();
                _showPopupPromise = null;
            }

            return true;
        }
    }
}
