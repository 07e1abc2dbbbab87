// Stand-in of UnityEngine.Networking: a UnityWebRequest hands the request to HttpClient. The origins named in
// the game's code (https://NAME.example) are sent to LAYESTA_SERVICE_ORIGIN (default http://127.0.0.1:5080),
// keeping path and query, with the original host in the X-Original-Host header: nothing leaves this machine.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] received;
        public byte[] data => received;
        public string text => received == null ? null : Encoding.UTF8.GetString(received);
        internal virtual void Receive(byte[] bytes) { received = bytes; }
        public void Dispose() { }
    }
    public class DownloadHandlerBuffer : DownloadHandler { }
    public class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        public bool removeFileOnAbort;
        public DownloadHandlerFile(string path) { this.path = path; }
        /// <summary>
        /// The file is written once, after the whole body is in memory; Unity's DownloadHandlerFile
        /// writes to disk as data arrives.
        /// </summary>
        internal override void Receive(byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllBytes(path, bytes);
        }
    }
    public class UploadHandler : IDisposable
    {
        internal byte[] payload;
        public void Dispose() { }
    }
    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { payload = data; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST";
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(Settings.Int("LAYESTA_HTTP_TIMEOUT_SECONDS", 30)) };
        readonly System.Collections.Generic.Dictionary<string, string> headers = new System.Collections.Generic.Dictionary<string, string>();
        Task task;
        long received, expected = -1;
        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone => task != null && task.IsCompleted;
        public float downloadProgress => isDone ? 1f : expected > 0 ? (float)received / expected : 0f;

        public UnityWebRequest() { }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        /// <summary>Where a request to this URL goes: *.example origins to the local stand-in of the services.</summary>
        public static Uri Route(string url, out string originalHost)
        {
            var uri = new Uri(url);
            originalHost = null;
            if (uri.Host.EndsWith(".example", StringComparison.OrdinalIgnoreCase))
            {
                originalHost = uri.Host;
                var origin = new Uri(Settings.String("LAYESTA_SERVICE_ORIGIN", "http://127.0.0.1:5080"));
                return new UriBuilder(uri) { Scheme = origin.Scheme, Host = origin.Host, Port = origin.Port }.Uri;
            }
            return uri;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            task = Task.Run(Send);
            op.doneWhen = () => task.IsCompleted;
            return op;
        }

        async Task Send()
        {
            try
            {
                var target = Route(url, out var host);
                var request = new HttpRequestMessage(new HttpMethod(method), target);
                if (host != null) request.Headers.TryAddWithoutValidation("X-Original-Host", host);
                if (uploadHandler?.payload != null)
                {
                    request.Content = new ByteArrayContent(uploadHandler.payload);
                }
                foreach (var h in headers)
                {
                    if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        if (request.Content == null) continue;
                        request.Content.Headers.Remove(h.Key);
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    else request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                {
                    responseCode = (long)response.StatusCode;
                    expected = response.Content.Headers.ContentLength ?? -1;
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var buffer = new MemoryStream())
                    {
                        var chunk = new byte[16384];
                        int n;
                        while ((n = await stream.ReadAsync(chunk, 0, chunk.Length)) > 0)
                        {
                            buffer.Write(chunk, 0, n);
                            received += n;
                        }
                        downloadHandler?.Receive(buffer.ToArray());
                    }
                    if (!response.IsSuccessStatusCode) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e is TaskCanceledException ? "Request timeout" : "Cannot connect to destination host";
                Debug.Log("UnityWebRequest " + url + ": " + e.Message);
            }
        }

        /// <summary>
        /// Does nothing here: disposeDownloadHandlerOnDispose is not consulted and a running
        /// request is not aborted, whereas Unity's Dispose aborts it and disposes its handlers.
        /// </summary>
        public void Dispose() { }
    }
}
