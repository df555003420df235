// Stand-in for the game's HTTP servers, on 127.0.0.1: the package server (the files of a folder) and
// the speech service's token and recognition requests (the text is computed from the audio received).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Servers
{
    public sealed class HttpServer : IDisposable
    {
        readonly string m_root;
        readonly string m_apiKey;
        readonly string m_secretKey;
        readonly HashSet<string> m_tokens = new HashSet<string>();
        HttpListener m_listener;
        int m_count;

        /// <summary>Serves the files under folder (null: none); the speech service knows one client,
        /// apiKey and secretKey (null: none, so every token request fails).</summary>
        public HttpServer(string folder, string apiKey = null, string secretKey = null)
        {
            m_root = folder == null ? null : Path.GetFullPath(folder);
            m_apiKey = apiKey;
            m_secretKey = secretKey;
        }

        public int port { get; private set; }

        public string baseUrl { get { return "http://127.0.0.1:" + port; } }

        /// <summary>Listens on a free port.</summary>
        public void Start()
        {
            for (int attempt = 0; ; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                m_listener = new HttpListener();
                m_listener.Prefixes.Add(baseUrl + "/");
                try
                {
                    m_listener.Start();
                    break;
                }
                catch (HttpListenerException) when (attempt < 5)
                {
                }
            }
            HttpListener listener = m_listener;
            Task.Run(() => Serve(listener));
        }

        public void Stop()
        {
            if (m_listener != null)
                m_listener.Close();
            m_listener = null;
        }

        public void Dispose()
        {
            Stop();
        }

        async Task Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Answer(ctx));
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            byte[] body;
            int status;
            try
            {
                string path = ctx.Request.Url.AbsolutePath;
                if (path == "/oauth/2.0/token")
                    status = Token(ctx.Request, out body);
                else if (path == "/server_api")
                    status = Recognize(ctx.Request, out body);
                else
                    status = ServeFile(Uri.UnescapeDataString(path), out body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }
            catch (Exception)
            {
                ctx.Response.Abort();
            }
        }

        int ServeFile(string path, out byte[] body)
        {
            string full = m_root == null ? null : Path.GetFullPath(Path.Combine(m_root, path.TrimStart('/')));
            if (full == null || !full.StartsWith(m_root + Path.DirectorySeparatorChar) || !File.Exists(full))
            {
                body = Encoding.UTF8.GetBytes("Not Found");
                return 404;
            }
            body = File.ReadAllBytes(full);
            return 200;
        }

        /// <summary>The token request: grant_type=client_credentials with the known client's keys.</summary>
        int Token(HttpListenerRequest req, out byte[] body)
        {
            string id = req.QueryString["client_id"];
            string secret = req.QueryString["client_secret"];
            // Any missing or wrong grant_type, id or secret gets the same 401 invalid_client
            // answer, and a null apiKey refuses every client.
            if (req.QueryString["grant_type"] != "client_credentials" || m_apiKey == null || id != m_apiKey || secret != m_secretKey)
            {
                body = Json(new { error = "invalid_client", error_description = "unknown client id or secret" });
                return 401;
            }
            string token;
            lock (m_tokens)
            {
                token = Hash(id + ":" + secret + ":" + ++m_count);
                m_tokens.Add(token);
            }
            // expires_in is only reported: a token stays in m_tokens until the process ends, so
            // Recognize never refuses one for age, unlike the service, whose tokens lapse.
            body = Json(new
            {
                access_token = token,
                session_key = Hash(token + ":session_key"),
                refresh_token = Hash(token + ":refresh_token"),
                session_secret = Hash(token + ":session_secret"),
                expires_in = 2592000
            });
            return 200;
        }

        /// <summary>The recognition request: its body is the 16-bit PCM, answered with its length in
        /// seconds and its peak sample, ending in "，" as the service ends a sentence; no audio, no
        /// result.</summary>
        int Recognize(HttpListenerRequest req, out byte[] body)
        {
            string token = req.QueryString["token"];
            int sn;
            lock (m_tokens)
            {
                if (token == null || !m_tokens.Contains(token))
                {
                    body = Json(new { err_no = 3302, err_msg = "authentication failed", sn = "", result = (string[])null });
                    return 401;
                }
                sn = ++m_count;
            }
            var raw = new MemoryStream();
            req.InputStream.CopyTo(raw);
            byte[] pcm = raw.ToArray();
            // The rate comes only from a rate= part of the Content-Type and is 16000 when there is
            // none. A value that does not parse leaves rate at 0, and Math.Max then divides by 1.
            // For example, a 32000-byte body at rate 16000 is 16000 samples and gives "1.00 s".
            int rate = 16000;
            string type = req.ContentType ?? string.Empty;
            int at = type.IndexOf("rate=", StringComparison.Ordinal);
            if (at >= 0)
                int.TryParse(type.Substring(at + 5).Split(';')[0], out rate);
            // The format is not checked: the body is read as 16-bit samples in the machine's byte
            // order, and an odd last byte is dropped, where the service decodes the audio and
            // recognises speech.
            int samples = pcm.Length / 2;
            int peak = 0;
            for (int i = 0; i < samples; i++)
                peak = Math.Max(peak, Math.Abs((int)BitConverter.ToInt16(pcm, i * 2)));
            string[] result = samples == 0 ? new string[0] : new[] { string.Format("{0:0.00} s peak {1}，", (double)samples / Math.Max(rate, 1), peak) };
            body = Json(new { err_no = 0, err_msg = "success.", sn = sn.ToString(), result = result });
            return 200;
        }

        static string Hash(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }

        static byte[] Json(object value)
        {
            return JsonSerializer.SerializeToUtf8Bytes(value);
        }
    }
}
