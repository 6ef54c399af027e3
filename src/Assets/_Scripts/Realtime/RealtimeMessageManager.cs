/*
 * Opens one ORTC connection per app run and turns messages on the player's own channel into typed
 * events. ListenToChannel connects with the configured key and token and subscribes once the
 * connection is up. Each incoming string is deserialized from JSON and passed to
 * RealtimeMessageReceived subscribers.
 */
using System;
using Assets.Scripts.Managers;
using MideRel.Utils;
using Realtime.Ortc;
using UnityEngine;

namespace Assets.Scripts.Social
{
    public static class RealtimeMessageManager
    {
        private const string EndpointUrl = "https://ortc-developers.realtime.co/server/ssl/2.1";
        private const string ChannelFormat = "c_{0}";

        private static readonly IOrtcClient RealTimeClient;

        /// <summary>
        /// Set on the first ListenToChannel call, right after Connect is issued and before any
        /// connection succeeds, so later calls, even with another player id, are ignored.
        /// </summary>
        private static bool _isListening;

        public static event Action<Data.RealtimeMessage> RealtimeMessageReceived;

        static RealtimeMessageManager()
        {
            RealTimeClient = OrtcFactory.Create();
            RealTimeClient.ClusterUrl = EndpointUrl;
        }

        public static void ListenToChannel(string playerId)
        {
            if (_isListening)
                return;

            RealTimeClient.ConnectionMetadata = playerId;
            RealTimeClient.HeartbeatActive = false;
            // Subscription waits for OnConnected, so no channel is joined until the connection is
            // up; player id 42 gives channel c_42.
            RealTimeClient.OnConnected += () =>
                                          RealTimeClient.Subscribe(GetChannelName(playerId), true, OnReceivedMessage);

            RealTimeClient.Connect(StaticConfigurationManager.ClientConfiguration.RealtimeApplicationKey, StaticConfigurationManager.ClientConfiguration.RealtimeAuthenticationToken);

            _isListening = true;
        }

        private static void OnReceivedMessage(string channel, string message)
        {
            // With no subscribers the message is dropped without being parsed.
            if(RealtimeMessageReceived == null)
                return;

            var deserializedMessage = JsonUtil.Deserialize<Data.RealtimeMessage>(message);
            if (deserializedMessage == null)
            {
                Debug.LogErrorFormat("Failed to deserialize message to RealtimeMessage:\n{0}", message);
                return;
            }

            RealtimeMessageReceived.SafeInvoke(deserializedMessage);
        }

        private static string GetChannelName(string playerId)
        {
            return string.Format(ChannelFormat, playerId);
        }
    }
}
