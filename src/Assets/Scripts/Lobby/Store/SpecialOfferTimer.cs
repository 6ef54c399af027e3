/*
 * Counts down to the next special offer and writes the remaining time into a Text label. Init
 * shows the label and starts a Timer, which calls OnTimerTick while it runs and OnTimerCompleted
 * when it ends. On completion the label is hidden and the server is asked to reprocess the
 * special-offer store. A successful reply replaces the client's special-offer store data.
 */
using Types;
using Assets.Scripts.Networking.Meta;
using Assets.Scripts.Networking.Meta.Data;
using Assets.Scripts.Networking.Meta.Responses;
using Assets.Scripts.Utils;
using MideRel.ServerComms.GameServerComms;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Lobby.Store
{
    [RequireComponent(typeof(Text))]
    public class SpecialOfferTimer : MonoBehaviour
    {
        #region Inspector Members
        [SerializeField] private Text _text;
        #endregion
        
        private const string SPECIAL_OFFER_TIMER_FORMAT = "Next Offer in {0}";

        private int _timeUntilNextSpecialOffer;
        private Timer _timer;

        public void Init(int timeUntilNextSpecialOffer)
        {
            _text.enabled = true;
            _timeUntilNextSpecialOffer = timeUntilNextSpecialOffer;
            // The Timer gets this component's tick and completion handlers. Calling Init again
            // replaces _timer without disposing the previous one.
            _timer = new Timer(_timeUntilNextSpecialOffer, this.OnTimerTick, true, this.OnTimerCompleted);
        }

        private void OnDestroy()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        private void OnTimerCompleted()
        {
            // The finished timer is cleared here so that OnDestroy does not dispose it again. The
            // label stays hidden until Init runs again.
            _timer = null;
            _text.enabled = false;
            MetaServerWrapper.ReprocessSpecialOffersStore(this.OnReprocessSpecialOffersStoreCallback);
        }

        private void OnReprocessSpecialOffersStoreCallback(Response<ReprocessSpecialOffersStoreResponse> response)
        {
            // Both the HTTP-level result and the server's own result must be OK. On either failure
            // the old store data is kept and only an error is logged.
            if (response.IsOk == false || response.ResponseData.IsOk == false)
            {
                Debug.LogError("Failed to reprocess special offers store data: " + response);
                return;
            }

            PlayerMetaStateClientManager.ClientInstance.UpdateSpecialOfferStoreData(response.ResponseData.SpecialOffersStore);
        }


        private void OnTimerTick(int elapsedTime)
        {
            // The tick's integer is treated as seconds and formatted as a TimeSpan, so 3725
            // becomes 01:02:05.
            _text.text = string.Format(SPECIAL_OFFER_TIMER_FORMAT, TimeSpanUtil.AsTimeSpanFromSeconds(elapsedTime));
        }
    }

}
