/*
 * Yields once per step for a given count, then finishes.
 */
using System.Collections;

namespace MideRel.Coroutines.Yields.ConcereteYields{
    public class WaitForFrameCount: JBYieldInstruction{
        private int _count;
        public WaitForFrameCount( int count ){
            _count  = count;
            Current = Coroutine = Count();
        }

        private IEnumerator Count(){
            // The decrement comes first: a count of 2 yields twice, at 1 and 0, and ends at -1;
            // zero or a negative count yields nothing.
            while( --_count >= 0 ){
                yield return true;
            }
        }

        protected override IEnumerator GetCoroutineFunction(){
            return Count();
        }
    }
}
