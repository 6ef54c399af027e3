using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Base
{
    // A promotional popup shown to or closed by the player: which popup, what it does and its action's data.
    [Skip]
    public abstract class BasePromoPopupEvent : CobraAbstractPlayerEvent
    {
        protected BasePromoPopupEvent(string distinctId) : base(distinctId)
        {
        }

        public string PromoPopupId
        {
            get; set;
        }

        public string PromoActionType
        {
            get; set;
        }

        public string PromoData
        {
            get; set;
        }
    }
}
