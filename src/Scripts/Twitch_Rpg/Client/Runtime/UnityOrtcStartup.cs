/*
 * Runs when the runtime loads, with a flag that ignores repeat calls. It confirms the realtime
 * proxy, then registers a factory that creates UnityOrtcClient instances.
 */
using Realtime.Ortc.Api;
using System;
using UnityEngine;

namespace Realtime.Ortc
{
    static class UnityOrtcStartup
    {
        private static bool isConfigured;

        private static Func<IOrtcClient> clientFactory;

        [RuntimeInitializeOnLoadMethod]
        internal static void ConfigureOrtc()
        {
            if (isConfigured)
                return;

            isConfigured = true;
            RealtimeProxy.ConfirmInit();
            OrtcFactory.Init(() => new UnityOrtcClient());
        }
    }

}
