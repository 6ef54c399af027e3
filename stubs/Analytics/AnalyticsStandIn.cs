// Plain stand-in for the game's analytics service (a Mixpanel-like HTTP collector; the service is not rebuilt): it
// keeps every event posted to it. A client posts "data=<URL-escaped base64 of the JSON event>" to the events or people
// address its analytics settings name (e.g. Url + "track", Url + "engage"); the stand-in decodes each into its JSON
// and answers "1" (Mixpanel's "accepted"). A body it cannot decode is kept as a JSON string.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using HttpStandIns;
using Newtonsoft.Json.Linq;

namespace AnalyticsService
{
    public class AnalyticsStandIn : HttpStandIn<AnalyticsStandIn>
    {
        // The events posted to a path ("track", "engage"), decoded, in the order they came in.
        public IReadOnlyList<JToken> EventsAt(string path) => Received.Where(r => r.Key == path).Select(r => Decode(r.Value)).ToList();

        // The names ("event") of the game events posted to a path.
        public IReadOnlyList<string> EventNamesAt(string path) => EventsAt(path).Select(e => (string)e["event"]).Where(n => n != null).ToList();

        protected override (int status, string contentType, string body) Answer(string path, string body) => (200, "text/plain", "1");

        private static JToken Decode(string body)
        {
            try
            {
                string data = body.StartsWith("data=") ? WebUtility.UrlDecode(body.Substring(5)) : body;
                return JToken.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(data)));
            }
            catch (Exception) { return new JValue(body); }
        }
    }
}
