// Stand-in for the RSG C-Sharp-Promise library: the promise of a value, IPromise<T>, with the same settling and
// chaining rules as Promise (see Promise.cs), value conversion through Then, and Promise<T>.All.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RSG
{
    public interface IPromise<T>
    {
        void Done(Action<T> onResolved);
        void Done();
        IPromise<T> Catch(Action<Exception> onRejected);
        IPromise<TConverted> Then<TConverted>(Func<T, IPromise<TConverted>> onResolved);
        IPromise Then(Func<T, IPromise> onResolved);
        IPromise<T> Then(Action<T> onResolved);
        IPromise<TConverted> Then<TConverted>(Func<T, TConverted> transform);
    }

    public class Promise<T> : IPromise<T>
    {
        private List<KeyValuePair<Action<T>, Action<Exception>>> _handlers;
        private T _value;
        private Exception _rejection;

        public PromiseState CurState { get; private set; }

        public Promise()
        {
        }

        public Promise(Action<Action<T>, Action<Exception>> resolver)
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

        public void Resolve(T value)
        {
            Settle(PromiseState.Resolved, value, null);
        }

        public void Reject(Exception ex)
        {
            Settle(PromiseState.Rejected, default(T), ex ?? new ArgumentNullException(nameof(ex)));
        }

        private void Settle(PromiseState state, T value, Exception ex)
        {
            if (CurState != PromiseState.Pending)
                throw new InvalidOperationException("Attempt to " + (state == PromiseState.Resolved ? "resolve" : "reject") + " a promise that is already in state: " + CurState);
            CurState = state;
            _value = value;
            _rejection = ex;
            var handlers = _handlers;
            _handlers = null;
            if (handlers == null) return;
            foreach (var h in handlers)
            {
                if (state == PromiseState.Resolved) h.Key(value);
                else h.Value(ex);
            }
        }

        internal void Subscribe(Action<T> onResolved, Action<Exception> onRejected)
        {
            if (CurState == PromiseState.Resolved) onResolved(_value);
            else if (CurState == PromiseState.Rejected) onRejected(_rejection);
            else (_handlers ??= new List<KeyValuePair<Action<T>, Action<Exception>>>()).Add(new KeyValuePair<Action<T>, Action<Exception>>(onResolved, onRejected));
        }

        internal static void Forward(IPromise<T> source, Action<T> onResolved, Action<Exception> onRejected)
        {
            if (source is Promise<T> p) p.Subscribe(onResolved, onRejected);
            else source.Then(onResolved).Catch(onRejected);
        }

        public void Done()
        {
            Subscribe(v => { }, ex => Promise.PropagateUnhandledException(this, ex));
        }

        public void Done(Action<T> onResolved)
        {
            Then(onResolved).Done();
        }

        public IPromise<T> Catch(Action<Exception> onRejected)
        {
            var result = new Promise<T>();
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

        public IPromise<T> Then(Action<T> onResolved)
        {
            var result = new Promise<T>();
            Subscribe(v =>
            {
                try
                {
                    onResolved(v);
                }
                catch (Exception thrown)
                {
                    result.Reject(thrown);
                    return;
                }
                result.Resolve(v);
            }, result.Reject);
            return result;
        }

        public IPromise Then(Func<T, IPromise> onResolved)
        {
            var result = new Promise();
            Subscribe(v =>
            {
                IPromise next;
                try
                {
                    next = onResolved(v) ?? throw new InvalidOperationException("Then callback returned no promise");
                }
                catch (Exception thrown)
                {
                    result.Reject(thrown);
                    return;
                }
                Promise.Forward(next, result.Resolve, result.Reject);
            }, result.Reject);
            return result;
        }

        public IPromise<TConverted> Then<TConverted>(Func<T, IPromise<TConverted>> onResolved)
        {
            var result = new Promise<TConverted>();
            Subscribe(v =>
            {
                IPromise<TConverted> next;
                try
                {
                    next = onResolved(v) ?? throw new InvalidOperationException("Then callback returned no promise");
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

        public IPromise<TConverted> Then<TConverted>(Func<T, TConverted> transform)
        {
            var result = new Promise<TConverted>();
            Subscribe(v =>
            {
                TConverted converted;
                try
                {
                    converted = transform(v);
                }
                catch (Exception thrown)
                {
                    result.Reject(thrown);
                    return;
                }
                result.Resolve(converted);
            }, result.Reject);
            return result;
        }

        public static IPromise<IEnumerable<T>> All(params IPromise<T>[] promises)
        {
            return All((IEnumerable<IPromise<T>>)promises);
        }

        public static IPromise<IEnumerable<T>> All(IEnumerable<IPromise<T>> promises)
        {
            var list = promises.ToList();
            var values = new T[list.Count];
            var result = new Promise<IEnumerable<T>>();
            var remaining = list.Count;
            if (remaining == 0)
            {
                result.Resolve(values);
                return result;
            }
            for (var i = 0; i < list.Count; i++)
            {
                var index = i;
                Forward(list[i], v =>
                {
                    values[index] = v;
                    if (--remaining == 0 && result.CurState == PromiseState.Pending) result.Resolve(values);
                }, ex =>
                {
                    if (result.CurState == PromiseState.Pending) result.Reject(ex);
                });
            }
            return result;
        }
    }
}
