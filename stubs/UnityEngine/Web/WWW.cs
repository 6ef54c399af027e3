// Stand-in for Unity's UnityEngine.WWW: a real HTTP request through one shared HttpClient (GET, or POST when post
// data is given, with the given headers), run in the background; isDone flips when it ends. error is null on
// success, "<status> <reason>" on an HTTP error and the exception's message when the connection fails. Usable in
// coroutines (a CustomYieldInstruction that waits while !isDone); texture decodes the image size as the engine does.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };

        readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        volatile bool m_done;
        byte[] m_bytes = new byte[0];
        string m_error;
        Texture2D m_texture;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            Task.Run(() => Run(url, postData, headers));
        }

        public bool isDone => m_done;
        public override bool keepWaiting => !m_done;
        public string error => m_done ? m_error : null;
        public string text
        {
            get
            {
                var b = m_done ? m_bytes : new byte[0];
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }
        public Texture2D texture
        {
            get
            {
                if (m_texture == null && m_done)
                {
                    m_texture = new Texture2D(2, 2);
                    if (!m_texture.LoadImage(m_bytes)) m_texture.Resize(8, 8);
                }
                return m_texture;
            }
        }
        public Texture2D textureNonReadable => texture;

        async Task Run(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                using var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                    foreach (var h in headers)
                    {
                        if (request.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                        {
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                using var response = await s_client.SendAsync(request, m_cancel.Token).ConfigureAwait(false);
                m_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode) m_error = $"{(int)response.StatusCode} {response.ReasonPhrase}";
            }
            catch (Exception e)
            {
                m_error = e is OperationCanceledException && m_cancel.IsCancellationRequested ? "Request aborted" : e.Message;
            }
            m_done = true;
        }

        public void Dispose() => m_cancel.Cancel();

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
    }
}
