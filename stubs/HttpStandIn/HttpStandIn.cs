// Base of the plain stand-ins for the outside HTTP servers the game talks to (the meta server, the analytics service,
// Amazon SQS): an HTTP server on 127.0.0.1, on a free port or a given one (started again at the same address), that
// keeps every request it gets (path without slashes, body) and answers each with what the derived server says.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace HttpStandIns
{
    public abstract class HttpStandIn<TSelf> : IDisposable where TSelf : HttpStandIn<TSelf>
    {
        private readonly List<KeyValuePair<string, string>> _received = new List<KeyValuePair<string, string>>();
        private HttpListener _listener;

        public int Port { get; private set; }

        public string Url => "http://127.0.0.1:" + Port + "/";

        public bool IsRunning => _listener != null && _listener.IsListening;

        // Path and body of each request, in the order they came in.
        protected IReadOnlyList<KeyValuePair<string, string>> Received { get { lock (_received) return _received.ToList(); } }

        public void Clear() { lock (_received) _received.Clear(); }

        // Listens on the given port (a server started again at the same address), or on a free one when it is 0.
        public TSelf Start(int port = 0)
        {
            if (IsRunning) return (TSelf)this;
            var probe = new TcpListener(IPAddress.Loopback, port);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener = new HttpListener();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            var listener = _listener;
            Task.Run(() => Serve(listener));
            return (TSelf)this;
        }

        // Names a stand-in that already runs at that port (in another process) without starting one here.
        public TSelf At(int port)
        {
            Port = port;
            return (TSelf)this;
        }

        public void Stop()
        {
            var listener = _listener;
            _listener = null;
            if (listener == null) return;
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
        }

        public void Dispose() => Stop();

        // The HTTP status, content type and body answering a request.
        protected abstract (int status, string contentType, string body) Answer(string path, string body);

        // The answer's bytes: the text answer in UTF-8, unless the derived server answers bytes (an image).
        protected virtual (int status, string contentType, byte[] body) AnswerBytes(string path, string body)
        {
            var answer = Answer(path, body);
            return (answer.status, answer.contentType, Encoding.UTF8.GetBytes(answer.body));
        }

        private async Task Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync().ConfigureAwait(false); }
                catch (Exception) { return; }
                _ = Reply(context);
            }
        }

        // Reads, answers and writes without holding a thread while waiting (many requests may come at once).
        private async Task Reply(HttpListenerContext context)
        {
            (int status, string contentType, byte[] body) answer;
            try
            {
                string path = context.Request.Url.AbsolutePath.Trim('/'), body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = await reader.ReadToEndAsync().ConfigureAwait(false);
                lock (_received) _received.Add(new KeyValuePair<string, string>(path, body));
                answer = AnswerBytes(path, body);
            }
            catch (Exception exception)
            {
                answer = (500, "text/plain", Encoding.UTF8.GetBytes(exception.Message));
            }

            try
            {
                byte[] bytes = answer.body;
                context.Response.StatusCode = answer.status;
                context.Response.ContentType = answer.contentType;
                context.Response.ContentLength64 = bytes.Length;
                await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
                context.Response.Close();
            }
            catch (Exception) { }
        }
    }
}
