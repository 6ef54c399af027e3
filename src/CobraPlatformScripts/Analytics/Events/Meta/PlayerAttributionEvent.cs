/*
 * Carries attribution data as "Player_Attribution" on CobraAbstractEvent rather than the player
 * event base. The constructor stamps the application platform and bundle version at creation time,
 * so an event built early keeps those values even if they change later. All three setters stay
 * public and can overwrite what the constructor stored.
 */
using Analytics.Events.Base;
using System;
using Assets.Scripts.Managers;
using Beebyte.Obfuscator;
using Assets.Scripts.Utils;

namespace Assets.Scripts.Analytics.Events.Meta
{
    [Skip]
    public class PlayerAttributionEvent : CobraAbstractEvent
    {
        public PlayerAttributionEvent(string distinctId, string attributionData) : base(distinctId)
        {
            ApplicationPlatform = ClientSessionManager.ApplicationPlatform;
            Version = VersionUtil.GetBundleVersion();
            AttributionData = attributionData;
        }

        public string AttributionData
        {
            get; set;
        }

        public string Version
        {
            get; set;
        }
        
        public string ApplicationPlatform
        {
            get; set;
        }

        public override string EventName
        {
            get { return "Player_Attribution"; }
        }
    }
}
