using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class WWWUtil
    {
        // Waits until the download is done or the timeout (seconds of real time) passed, whichever is first.
        public static IEnumerator WaitForWww(WWW www, float timeoutSeconds)
        {
            float timeoutTime = Time.realtimeSinceStartup + timeoutSeconds;
            while (!www.isDone && Time.realtimeSinceStartup < timeoutTime)
            {
                yield return null;
            }
        }
    }
}
