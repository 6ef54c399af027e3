/*
 * Keeps yielding until Unity's Time.time reaches a deadline computed when the instruction is
 * constructed.
 */
using System.Collections;
using UnityEngine;

namespace MideRel.Coroutines.Yields.ConcereteYields{
    public class WaitForTime : JBYieldInstruction{
        private readonly float _finishedTime;

        public WaitForTime( float seconds ){
            // Zero is allowed and finishes on the first step.
            if( seconds < 0 ){
                throw new System.Exception( "WaitForSeconds must receive a positive number." );
            }

            // The deadline is fixed at construction, not at Start. Built at time 10 with 2
            // seconds, it finishes on the first step at or after time 12.
            _finishedTime = Time.time + seconds;
            Current = Coroutine = Count();
		}

		private IEnumerator Count() {
			while( Time.time < _finishedTime ){
                yield return true;
			}
		}

		protected override IEnumerator GetCoroutineFunction() {
			return Count();
		}
	}
}
