// Stand-in for the RSG C-Sharp-Promise library (not on NuGet): the non-generic promise, its interface and state.
// Callbacks run when the promise settles (at once if it already has); rejections pass down the chain to the next
// Catch; an exception thrown by a callback rejects the chained promise; Done reports what nobody handled through
// Promise.UnhandledException. Catch hands the rejection on after its handler ran, as the 1.x library does.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RSG
{
    public enum PromiseState
    {
        Pending,
        Rejected,
        Resolved
    }

    public class ExceptionEventArgs : EventArgs
    {
        internal ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public interface IPromise
    {
        void Done(Action onResolved);
        void Done();
        IPromise Catch(Action<Exception> onRejected);
        IPromise Then(Action onResolved);
        IPromise Then(Func<IPromise> onResolved);
        IPromise<TConverted> Then<TConverted>(Func<IPromise<TConverted>> onResolved);
    }

    public class Promise : IPromise
    {
        public static event EventHandler<ExceptionEventArgs> UnhandledException;

        private List<KeyValuePair<Action, Action<Exception>>> _handlers;
        private Exception _rejection;

        public PromiseState CurState { get; private set; }

        public Promise()
        {
        }

        public Promise(Action<Action, Action<Exception>> resolver)
        {
            try
            {
                resolver(Resolve, Reject);
            }
            catch (Exception ex)
            {
                if (CurState != PromiseState.Pending) throw;
                Reject(ex);
            }
        }

        public void Resolve()
        {
            Settle(PromiseState.Resolved, null);
        }

        public void Reject(Exception ex)
        {
            Settle(PromiseState.Rejected, ex ?? new ArgumentNullException(nameof(ex)));
        }

        private void Settle(PromiseState state, Exception ex)
        {
            if (CurState != PromiseState.Pending)
                throw new InvalidOperationException("Attempt to " + (state == PromiseState.Resolved ? "resolve" : "reject") + " a promise that is already in state: " + CurState);
            CurState = state;
            _rejection = ex;
            var handlers = _handlers;
            _handlers = null;
            if (handlers == null) return;
            foreach (var h in handlers)
            {
                if (state == PromiseState.Resolved) h.Key();
                else h.Value(ex);
            }
        }

        internal void Subscribe(Action onResolved, Action<Exception> onRejected)
        {
            if (CurState == PromiseState.Resolved) onResolved();
            else if (CurState == PromiseState.Rejected) onRejected(_rejection);
            else (_handlers ??= new List<KeyValuePair<Action, Action<Exception>>>()).Add(new KeyValuePair<Action, Action<Exception>>(onResolved, onRejected));
        }

        internal static void Forward(IPromise source, Action onResolved, Action<Exception> onRejected)
        {
            if (source is Promise p) p.Subscribe(onResolved, onRejected);
            else source.Then(onResolved).Catch(onRejected);
        }

        internal static void PropagateUnhandledException(object sender, Exception ex)
        {
            UnhandledException?.Invoke(sender, new ExceptionEventArgs(ex));
        }

        public void Done()
        {
            Subscribe(() => { }, ex => PropagateUnhandledException(this, ex));
        }

        public void Done(Action onResolved)
        {
            Then(onResolved).Done();
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            var result = new Promise();
            Subscribe(result.Resolve, ex =>
            {
                try
                {
                    onRejected(ex);
                }
                catch (Exception thrown)
                {
                    result.Reject(thrown);
                    return;
                }
                result.Reject(ex);
            });
            return result;
        }

        public IPromise Then(Action onResolved)
        {
            var result = new Promise();
            Subscribe(() =>
            {
                try
                {
                    onResolved();
                }
                catch (Exception thrown)
                {
                    result.Reject(thrown);
                    return;
                }
                result.Resolve();
            }, result.Reject);
            return result;
        }

        public IPromise Then(Func<IPromise> onResolved)
        {
            var result = new Promise();
            Subscribe(() =>
            {
                IPromise next;
                try
                {
                    next = onResolved() ?? throw new InvalidOperationException("Then callback returned no promise");
                }
                catch (Exception thrown)
                {
                    result.Reject(thrown);
                    return;
                }
                Forward(next, result.Resolve, result.Reject);
            }, result.Reject);
            return result;
        }

        public IPromise<TConverted> Then<TConverted>(Func<IPromise<TConverted>> onResolved)
        {
            var result = new Promise<TConverted>();
            Subscribe(() =>
            {
                IPromise<TConverted> next;
                try
                {
                    next = onResolved() ?? throw new InvalidOperationException("Then callback returned no promise");
                }
                catch (Exception thrown)
                {
                    result.Reject(thrown);
                    return;
                }
                Promise<TConverted>.Forward(next, result.Resolve, result.Reject);
            }, result.Reject);
            return result;
        }

        public static IPromise All(params IPromise[] promises)
        {
            return All((IEnumerable<IPromise>)promises);
        }

        public static IPromise All(IEnumerable<IPromise> promises)
        {
            var list = promises.ToList();
            var result = new Promise();
            var remaining = list.Count;
            if (remaining == 0)
            {
                result.Resolve();
                return result;
            }
            foreach (var p in list)
            {
                Forward(p, () =>
                {
                    if (--remaining == 0 && result.CurState == PromiseState.Pending) result.Resolve();
                }, ex =>
                {
                    if (result.CurState == PromiseState.Pending) result.Reject(ex);
                });
            }
            return result;
        }

        public static IPromise Sequence(params Func<IPromise>[] fns)
        {
            return Sequence((IEnumerable<Func<IPromise>>)fns);
        }

        public static IPromise Sequence(IEnumerable<Func<IPromise>> fns)
        {
            var result = new Promise();
            var steps = fns.GetEnumerator();
            void Next()
            {
                IPromise step = null;
                try
                {
                    if (steps.MoveNext()) step = steps.Current() ?? throw new InvalidOperationException("Sequence step returned no promise");
                }
                catch (Exception thrown)
                {
                    result.Reject(thrown);
                    return;
                }
                if (step == null) result.Resolve();
                else Forward(step, Next, result.Reject);
            }
            Next();
            return result;
        }
    }
}
