/*
 * Client settings object implementing IConfigurable, with server selection flags (local, QA, dev),
 * a meta server endpoint, feature and debugging toggles, an app ID, and realtime service key and
 * token strings.
 */
using Assets.Scripts.Utils;
using Beebyte.Obfuscator;
using MideRel.Configuration.Interfaces;
using UnityEngine;

namespace Assets.Scripts.Networking.Meta
{
    [Skip]
    public class ClientConfiguration : IConfigurable
    {
        public bool ConnectLocal { get; set; }
        public bool DebugArmory { get; set; }
        public bool UseQaServer { get; set; }
        public bool UseDevServer { get; set; }
        public bool MonitorPerformance { get; set; }
        public string MetaServerEndpoint { get; set; }
        public bool MonsterOverride { get; set; }
        public bool TutorialEnabled { get; set; }

        public bool FullVersionInformation { get; set;}
        public string FacebookAppId { get; set; }

        public string RealtimeApplicationKey { get; set; }
        public string RealtimeAuthenticationToken { get; set; }

        public bool SRDebuggerEnabled { get; set; }
    }
}
