// Stand-in for Unity's UnityWebRequest, DownloadHandler and UploadHandler: files read from disk, http(s)
// through HttpClient on a background task, host names sent to loopback addresses by a host map.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// With AllowAutoRedirect off, a 3xx response comes back as the final result with its own
        /// code and body. Unity's UnityWebRequest follows redirects by default.
        /// </summary>
        static readonly HttpClient s_client = new HttpClient(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = false }) { Timeout = Timeout.InfiniteTimeSpan };
        static readonly Dictionary<string, string> s_hosts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        readonly string m_url;
        readonly string m_method;
        readonly byte[] m_body;
        readonly Dictionary<string, string> m_headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly CancellationTokenSource m_cancel = new CancellationTokenSource();
        UnityWebRequestAsyncOperation m_op;
        internal Task m_task;
        volatile float m_progress;
        bool m_aborted;
        bool m_networkError;
        long m_code;
        string m_error;

        public int timeout { get; set; }

        public DownloadHandler downloadHandler { get; private set; }

        UnityWebRequest(string url, string method, byte[] body)
        {
            m_url = url;
            m_method = method;
            m_body = body;
            downloadHandler = new DownloadHandler();
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method, uploadHandler == null ? null : uploadHandler.m_data)
        {
            this.downloadHandler = downloadHandler;
        }

        /// <summary>Host hook: sends requests for a host name to a loopback base address such as
        /// "http://127.0.0.1:8080", as a hosts file would. Other hosts than loopback fail to resolve.</summary>
        public static void MapHost(string host, string baseUrl)
        {
            s_hosts[host] = baseUrl.TrimEnd('/');
        }

        internal static void ResetHosts()
        {
            s_hosts.Clear();
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET", null);
        }

        public void SetRequestHeader(string name, string value)
        {
            m_headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_op != null)
                throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again.");
            if (timeout > 0)
                m_cancel.CancelAfter(timeout * 1000);
            m_task = Task.Run(Run);
            m_op = new UnityWebRequestAsyncOperation(this);
            return m_op;
        }

        public bool isDone { get { return m_op != null && m_op.isDone; } }

        public bool isNetworkError { get { return isDone && m_networkError; } }

        public bool isHttpError { get { return isDone && !m_networkError && m_code >= 400; } }

        public string error { get { return isDone ? m_error : null; } }

        public float downloadProgress { get { return isDone ? 1f : m_progress; } }

        public void Abort()
        {
            if (m_op == null || isDone)
                return;
            m_aborted = true;
            m_cancel.Cancel();
        }

        public void Dispose()
        {
            Abort();
        }

        async Task Run()
        {
            try
            {
                if (m_url.StartsWith("file://") || Path.IsPathRooted(m_url))
                {
                    string path = m_url.StartsWith("file://") ? new Uri(m_url).LocalPath : m_url;
                    if (!File.Exists(path))
                        throw new HttpRequestException();
                    Finish(200, await File.ReadAllBytesAsync(path, m_cancel.Token));
                    return;
                }
                Uri uri = Resolve();
                if (uri == null)
                {
                    Fail("Cannot resolve destination host");
                    return;
                }
                var msg = new HttpRequestMessage(new HttpMethod(m_method), uri);
                if (m_body != null)
                    msg.Content = new ByteArrayContent(m_body);
                foreach (KeyValuePair<string, string> h in m_headers)
                {
                    if (msg.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        msg.Content.Headers.Remove(h.Key);
                        msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    else
                    {
                        msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
                using (HttpResponseMessage resp = await s_client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, m_cancel.Token))
                {
                    long length = resp.Content.Headers.ContentLength ?? -1;
                    var data = new MemoryStream();
                    using (Stream s = await resp.Content.ReadAsStreamAsync(m_cancel.Token))
                    {
                        byte[] buf = new byte[16384];
                        int n;
                        while ((n = await s.ReadAsync(buf, 0, buf.Length, m_cancel.Token)) > 0)
                        {
                            data.Write(buf, 0, n);
                            if (length > 0)
                                m_progress = Math.Min(1f, (float)data.Length / length);
                        }
                    }
                    int code = (int)resp.StatusCode;
                    Finish(code, data.ToArray());
                    if (code >= 400)
                        m_error = string.Format("HTTP/1.1 {0} {1}", code, resp.ReasonPhrase);
                }
            }
            catch (OperationCanceledException)
            {
                Fail(m_aborted ? "Request aborted" : "Request timeout");
            }
            catch (Exception)
            {
                Fail("Cannot connect to destination host");
            }
        }

        Uri Resolve()
        {
            Uri uri;
            if (!Uri.TryCreate(m_url, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                return null;
            string mapped;
            if (s_hosts.TryGetValue(uri.Host, out mapped) && !Uri.TryCreate(mapped + uri.PathAndQuery, UriKind.Absolute, out uri))
                return null;
            return uri.IsLoopback ? uri : null;
        }

        void Finish(long code, byte[] data)
        {
            m_code = code;
            downloadHandler.m_data = data;
        }

        void Fail(string message)
        {
            m_networkError = true;
            m_error = message;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        readonly UnityWebRequest m_request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            m_request = request;
        }

        internal override void Tick()
        {
            m_progress = m_request.downloadProgress;
            if (m_request.m_task.IsCompleted)
            {
                m_progress = 1f;
                m_isDone = true;
            }
        }
    }

    public class DownloadHandler
    {
        internal byte[] m_data;

        public byte[] data { get { return m_data; } }

        public string text { get { return m_data == null ? null : Encoding.UTF8.GetString(m_data); } }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UploadHandler
    {
        internal byte[] m_data;
    }

    /// <summary>The request body, sent as given.</summary>
    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            m_data = data;
        }
    }
}
