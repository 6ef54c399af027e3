/*
 * Base state machine for steppable coroutines: each instance wraps an IEnumerator and advances it
 * one step per MoveNext, first stepping any nested JBYieldInstruction that the wrapped coroutine
 * last yielded. Start obtains a fresh enumerator from GetCoroutineFunction and sets Running; Stop,
 * Pause and Resume only change State. Each state change is copied to the nested instruction and
 * raised through StateChanged. When the enumerator ends, StoreResult runs, State becomes Finished
 * and Completed fires; a thrown exception is stored, State becomes CaughtException and
 * CaughtException fires.
 */
using System;
using System.Collections;
using MideRel.Coroutines.Interfaces;
using MideRel.Logs;

namespace MideRel.Coroutines.Yields {
    public abstract class JBYieldInstruction : IJellyYieldInstruction, IEnumerator
    {
        public enum YieldStateType {
            NotRunning,
            Running,
            Paused,
            Finished,
            Stopped,
            CaughtException
        }

        private YieldStateType _state;

        public YieldStateType State
        {
            get
            {
                return _state;
            }
            protected set
            {
                // Assigning the current state returns early, so no event is raised and nothing is
                // propagated.
                if (_state == value)
                {
                    return;
                }
                _state = value;

                // Copies the new state into the instruction currently yielded, so pausing or
                // stopping a parent does the same to its child.
                var jelVal = Coroutine.Current as JBYieldInstruction;
                if (jelVal != null)
                {
                    jelVal.State = State;
                }

                if (StateChanged != null)
                {
                    StateChanged( this, _state );
                }
            }
        }

        public event Action<JBYieldInstruction, YieldStateType> StateChanged;
        public event Action Completed;

        protected void CallCompleted() {
            if (Completed != null) {
                Completed();
            }
        }

        public event Action CaughtException;

        protected void CallCaughtException()
        {
            if (CaughtException != null)
            {
                CaughtException();
            }
        }

        public Exception Exception { get; protected set; }

        protected IEnumerator Coroutine;

        protected abstract IEnumerator GetCoroutineFunction();

        protected JBYieldInstruction()
        {
            // _state already defaults to NotRunning, so the setter returns before reading
            // Coroutine, which is still null here.
            State = YieldStateType.NotRunning;
        }

        public virtual bool MoveNext()
        {
            // MoveNext does not consult State. While the nested instruction still has steps, the
            // outer coroutine is not advanced. With a nested WaitForFrameCount(2), the outer
            // coroutine resumes on the third call.
            var x = Coroutine.Current as JBYieldInstruction;
            try
            {
                if (x != null && x.MoveNext())
                {
                    return true;
                }

                if (Coroutine.MoveNext())
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The exception is kept so that Value in the generic subclass can rethrow it.
                Exception = ex;
                
                State     = YieldStateType.CaughtException;
                
                if (CaughtException != null)
                {
                    CaughtException();
                }

                return false;
            }

            // Reached only when both the nested and the outer enumerators are exhausted.
            StoreResult();

            State = YieldStateType.Finished;

            if (Completed != null)
            {
                Completed();
            }

            return false;
        }

        protected virtual void StoreResult()
        {
        }

        public void Reset()
        {
            // These instructions cannot be rewound through IEnumerator.
            throw new NotSupportedException();
        }

        public object Current { get; protected set; }

        public void Start()
        {
            // Start only works from NotRunning, so calling it again, or calling it after the
            // instruction has finished, is ignored.
            if (State != YieldStateType.NotRunning)
            {
                return;
            }

            Coroutine = GetCoroutineFunction();
            State     = YieldStateType.Running;
        }

        public void Stop()
        {
            // Stop only works from Running or Paused.
            if (State != YieldStateType.Paused && State != YieldStateType.Running)
            {
                return;
            }


            State = YieldStateType.Stopped;
        }

        public void Resume()
        {
            if (State != YieldStateType.Paused)

            {
                return;
            }

            State = YieldStateType.Running;
        }

        public void Pause()
        {
            if (State != YieldStateType.Running)
            {
                return;
            }

            State = YieldStateType.Paused;
        }
    }

    public abstract class JBYieldInstruction<T> : JBYieldInstruction
	{
		private readonly Type _returnType;

		protected JBYieldInstruction ()
		{
			_returnType = typeof( T );
		}

        private T _value;
        public T Value
        {
            get
            {
                // Logs the stored exception and rethrows it instead of returning a default value.
                if (Exception != null)
                {
                    JellyLog.Log(
                        "JBYieldInstruction<{0}>: Tried accessing value with exception:\n\r{1}",
                        LogLevelType.Exception, typeof (T), this.Exception);
                    throw Exception;
                }

                return _value;
            }
        }

        public event Action< T > GotValue;


        public override bool MoveNext()
        {
            if (base.MoveNext())
            {
                return true;
            }

            return false;
        }

        protected override void StoreResult()
        {
            // Requires exact type equality: with T as object, a final yielded string is not stored
            // and GotValue does not fire.
            if (Coroutine.Current != null && Coroutine.Current.GetType()
                                     .Equals (_returnType)) {
                _value = ( T )Coroutine.Current;
                if( GotValue != null ) {
                    GotValue( _value );
                }
            }
        }
    }
}
