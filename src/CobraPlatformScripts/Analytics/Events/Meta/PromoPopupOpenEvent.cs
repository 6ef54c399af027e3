/*
 * Marks a promo popup opening as "Promo_Popup_Open", sharing BasePromoPopupEvent with the close
 * event and adding nothing.
 */
using Analytics.Events.Base;
using Beebyte.Obfuscator;

namespace Analytics.Events.Meta
{
    [Skip]
    public class PromoPopupOpenEvent : BasePromoPopupEvent
    {
        public PromoPopupOpenEvent(string distinctId) : base(distinctId)
        {
        }

        public override string EventName
        {
            get { return "Promo_Popup_Open"; }
        }
    }
}
