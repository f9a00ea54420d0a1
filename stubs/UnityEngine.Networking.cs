// Stand-in for UnityWebRequest: sends real HTTP through the framework's HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public sealed class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbPOST = "POST";

        private readonly string _url;
        private readonly string _method;
        private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();

        public UnityWebRequest(string url, string method)
        {
            _url = url;
            _method = method;
        }

        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public CertificateHandler certificateHandler { get; set; }

        /// <summary>Seconds; 0 waits for ever.</summary>
        public int timeout { get; set; }

        public Result result { get; private set; }

        public string error { get; private set; }

        public long responseCode { get; private set; }

        public void SetRequestHeader(string name, string value) => _headers[name] = value;

        /// <summary>
        /// Each call starts a fresh request here; Unity throws when a request is sent a second
        /// time.
        /// </summary>
        public AsyncOperation SendWebRequest() => new AsyncOperation(SendAsync());

        private async Task SendAsync()
        {
            using var handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) =>
                    certificateHandler == null ? errors == SslPolicyErrors.None : certificateHandler.Validate(certificate.RawData)
            };
            using var client = new HttpClient(handler)
            {
                Timeout = timeout > 0 ? TimeSpan.FromSeconds(timeout) : Timeout.InfiniteTimeSpan
            };
            using var request = new HttpRequestMessage(new HttpMethod(_method), _url);
            if (uploadHandler != null)
            {
                request.Content = new ByteArrayContent(uploadHandler.Data);
                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType);
            }

            foreach (KeyValuePair<string, string> header in _headers)
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            try
            {
                using HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false);
                responseCode = (long)response.StatusCode;
                string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (downloadHandler != null)
                {
                    downloadHandler.text = body;
                }

                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                error = response.IsSuccessStatusCode ? null : $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                result = Result.ConnectionError;
                error = e.Message;
            }
        }

        /// <summary>
        /// Does nothing here; Unity's Dispose frees the request's native memory and, by default,
        /// disposes its upload, download and certificate handlers.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public abstract class UploadHandler
    {
        internal byte[] Data { get; set; }

        public string contentType { get; set; } = "application/octet-stream";
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            Data = data;
        }
    }

    public abstract class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public abstract class CertificateHandler
    {
        /// <summary>Consulted for https when set: true accepts the server's certificate.</summary>
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;

        internal bool Validate(byte[] certificateData) => ValidateCertificate(certificateData);
    }
}
