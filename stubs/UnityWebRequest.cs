// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity's HTTP client): really sends the request, with .NET's
// HttpClient, to the address it is given, and exposes the answer the way Unity does (isDone, error,
// downloadHandler.text, uploadProgress).
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    /// <summary>
    /// Unity's operation derives from AsyncOperation and has progress and a completed event, while
    /// this one only exposes the request and isDone.
    /// </summary>
    public class UnityWebRequestAsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public bool isDone { get { return webRequest.isDone; } }
    }

    public class UnityWebRequest
    {
        /// <summary>
        /// Every request here gives up after 30 seconds and reports "Request timeout". Unity's own
        /// timeout defaults to zero, which means no limit.
        /// </summary>
        static readonly HttpClient m_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        readonly HttpMethod m_Method;
        readonly WWWForm m_Form;
        Task m_Task;
        long m_Sent, m_ToSend;

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public string error { get; private set; }
        public bool isDone { get { return m_Task != null && m_Task.IsCompleted; } }

        public float uploadProgress
        {
            get
            {
                if (m_Task == null) return 0;
                if (isDone || m_ToSend == 0) return isDone ? 1 : 0;
                return (float)Interlocked.Read(ref m_Sent) / m_ToSend;
            }
        }

        UnityWebRequest(string Url, HttpMethod Method, WWWForm Form)
        {
            url = Url;
            m_Method = Method;
            m_Form = Form;
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, HttpMethod.Get, null); }
        public static UnityWebRequest Post(string uri, WWWForm formData) { return new UnityWebRequest(uri, HttpMethod.Post, formData); }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Calling this a second time sends nothing and returns a new operation on the request
            // already running, whereas Unity throws an InvalidOperationException when a request is
            // sent twice.
            if (m_Task == null)
                m_Task = Run();
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        async Task Run()
        {
            try
            {
                var Message = new HttpRequestMessage(m_Method, url);
                if (m_Form != null)
                {
                    HttpContent Content = m_Form.GetContent();
                    byte[] Body = await Content.ReadAsByteArrayAsync();
                    m_ToSend = Body.Length;
                    var Counted = new StreamContent(new CountingStream(Body, this));
                    foreach (var Header in Content.Headers)
                        Counted.Headers.TryAddWithoutValidation(Header.Key, Header.Value);
                    Message.Content = Counted;
                }
                using (HttpResponseMessage Response = await m_Client.SendAsync(Message))
                {
                    downloadHandler.text = await Response.Content.ReadAsStringAsync();
                    if (!Response.IsSuccessStatusCode)
                        error = "HTTP/1.1 " + (int)Response.StatusCode + " " + Response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e is TaskCanceledException ? "Request timeout" : e.GetBaseException().Message;
            }
        }

        // The body as it goes out, counting the bytes for uploadProgress.
        class CountingStream : MemoryStream
        {
            readonly UnityWebRequest m_Request;

            internal CountingStream(byte[] Body, UnityWebRequest Request) : base(Body, false) { m_Request = Request; }

            public override int Read(byte[] buffer, int offset, int count)
            {
                int n = base.Read(buffer, offset, count);
                Interlocked.Add(ref m_Request.m_Sent, n);
                return n;
            }

            public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                int n = await base.ReadAsync(buffer, offset, count, cancellationToken);
                Interlocked.Add(ref m_Request.m_Sent, n);
                return n;
            }

            public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
            {
                int n = await base.ReadAsync(buffer, cancellationToken);
                Interlocked.Add(ref m_Request.m_Sent, n);
                return n;
            }
        }
    }
}
