// Part of the engine stand-in: web requests, done for real over HTTP. SendWebRequest runs the
// request to completion before it returns (a shared client with a 5 s timeout).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text;
        public byte[] data;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST";

        // Loopback addresses never go through a proxy set in the environment.
        sealed class LoopbackBypass : IWebProxy
        {
            readonly IWebProxy m_Inner = HttpClient.DefaultProxy;
            public ICredentials Credentials { get => m_Inner.Credentials; set => m_Inner.Credentials = value; }
            public Uri GetProxy(Uri uri) => m_Inner.GetProxy(uri);
            public bool IsBypassed(Uri uri) => uri.IsLoopback || m_Inner.IsBypassed(uri);
        }
        /// <summary>
        /// Requests here give up after a fixed 5 s with no way to change it, while Unity's
        /// UnityWebRequest.timeout defaults to 0, meaning no timeout.
        /// </summary>
        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { Proxy = new LoopbackBypass() }) { Timeout = TimeSpan.FromSeconds(5) };

        public string url;
        public string method;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }
        public Result result { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        public DownloadHandler downloadHandler = new DownloadHandler();
        byte[] m_Body;
        string m_ContentType;
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();

        public UnityWebRequest() { method = kHttpVerbGET; }
        public UnityWebRequest(string url, string method = kHttpVerbGET) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET);
        /// <summary>
        /// Unity URL-encodes postData before it sends it with this overload; this stub sends the
        /// string's UTF-8 bytes unchanged.
        /// </summary>
        public static UnityWebRequest Post(string uri, string postData) => Post(uri, postData, "application/x-www-form-urlencoded");
        public static UnityWebRequest Post(string uri, string postData, string contentType) =>
            new UnityWebRequest(uri, kHttpVerbPOST) { m_Body = Encoding.UTF8.GetBytes(postData ?? ""), m_ContentType = contentType };

        public void SetRequestHeader(string name, string value) => m_Headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                using (var request = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (m_Body != null)
                    {
                        request.Content = new ByteArrayContent(m_Body);
                        if (!string.IsNullOrEmpty(m_ContentType)) request.Content.Headers.TryAddWithoutValidation("Content-Type", m_ContentType);
                    }
                    foreach (var h in m_Headers)
                        if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value)) request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using (var response = s_Client.Send(request))
                    {
                        responseCode = (long)response.StatusCode;
                        var data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                        downloadHandler.data = data;
                        downloadHandler.text = Encoding.UTF8.GetString(data);
                        if (response.IsSuccessStatusCode) result = Result.Success;
                        else
                        {
                            result = Result.ProtocolError;
                            error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                downloadHandler.data = new byte[0];
                downloadHandler.text = "";
                result = Result.ConnectionError;
                error = e is HttpRequestException ? "Cannot connect to destination host"
                    : e is OperationCanceledException ? "Request timeout" : e.Message;
            }
            isDone = true;
            return new UnityWebRequestAsyncOperation { isDone = true, webRequest = this };
        }

        /// <summary>
        /// Dispose does nothing in this stub, while Unity's releases the request's native resources
        /// and aborts a request still in flight.
        /// </summary>
        public void Dispose() { }
    }
}
