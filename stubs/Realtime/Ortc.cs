// Plain stand-in for the Realtime ORTC messaging SDK (Realtime.Ortc / Realtime.Ortc.Api; the realtime.co service is
// not reachable here): a messaging service inside this process. Every client shares one in-process bus: Connect
// raises OnConnected, Subscribe registers a handler on a channel, and Send delivers the message to every handler
// subscribed to that channel under the same application key, in this process. Unsubscribe and Disconnect remove them.
// While Service names the realtime service of another process (the meta server stand-in's "realtime" address, where
// the meta server's messages are kept), a subscription asks it for the channel's new messages every 200 ms instead and
// hands each on to its handler on the engine's main thread, as the SDK's dispatcher does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Realtime.Ortc
{
    public delegate void OnMessageDelegate(string channel, string message);

    public interface IOrtcClient
    {
        string ClusterUrl { get; set; }
        string ConnectionMetadata { get; set; }
        bool HeartbeatActive { get; set; }
        bool IsConnected { get; }
        event Action OnConnected;
        event Action OnDisconnected;
        event Action<Exception> OnException;
        void Connect(string applicationKey, string authenticationToken);
        void Disconnect();
        void Subscribe(string channel, bool subscribeOnReconnected, OnMessageDelegate onMessage);
        void Unsubscribe(string channel);
        void Send(string channel, string message);
    }

    public static class OrtcFactory
    {
        private static Func<IOrtcClient> _factory;

        public static void Init(Func<IOrtcClient> factory) => _factory = factory;

        public static IOrtcClient Create() => _factory != null ? _factory() : new Api.UnityOrtcClient();
    }
}

namespace Realtime.Ortc.Api
{
    public static class RealtimeProxy
    {
        // The SDK makes its main-thread dispatcher here; this stand-in delivers on the sender's thread, so there is none.
        public static void ConfirmInit() { }
    }

    public class UnityOrtcClient : IOrtcClient
    {
        private static readonly object Bus = new object();
        private static readonly Dictionary<string, List<KeyValuePair<UnityOrtcClient, OnMessageDelegate>>> Subscribers =
            new Dictionary<string, List<KeyValuePair<UnityOrtcClient, OnMessageDelegate>>>();

        private string _applicationKey;
        private readonly Dictionary<string, CancellationTokenSource> _polls = new Dictionary<string, CancellationTokenSource>();

        // The address of the realtime service of another process; null: the bus of this process.
        public static string Service { get; set; }

        public string ClusterUrl { get; set; }
        public string ConnectionMetadata { get; set; }
        public bool HeartbeatActive { get; set; }
        public bool IsConnected { get; private set; }

        public event Action OnConnected;
        public event Action OnDisconnected;
        public event Action<Exception> OnException;

        public void Connect(string applicationKey, string authenticationToken)
        {
            if (string.IsNullOrEmpty(applicationKey)) { Fail("Application Key is null or empty"); return; }
            if (IsConnected) { Fail("Already connected"); return; }
            _applicationKey = applicationKey;
            IsConnected = true;
            OnConnected?.Invoke();
        }

        public void Disconnect()
        {
            if (!IsConnected) { Fail("Not connected"); return; }
            lock (Bus)
                foreach (var list in Subscribers.Values) list.RemoveAll(s => s.Key == this);
            foreach (var channel in _polls.Keys.ToList()) StopPolling(channel);
            IsConnected = false;
            OnDisconnected?.Invoke();
        }

        public void Subscribe(string channel, bool subscribeOnReconnected, OnMessageDelegate onMessage)
        {
            if (!CanUse(channel)) return;
            if (Service != null) { StopPolling(channel); Poll(channel, onMessage); return; }
            lock (Bus)
            {
                if (!Subscribers.TryGetValue(Key(channel), out var list)) Subscribers[Key(channel)] = list = new List<KeyValuePair<UnityOrtcClient, OnMessageDelegate>>();
                list.RemoveAll(s => s.Key == this);
                list.Add(new KeyValuePair<UnityOrtcClient, OnMessageDelegate>(this, onMessage));
            }
        }

        public void Unsubscribe(string channel)
        {
            if (!CanUse(channel)) return;
            StopPolling(channel);
            lock (Bus)
                if (Subscribers.TryGetValue(Key(channel), out var list)) list.RemoveAll(s => s.Key == this);
        }

        // Asks the service for the messages sent on the channel since the last answer (the first answer only counts them).
        private void Poll(string channel, OnMessageDelegate onMessage)
        {
            var poll = _polls[channel] = new CancellationTokenSource();
            string service = Service, key = _applicationKey;
            Task.Run(async () =>
            {
                using (var http = new HttpClient())
                    for (long next = -1; !poll.IsCancellationRequested; await Task.Delay(200))
                    {
                        try
                        {
                            var request = new JObject { ["Key"] = key, ["Channel"] = channel, ["After"] = next };
                            var answer = await http.PostAsync(service, new StringContent(request.ToString(), Encoding.UTF8, "application/json"));
                            var messages = JObject.Parse(await answer.Content.ReadAsStringAsync());
                            next = (long)messages["Next"];
                            foreach (string message in messages["Messages"])
                                UnityEngine.EngineLoop.Post(() => { if (!poll.IsCancellationRequested) onMessage?.Invoke(channel, message); });
                        }
                        catch (Exception) { } // the service not (yet) answering: asked again
                    }
            });
        }

        private void StopPolling(string channel)
        {
            if (_polls.TryGetValue(channel, out var poll)) poll.Cancel();
            _polls.Remove(channel);
        }

        public void Send(string channel, string message)
        {
            if (!CanUse(channel)) return;
            List<OnMessageDelegate> handlers;
            lock (Bus)
                handlers = Subscribers.TryGetValue(Key(channel), out var list) ? list.Select(s => s.Value).ToList() : new List<OnMessageDelegate>();
            foreach (var handler in handlers) handler?.Invoke(channel, message);
        }

        private bool CanUse(string channel)
        {
            if (!IsConnected) Fail("Not connected");
            else if (string.IsNullOrEmpty(channel)) Fail("Channel is null or empty");
            else return true;
            return false;
        }

        private string Key(string channel) => _applicationKey + "\n" + channel;

        private void Fail(string message) => OnException?.Invoke(new InvalidOperationException(message));
    }
}
