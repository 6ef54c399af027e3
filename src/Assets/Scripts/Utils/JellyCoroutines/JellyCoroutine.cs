/*
 * Wraps a plain IEnumerator as a yield instruction that produces no typed result.
 */
using System.Collections;

namespace MideRel.Coroutines {
	public class JellyCoroutine : Yields.JBYieldInstruction {
		public JellyCoroutine( IEnumerator coroutine ) {
			Current = Coroutine = coroutine;
		}

		protected override IEnumerator GetCoroutineFunction() {
			return Coroutine;
		}
	}
}
