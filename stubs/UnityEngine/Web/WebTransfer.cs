// Stand-in for the engine's download backend behind WWW and UnityWebRequest: a GET on a background task, through HttpClient for http/https and file reads for file:// URLs and plain paths.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal sealed class WebTransfer
    {
        static readonly HttpClient s_Http = new HttpClient();

        readonly string m_Url;
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        readonly ManualResetEventSlim m_Finished = new ManualResetEventSlim(false);
        readonly object m_Lock = new object();
        readonly MemoryStream m_Buffer = new MemoryStream();
        readonly bool m_IsLocal;
        readonly string m_LocalPath;
        readonly Uri m_Uri;
        readonly string m_UrlError;

        long m_Received;
        long m_Length = -1;
        long m_ResponseCode;
        string m_ReasonPhrase;
        string m_Charset;
        string m_NetworkError;
        byte[] m_Data;
        volatile bool m_Done;
        bool m_Started;

        internal WebTransfer(string url)
        {
            m_Url = url ?? "";
            Uri uri;
            if (Uri.TryCreate(m_Url, UriKind.Absolute, out uri))
            {
                if (uri.IsFile)
                {
                    m_IsLocal = true;
                    m_LocalPath = uri.LocalPath;
                }
                else if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                {
                    m_Uri = uri;
                }
                else
                {
                    m_UrlError = "Unsupported Protocol";
                }
            }
            else if (m_Url.Contains("://"))
            {
                m_UrlError = "Malformed URL";
            }
            else
            {
                // A plain path, absolute or relative to the working folder, is read as a local file.
                m_IsLocal = true;
                m_LocalPath = m_Url;
            }
        }

        internal string url { get { return m_Url; } }

        /// <summary>Whether the transfer reads a local file; the engine lets a caller block on those.</summary>
        internal bool IsLocal { get { return m_IsLocal; } }

        internal bool IsDone { get { return m_Done; } }

        /// <summary>The transport error once done (no connection, no file, aborted...), null when a response came.</summary>
        internal string NetworkError { get { return m_Done ? m_NetworkError : null; } }

        internal long ResponseCode { get { return Interlocked.Read(ref m_ResponseCode); } }

        internal string ReasonPhrase { get { return m_ReasonPhrase; } }

        internal long Received { get { return Interlocked.Read(ref m_Received); } }

        internal float Progress
        {
            get
            {
                if (m_Done) return 1f;
                long length = Interlocked.Read(ref m_Length);
                if (length <= 0) return 0f;
                return Mathf.Clamp01((float)Received / length);
            }
        }

        /// <summary>The bytes received so far; all of them once done.</summary>
        internal byte[] Data
        {
            get
            {
                if (m_Done) return m_Data;
                lock (m_Lock) { return m_Buffer.ToArray(); }
            }
        }

        /// <summary>The body decoded with the charset the response names, UTF-8 otherwise.</summary>
        internal string Text
        {
            get
            {
                byte[] data = Data;
                if (data == null) return null;
                Encoding encoding = Encoding.UTF8;
                if (!string.IsNullOrEmpty(m_Charset))
                {
                    try { encoding = Encoding.GetEncoding(m_Charset.Trim('"')); }
                    catch (ArgumentException) { encoding = Encoding.UTF8; }
                }
                return encoding.GetString(data);
            }
        }

        internal void Start()
        {
            if (m_Started) return;
            m_Started = true;
            Task.Run(Run);
        }

        /// <summary>Blocks the caller until the transfer has ended.</summary>
        internal void Wait()
        {
            if (m_Started) m_Finished.Wait();
        }

        /// <summary>Stops a running transfer; it ends with the error "Request aborted".</summary>
        internal void Abort()
        {
            if (m_Done) return;
            try { m_Cancel.Cancel(); }
            catch (ObjectDisposedException) { }
        }

        async Task Run()
        {
            string error = null;
            try
            {
                if (m_UrlError != null) error = m_UrlError;
                else if (m_IsLocal) await ReadFile();
                else await Download();
            }
            catch (OperationCanceledException)
            {
                error = m_Cancel.IsCancellationRequested ? "Request aborted" : "Request timeout";
            }
            catch (HttpRequestException e)
            {
                error = Describe(e);
            }
            catch (FileNotFoundException)
            {
                error = "Cannot connect to destination host";
            }
            catch (DirectoryNotFoundException)
            {
                error = "Cannot connect to destination host";
            }
            catch (UnauthorizedAccessException)
            {
                error = "Access denied";
            }
            catch (IOException)
            {
                error = m_IsLocal ? "Unable to read data" : "Failed to receive data";
            }
            catch (Exception)
            {
                error = "Unknown Error";
            }
            lock (m_Lock) { m_Data = m_Buffer.ToArray(); }
            m_NetworkError = error;
            m_Done = true;
            m_Finished.Set();
        }

        async Task ReadFile()
        {
            using (FileStream stream = new FileStream(m_LocalPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 81920, true))
            {
                Interlocked.Exchange(ref m_Length, stream.Length);
                await Copy(stream);
            }
        }

        async Task Download()
        {
            using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, m_Uri))
            using (HttpResponseMessage response = await s_Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token))
            {
                m_ReasonPhrase = response.ReasonPhrase;
                m_Charset = response.Content.Headers.ContentType != null ? response.Content.Headers.ContentType.CharSet : null;
                Interlocked.Exchange(ref m_Length, response.Content.Headers.ContentLength ?? -1);
                Interlocked.Exchange(ref m_ResponseCode, (long)response.StatusCode);
                using (Stream stream = await response.Content.ReadAsStreamAsync(m_Cancel.Token))
                {
                    await Copy(stream);
                }
            }
        }

        async Task Copy(Stream stream)
        {
            byte[] chunk = new byte[81920];
            int read;
            while ((read = await stream.ReadAsync(chunk, 0, chunk.Length, m_Cancel.Token)) > 0)
            {
                lock (m_Lock) { m_Buffer.Write(chunk, 0, read); }
                Interlocked.Add(ref m_Received, read);
            }
        }

        /// <summary>The engine's wording for a request that got no response.</summary>
        static string Describe(HttpRequestException e)
        {
            switch (e.HttpRequestError)
            {
                case HttpRequestError.NameResolutionError: return "Cannot resolve destination host";
                case HttpRequestError.ConnectionError: return "Cannot connect to destination host";
                case HttpRequestError.SecureConnectionError: return "Unable to complete SSL connection";
                case HttpRequestError.ProxyTunnelError: return "Cannot resolve proxy";
                case HttpRequestError.ResponseEnded: return "Received no data in response";
                case HttpRequestError.InvalidResponse: return "Failed to receive data";
                default: return "Unknown Error";
            }
        }
    }
}
