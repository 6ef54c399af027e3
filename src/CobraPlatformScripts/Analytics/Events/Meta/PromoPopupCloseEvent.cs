/*
 * Marks a promo popup closing as "Promo_Popup_Close"; any payload comes from BasePromoPopupEvent,
 * which the open event shares.
 */
using Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Meta
{
    [Skip]
    public class PromoPopupCloseEvent : BasePromoPopupEvent
    {
        public PromoPopupCloseEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Promo_Popup_Close"; }
        }
    }
}
