/*
 * Runs the end-of-tutorial pop-up's hand pointer: Show starts a coroutine that waits
 * DELAY_BEFORE_PLAY_HAND_ANIMATION seconds and then asks TutorialUiPointers for a click animation
 * at the completion position. Close stops that wait if it is still pending, notifies and drops the
 * closed listeners, hides the pointers and unloads scene 9.
 */
using Assets.Scripts.Utils;

using MideRel.Utils;

using System;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Tutorial.Popups
{
    public class TutorialCompletionPopup : MonoSingleton<TutorialCompletionPopup>
    {
        public event Action TutorialCompletionPopupClosed;

        private const int DELAY_BEFORE_PLAY_HAND_ANIMATION = 3;

        private Coroutine _handPointerCoroutine;
        
        public void Show()
        {
            _handPointerCoroutine = StartCoroutine(PlayHandPointAnimation());
        }

        public void Close()
        {
            // Reset coroutine
            if (_handPointerCoroutine != null)
            {
                // Stopping the wait here keeps the pointer from appearing after the pop-up has
                // closed.
                StopCoroutine(_handPointerCoroutine);
                _handPointerCoroutine = null;
            }

            TutorialCompletionPopupClosed.SafeInvoke();
            // Clearing removes every subscriber, so a listener hears one close and must subscribe
            // again for the next.
            TutorialCompletionPopupClosed = null;
            
            // For now - we only hide the ui pointers
            MonoSingleton<TutorialUiPointers>.instance.StopHandpointerAnimation();
            
            // Unload the end game scene
            StartCoroutine(SceneUtil.UnloadScenes(new[] { 9 }));
        }

        protected override void InternalInit()
        {
        }

        protected override void InternalOnDestroy()
        {
        }

        private IEnumerator PlayHandPointAnimation()
        {
            yield return new WaitForSeconds(DELAY_BEFORE_PLAY_HAND_ANIMATION);
           
            MonoSingleton<TutorialUiPointers>.instance.ActivateUiPointer(
                HandpointerPositionType.TutorialCompletion, HandpointerAnimationType.Click);
        }
    }
}
