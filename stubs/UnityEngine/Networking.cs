// Stand-in for Unity's web requests (UnityEngine.Networking): real HTTP GETs. No machine here
// reaches the hosts the game names, so when UNITY_WEB_BASE_URL is set, every request goes to that
// base URL instead, keeping its path and query.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>The picture the response holds, or null when it holds none.</summary>
        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(2, 2);
                return tex.LoadImage(data) ? tex : null;
            }
        }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone => task.IsCompleted;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        static int pInFlight;

        /// <summary>Requests sent and not answered yet, so that the host can give them real time.</summary>
        public static int inFlight => pInFlight;

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone => result != Result.InProgress;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        /// <summary>The address asked: the URL itself, or its path and query on UNITY_WEB_BASE_URL.</summary>
        public static string target(string url)
        {
            string baseUrl = Environment.GetEnvironmentVariable("UNITY_WEB_BASE_URL");
            if (string.IsNullOrEmpty(baseUrl) || !Uri.TryCreate(url, UriKind.Absolute, out Uri u))
                return url;
            return baseUrl.TrimEnd('/') + u.PathAndQuery;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            return new UnityWebRequestAsyncOperation { webRequest = this, task = send() };
        }

        async Task send()
        {
            System.Threading.Interlocked.Increment(ref pInFlight);
            try
            {
                using HttpResponseMessage response = await client.GetAsync(target(url));
                responseCode = (long)response.StatusCode;
                downloadHandler.data = await response.Content.ReadAsByteArrayAsync();
                if (response.IsSuccessStatusCode)
                {
                    result = Result.Success;
                }
                else
                {
                    error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                    result = Result.ProtocolError;
                }
            }
            catch (Exception e)
            {
                error = e.InnerException?.Message ?? e.Message;
                result = Result.ConnectionError;
            }
            finally
            {
                System.Threading.Interlocked.Decrement(ref pInFlight);
            }
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerTexture() };
    }
}
