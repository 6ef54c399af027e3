// Stand-in for the RSG C-Sharp-Promise library's PromiseTimer: promises that resolve when a wait is over, driven by
// the owner's Update(deltaTime) calls (nothing else advances it), and TimeData, what each wait's predicate sees.
using System;
using System.Collections.Generic;

namespace RSG
{
    public struct TimeData
    {
        public float elapsedTime;
        public float deltaTime;
        public int elapsedUpdates;
    }

    public class PromiseTimer
    {
        private sealed class Wait
        {
            public Func<TimeData, bool> Predicate;
            public float StartTime;
            public TimeData Data;
            public Promise Promise;
        }

        private readonly List<Wait> _waits = new List<Wait>();
        private float _currentTime;

        public IPromise WaitFor(float seconds)
        {
            return WaitUntil(t => t.elapsedTime >= seconds);
        }

        public IPromise WaitUntil(Func<TimeData, bool> predicate)
        {
            var wait = new Wait { Predicate = predicate, StartTime = _currentTime, Promise = new Promise() };
            _waits.Add(wait);
            return wait.Promise;
        }

        public void Update(float deltaTime)
        {
            _currentTime += deltaTime;
            foreach (var wait in _waits.ToArray())
            {
                wait.Data.elapsedTime = _currentTime - wait.StartTime;
                wait.Data.deltaTime = deltaTime;
                wait.Data.elapsedUpdates++;
                bool done;
                try
                {
                    done = wait.Predicate(wait.Data);
                }
                catch (Exception ex)
                {
                    _waits.Remove(wait);
                    wait.Promise.Reject(ex);
                    continue;
                }
                if (!done) continue;
                _waits.Remove(wait);
                wait.Promise.Resolve();
            }
        }
    }
}
