/*
 * Marks leaving the preloader as "Preloader_Exit"; its empty constructor relies on
 * BasePreloaderEvent's parameterless constructor.
 */
using Beebyte.Obfuscator;

namespace Assets.Scripts.Analytics.Events.Meta
{
    [Skip]
    public class PreloaderExitEvent : BasePreloaderEvent
    {
        public PreloaderExitEvent()
        {
        }

        public override string EventName
        {
            get { return "Preloader_Exit"; }
        }
    }
}
