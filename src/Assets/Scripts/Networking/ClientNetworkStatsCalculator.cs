/*
 * Static sampler of the local player's network quality, driven by a coroutine on a shared helper
 * object. After StartSampling, each tick updates three values: the mean ping since start, a mean
 * over rolling 30-second windows, and the latest packet loss as a percent. Ticks are
 * SAMPLING_INTERVAL apart. The static constructor hooks scene changes, and sampling stops whenever
 * the new active scene is not build index 2. All counters are static and shared, and StartSampling
 * resets only the lifetime ones.
 */
using MideRel.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Networking
{
    public static class ClientNetworkStatsCalculator
    {
        public static float AveragePing { get; private set; }

        public static float AveragePingRecently { get; private set; }

        public static float LastPacketLossPercentage { get; private set; }

        static ClientNetworkStatsCalculator()
        {
            SceneManager.activeSceneChanged += SceneManagerOnActiveSceneChanged;
        }

        private static void SceneManagerOnActiveSceneChanged(Scene previousScene, Scene scene)
        {
            // Sampling continues only when build index 2 becomes active; any other scene stops it.
            if (scene.buildIndex == 2) return;

            StopSampling();
        }

        private const float SAMPLING_INTERVAL = 5;
        private const float RECENT_PING_CHECK_INTERVAL_LENGTH = 30;

        private static int _pingCounter;
        private static float _cumulativePing;

        private static int _recentPingCounter;
        private static float _recentCumulativePing;
        /// <summary>
        /// Time at which the current recent-ping window expires.
        /// </summary>
        private static float _recentPingTimeEnd;

        private static void StopSampling()
        {
            if (_calculateAveragePingCoroutine == null) return;
            
            JBMonoHelper.HelperGameObject.StopCoroutine(_calculateAveragePingCoroutine);
            _calculateAveragePingCoroutine = null;
        }

        private static Coroutine _calculateAveragePingCoroutine;

        private static System.Collections.IEnumerator CalculateAveragePing()
        {
            // Opens the first recent window 30 seconds after the coroutine starts.
            _recentPingTimeEnd = Time.time + RECENT_PING_CHECK_INTERVAL_LENGTH;

            while (true)
            {
                _cumulativePing += NetworkUtil.GetPingInMillisecondsForLocalPlayer();
                _pingCounter++;
                AveragePing = _cumulativePing / _pingCounter;

                UpdateAvergePingRecently();

                // Negative readings clamp to 0 before scaling by 100, so a reading of 0.02 becomes
                // 2.
                LastPacketLossPercentage = Mathf.Max(0f, NetworkUtil.GetPacketLossPercentageForLocalPlayer()) * 100f;

                yield return new WaitForSecondsRealTime(SAMPLING_INTERVAL);
            }
        }

        /// <summary>
        /// When a window expires, the next one is seeded with the old window's average as a single
        /// sample, and the current ping is not added on that tick. Example: an average of 80 seeds
        /// cumulative 80 and count 1; a next sample of 100 gives (80+100)/2 = 90.
        /// </summary>
        private static void UpdateAvergePingRecently()
        {
            if (_recentPingTimeEnd < Time.time)
            {
                _recentPingTimeEnd = Time.time + RECENT_PING_CHECK_INTERVAL_LENGTH;

                _recentCumulativePing = AveragePingRecently;
                _recentPingCounter = 1;
                return;
            }

            _recentCumulativePing += NetworkUtil.GetPingInMillisecondsForLocalPlayer();
            _recentPingCounter++;
            AveragePingRecently = _recentCumulativePing / _recentPingCounter;
        }

        public static void StartSampling()
        {
            // Stops any running coroutine first so only one sampler updates the shared fields.
            if (_calculateAveragePingCoroutine != null)
            {
                JBMonoHelper.HelperGameObject.StopCoroutine(_calculateAveragePingCoroutine);
                _calculateAveragePingCoroutine = null;
            }

            // Only the lifetime totals restart; the recent-window state carries over from earlier
            // runs.
            _pingCounter = 0;
            _cumulativePing = 0.0f;

            _calculateAveragePingCoroutine = JBMonoHelper.HelperGameObject.StartCoroutine(CalculateAveragePing());
        }
    }
}
