/*
 * Marks a preloader flow point as "Preloader_Flow", with no fields of its own and no distinct id
 * passed to BasePreloaderEvent.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Meta
{
    [Skip]
    public class PreloaderFlowEvent : BasePreloaderEvent 
    {
        public PreloaderFlowEvent()
        {
        }

        public override string EventName
        {
            get { return "Preloader_Flow"; }
        }
    }
}
