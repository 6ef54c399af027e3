using System.Collections;
using System.Collections.Generic;
using System.Text;
using MideRel.Analytics;
using MideRel.Utils;
using UnityEngine;

namespace Assets.Scripts.Analytics
{
    // Sends the game's analytics events: an event logged as immediate is serialized and sent at once; the others wait
    // until SubmitAllPendingEvents sends them as one batch. The serializer turns events into requests; each request
    // is an HTTP POST of its base64 data ("data=...", as Mixpanel-like services take it) to the URL the serializer
    // names, which comes from the analytics configuration.
    public class CobraAnalyticsManager
    {
        #region Private Members

        private const string POST_DATA_FORMAT = "data={0}";

        private readonly IAnalyticsSerializer _serializer;
        private readonly List<AbstractAnalyticsEvent> _pendingEvents = new List<AbstractAnalyticsEvent>();

        #endregion

        #region C'Tor

        public CobraAnalyticsManager(IAnalyticsSerializer serializer)
        {
            _serializer = serializer;
            _serializer.OnSendSerializedEvent += SendSerializedEvent;
            _serializer.OnSendSerializedEventBatch += SendSerializedEvent;
        }

        #endregion

        #region Public Methods

        public void LogEvent(AbstractAnalyticsEvent analyticsEvent)
        {
            if (analyticsEvent != null)
            {
                _pendingEvents.Add(analyticsEvent);
            }
        }

        public void LogImmediateEvent(AbstractAnalyticsEvent analyticsEvent)
        {
            if (analyticsEvent != null)
            {
                _serializer.LogEvent(analyticsEvent, null);
            }
        }

        public void SubmitAllPendingEvents()
        {
            if (_pendingEvents.Count == 0)
            {
                return;
            }

            var eventsToSend = new List<AbstractAnalyticsEvent>(_pendingEvents);
            _pendingEvents.Clear();
            _serializer.LogEventBatch(eventsToSend, null);
        }

        #endregion

        #region Sending

        private static void SendSerializedEvent(SerializedEventToSend serializedEvent)
        {
            if (serializedEvent == null || string.IsNullOrEmpty(serializedEvent.SendToUrl))
            {
                Debug.LogWarning("Analytics event has no address to be sent to");
                return;
            }

            var escapedData = WWW.EscapeURL(serializedEvent.SerializedEvent ?? string.Empty);
            // a single-event URL format takes the data in its query ({0}); it is posted in the body as well
            var url = serializedEvent.SendToUrl.Contains("{0}") ? string.Format(serializedEvent.SendToUrl, escapedData) : serializedEvent.SendToUrl;
            var postData = Encoding.UTF8.GetBytes(string.Format(POST_DATA_FORMAT, escapedData));
            JBMonoHelper.HelperGameObject.StartCoroutine(Send(url, postData));
        }

        private static IEnumerator Send(string url, byte[] postData)
        {
            var request = new WWW(url, postData);
            yield return request;

            if (!string.IsNullOrEmpty(request.error))
            {
                Debug.LogWarningFormat("Unable to send analytics to {0}: {1}", url, request.error);
            }
        }

        #endregion
    }
}
