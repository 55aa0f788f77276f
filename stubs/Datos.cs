// Stand-in for UnityEngine's JsonUtility and ColorUtility and for UnityEngine.Networking, written
// from the callers in src/: JSON through System.Text.Json (public fields, their initialisers kept),
// HTML colours as #RRGGBB or #RRGGBBAA, and web requests over http(s) through HttpClient.
using System;
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions opciones = new JsonSerializerOptions { IncludeFields = true };
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, opciones);
    }

    public static class ColorUtility
    {
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            // Unity also accepts #RGB, #RGBA and colour names such as red; here any other length
            // or form returns false.
            if (htmlString == null || htmlString.Length != 7 && htmlString.Length != 9 || htmlString[0] != '#') return false;
            var c = new float[] { 0f, 0f, 0f, 1f };
            for (int i = 0; i * 2 + 1 < htmlString.Length; i++)
            {
                if (!byte.TryParse(htmlString.AsSpan(1 + i * 2, 2), NumberStyles.AllowHexSpecifier, null, out byte b)) return false;
                c[i] = b / 255f;
            }
            color = new Color(c[0], c[1], c[2], c[3]);
            return true;
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task tarea;
        public override bool isDone => tarea.IsCompleted;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        /// <summary>
        /// A request that takes over ten seconds ends as ConnectionError, whereas Unity's requests
        /// have no timeout unless one is set.
        /// </summary>
        static readonly HttpClient cliente = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly string url;

        public Result result { get; private set; } = Result.InProgress;
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        UnityWebRequest(string url) => this.url = url;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public UnityWebRequestAsyncOperation SendWebRequest() =>
            new UnityWebRequestAsyncOperation { tarea = Task.Run(Bajar) };

        async Task Bajar()
        {
            try
            {
                using var respuesta = await cliente.GetAsync(url);
                if (!respuesta.IsSuccessStatusCode) { result = Result.ProtocolError; return; }
                downloadHandler.data = await respuesta.Content.ReadAsByteArrayAsync();
                result = Result.Success;
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                result = Result.ConnectionError;
            }
        }

        public void Dispose() { }
    }
}
