/*
 * Starts coroutines as JellyCoroutine instances and steps each running one once per
 * ProcessCoroutines call. The list of coroutines to step follows their StateChanged events:
 * Running adds a coroutine; Paused, Finished, Stopped and CaughtException remove it. The last
 * three also unsubscribe, so a coroutine that has ended is never re-added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MideRel.Coroutines.Interfaces;

namespace MideRel.Coroutines.Yields {
	public class JBCoroutineYielder
	{
		internal List<IJellyYieldInstruction> coroutines = new List<IJellyYieldInstruction>();

		public JellyCoroutine<T> StartCoroutine<T> (IEnumerator routine, Action<T> valueCallback = null)
		{
			var coroutine = new JellyCoroutine< T >( routine );
			
			if( valueCallback != null ) {
				coroutine.GotValue += valueCallback;
			}

			// Subscribes before Start so that the transition to Running adds the coroutine to the
			// list.
			coroutine.StateChanged += CoroutineOnStateChanged;
			coroutine.Start();
			
			return coroutine;
		}

		public JellyCoroutine StartCoroutine (IEnumerator routine)
		{
			var coroutine = new JellyCoroutine( routine );
            
            coroutine.StateChanged += CoroutineOnStateChanged;
            coroutine.Start();

			return coroutine;
		}

		/// <summary>
		/// Resume brings a paused coroutine back to Running, which adds it to the list again.
		/// </summary>
		void CoroutineOnStateChanged (JBYieldInstruction coroutine, JBYieldInstruction.YieldStateType newState)
		{
			switch (newState)
			{
				case JBYieldInstruction.YieldStateType.Running:
					coroutines.Add (coroutine);
					break;
				case JBYieldInstruction.YieldStateType.Paused: 
					coroutines.Remove (coroutine);
					break;
				case JBYieldInstruction.YieldStateType.Finished:
				case JBYieldInstruction.YieldStateType.Stopped:
				case JBYieldInstruction.YieldStateType.CaughtException:
					coroutines.Remove (coroutine);
					coroutine.StateChanged -= CoroutineOnStateChanged;
					break;
				default:
					// NotRunning is never raised here: the constructor's assignment returns early,
					// and no method returns to that state.
					throw new ArgumentOutOfRangeException ("newState");
			}
		}

		public void ProcessCoroutines()
		{
			// The index advances only when MoveNext returns true. When it returns false, the
			// Finished or CaughtException handler has already removed that coroutine, so the next
			// one shifts into index i. With [A, B] and A finishing, B moves to index 0 and is
			// still stepped in the same pass.
			for (var i = 0; i < coroutines.Count;) {
				if (coroutines[i].MoveNext ()) {
					i++;
				}
			}
		}
	}
}
