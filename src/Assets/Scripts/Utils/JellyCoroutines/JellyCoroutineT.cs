/*
 * Wraps an IEnumerator as a typed yield instruction, with an optional callback that receives the
 * final value when its type is exactly T.
 */
using System;
using System.Collections;

namespace MideRel.Coroutines {
	public class JellyCoroutine<T> : Yields.JBYieldInstruction<T> {
		public JellyCoroutine( IEnumerator coroutine, Action<T> valueCallback ) {
			Current = Coroutine = coroutine;
			GotValue += valueCallback;
		}

		public JellyCoroutine( IEnumerator coroutine ) {
			Current = Coroutine = coroutine;
		}

		protected override IEnumerator GetCoroutineFunction() {
			return Coroutine;
		}
	}
}
