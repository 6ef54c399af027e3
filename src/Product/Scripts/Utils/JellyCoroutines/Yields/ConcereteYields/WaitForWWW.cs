/*
 * Waits until a WWW request is done or reports an error, with an optional timeout that ends the
 * wait early and sets DidTimeout.
 */
using System.Collections;
using UnityEngine;

namespace MideRel.Coroutines.Yields.ConcereteYields{
    public class WaitForWWW : JBYieldInstruction{
        public bool DidTimeout{ get; private set; }

        private readonly WWW _www;
        private readonly float _timeout;

        public WaitForWWW(WWW www, float timeout = 0 ){
            _www     = www;

            // A timeout of 0 means no timeout. Otherwise the deadline is absolute: 5 seconds given
            // at time 3 becomes 8.
            if( timeout != 0 ){
                _timeout = Time.time + timeout;
            }

            Current = Coroutine = Wait();
        }

        private IEnumerator Wait(){
            // A null request finishes on the first step.
            if( _www == null ){
                yield break;
            }

            while(!_www.isDone && _www.error == null ){
                // Past the deadline, it stops yielding instead of waiting for the request; the
                // request itself is left as it is.
                if( _timeout != 0 && Time.time > _timeout ){
                    DidTimeout = true;
                    yield break;
                }
                
                yield return true;
            }
        }

        protected override IEnumerator GetCoroutineFunction() {
            return Wait();
        }
    }
}
