using Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Meta
{
    // A step of the preloader, before any login: told apart by the device and the preloader's own session id.
    [Skip]
    public abstract class BasePreloaderEvent : CobraAbstractEvent
    {
        protected BasePreloaderEvent() : base(UnityEngine.SystemInfo.deviceUniqueIdentifier)
        {
        }

        public string PreloaderSessionId
        {
            get; set;
        }

        public string PreloaderStepType
        {
            get; set;
        }

        public float SinceStart
        {
            get; set;
        }

        public float TimeFromPreviousStep
        {
            get; set;
        }
    }
}
