// Stand-in for UnityWebRequest; a setting (PORTAL_URL) points the game's https://*.example hosts at the local stand-in portal.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, HttpMethod.Get, null) { downloadHandler = new DownloadHandlerTexture() };
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        /// <summary>
        /// Requests time out after ten seconds here, whereas Unity's timeout defaults to zero,
        /// meaning none.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        static bool registered;
        readonly string url;
        readonly HttpMethod method;
        readonly WWWForm form;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; internal set; } = new DownloadHandler();

        internal UnityWebRequest(string url, HttpMethod method, WWWForm form) { this.url = url; this.method = method; this.form = form; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, HttpMethod.Get, null);
        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, HttpMethod.Post, formData);
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        /// <summary>The game's https://*.example hosts go to the stand-in portal that PORTAL_URL names; unset, they are unreachable.</summary>
        internal static string Route(string address)
        {
            string portal = Environment.GetEnvironmentVariable("PORTAL_URL");
            var uri = new Uri(address);
            if (string.IsNullOrEmpty(portal) || !uri.Host.EndsWith(".example")) return address;
            return portal.TrimEnd('/') + uri.PathAndQuery;
        }

        class Redirect : IWebRequestCreate
        {
            public WebRequest Create(Uri uri) => WebRequest.CreateDefault(new Uri(Route(uri.ToString())));
        }

        internal static void Setup()
        {
            if (registered) return;
            registered = true;
            foreach (var host in new[] { "game-portal", "cloud", "avatars" }) WebRequest.RegisterPrefix($"https://{host}.example/", new Redirect());
        }

        public void Dispose() => downloadHandler = null;

        // Runs at once; the coroutine that yields it goes on next frame.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                var request = new HttpRequestMessage(method, Route(url));
                if (form != null) request.Content = new FormUrlEncodedContent(form.fields);
                using var response = client.Send(request);
                byte[] body = response.Content.ReadAsByteArrayAsync().Result;
                downloadHandler.text = System.Text.Encoding.UTF8.GetString(body);
                if (!response.IsSuccessStatusCode)
                {
                    result = Result.ProtocolError;
                    error = $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}";
                }
                else if (downloadHandler is DownloadHandlerTexture image)
                {
                    byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
                    // Only the PNG signature and the width and height in the header are read.
                    // Pixels are never decoded, and JPEG data, which Unity accepts, fails here.
                    if (body.Length < 24 || !body.Take(8).SequenceEqual(signature))
                    {
                        result = Result.DataProcessingError;
                        error = "Failed to decode texture";
                    }
                    else
                    {
                        image.texture = new Texture2D(System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(body.AsSpan(16)), System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(body.AsSpan(20))) { name = url };
                        result = Result.Success;
                    }
                }
                else result = Result.Success;
            }
            catch (Exception e) when (e is HttpRequestException || e is System.Threading.Tasks.TaskCanceledException || e is UriFormatException || e is InvalidOperationException)
            {
                result = Result.ConnectionError;
                error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
            }
            return new UnityWebRequestAsyncOperation { isDone = true };
        }
    }
}
