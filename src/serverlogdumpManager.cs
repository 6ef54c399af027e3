/*
 * Sets up buffered server log forwarding to a remote queue once the network server has started. It
 * subscribes in Awake and unsubscribes on the first start, so setup runs once. The log sender is
 * initialized only when a server configuration exists, queue logging is enabled and a queue URL is
 * set, using this component's buffer size and flush interval.
 */
using System;
using Assets.Scripts.Networking;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Utils;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    public class ServerLogDumperManager : MonoBehaviour
    {
        [Range(10, 150)]
        [SerializeField]
        [Tooltip("How many logs to buffer before dumping")]
        private int _maxLogBuffer = 50;

        [Range(30, 300)]
        [SerializeField]
        [Tooltip("How much time to wait before dumping buffer even if not full")]
        private float _dumpTimeInterval = 60f;

        private void Awake()
        {
            WelrenexNetworkManager.Instance.ServerStarted += OnServerStarted;
        }

        private void OnServerStarted()
        {
            WelrenexNetworkManager.Instance.ServerStarted -= OnServerStarted;

            GameServerConfiguration gameServerConfig = StaticConfigurationManager.GameServerConfiguration;

            if (gameServerConfig == null)
            {
                return;
            }

            if (!gameServerConfig.LogToSqs || string.IsNullOrEmpty(gameServerConfig.SqsLogUrl))
            {
                return;
            }

            SQSLogSender.Init(gameServerConfig.SqsLogUrl, _maxLogBuffer, _dumpTimeInterval, gameServerConfig.MinSqsLogLevel);
        }
    }
}
