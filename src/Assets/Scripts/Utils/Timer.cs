using System;
using System.Collections;
using MideRel.Utils;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    // A countdown in whole seconds of real time: calls onTick with the seconds left every second (and at once if
    // tickImmediately), then onFinished when it reaches zero. Dispose stops it.
    public class Timer : IDisposable
    {
        private readonly Action<int> _onTick;
        private readonly Action _onFinished;
        private readonly float _endTime;
        private Coroutine _coroutine;

        public Timer(int seconds, Action<int> onTick, bool tickImmediately, Action onFinished)
        {
            _onTick = onTick;
            _onFinished = onFinished;
            _endTime = Time.realtimeSinceStartup + seconds;

            if (tickImmediately && seconds > 0 && _onTick != null)
            {
                _onTick(seconds);
            }

            _coroutine = JBMonoHelper.HelperGameObject.StartCoroutine(Run());
        }

        public bool Finished { get; private set; }

        public int RemainingSeconds
        {
            get { return Mathf.Max(0, Mathf.CeilToInt(_endTime - Time.realtimeSinceStartup)); }
        }

        public void Dispose()
        {
            if (_coroutine != null)
            {
                JBMonoHelper.HelperGameObject.StopCoroutine(_coroutine);
                _coroutine = null;
            }
        }

        private IEnumerator Run()
        {
            while (RemainingSeconds > 0)
            {
                yield return new WaitForSecondsRealtime(Mathf.Min(1f, _endTime - Time.realtimeSinceStartup));

                int remainingSeconds = RemainingSeconds;
                if (remainingSeconds > 0 && _onTick != null)
                {
                    _onTick(remainingSeconds);
                }
            }

            _coroutine = null;
            Finished = true;

            if (_onFinished != null)
            {
                _onFinished();
            }
        }
    }
}
