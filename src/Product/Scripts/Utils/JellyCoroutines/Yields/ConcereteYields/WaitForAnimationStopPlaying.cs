/*
 * Waits while a Unity Animation reports isPlaying and finishes on the first step where it is no
 * longer playing.
 */
using System.Collections;
using UnityEngine;

namespace MideRel.Coroutines.Yields.ConcereteYields{
    public class WaitForAnimationStopPlaying : JBYieldInstruction{
        private readonly Animation _animation;

        public WaitForAnimationStopPlaying( Animation animation ){
            _animation = animation;
            Current    = Coroutine = CheckAnimationPlaying();
        }

        private IEnumerator CheckAnimationPlaying(){
            // If the animation is not playing at the first step, the instruction finishes at once.
            while( _animation.isPlaying ){
                yield return true;
            }
        }

        protected override IEnumerator GetCoroutineFunction(){
            return CheckAnimationPlaying();
        }
    }
}
