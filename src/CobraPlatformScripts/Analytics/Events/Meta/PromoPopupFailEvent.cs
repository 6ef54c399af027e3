/*
 * Reports a promo popup failure as "Promo_Popup_Fail" with a failure type string; it derives from
 * CobraAbstractPlayerEvent, not from BasePromoPopupEvent like the open and close events.
 */
using Assets.Scripts.Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Meta
{
    [Skip]
    public class PromoPopupFailEvent : CobraAbstractPlayerEvent
    {
        public PromoPopupFailEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Promo_Popup_Fail"; }
        }

        public string PromoFailType
        {
            get; set;
        }
    }
}
