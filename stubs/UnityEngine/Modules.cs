// Stand-in for the Unity engine's UI, scene and networking modules (not Unity's code), with only the
// members this project calls. Web requests hand on to HttpClient, JSON to System.Text.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine.UI
{
    public class Graphic : Component
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class InputField : Component
    {
        public string text = "";
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    /// <summary>
    /// A scene is built by Host.Scenes at once; the objects made meanwhile belong to it, and those made
    /// later to the first scene loaded, as in Unity's active scene.
    /// </summary>
    public static class SceneManager
    {
        static string active, building;

        internal static string current => building ?? active;

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                Roots(null).ForEach(Object.Destroy);
                active = sceneName;
            }
            building = sceneName;
            Host.Scenes[sceneName]();
            building = null;
            return new AsyncOperation();
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            Roots(sceneName).ForEach(Object.Destroy);
            return new AsyncOperation();
        }

        static List<GameObject> Roots(string sceneName) =>
            GameObject.all.Where(g => g.transform.parent == null && (sceneName == null || g.sceneName == sceneName)).ToList();
    }
}

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        internal byte[] data;
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly HttpRequestMessage message;
        readonly List<(string name, string value)> headers = new List<(string, string)>();
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;

        public UnityWebRequest(string url, string method) => message = new HttpRequestMessage(new HttpMethod(method), url);

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public bool isHttpError { get; private set; }

        public bool isNetworkError { get; private set; }

        public string error { get; private set; }

        public void SetRequestHeader(string name, string value) => headers.Add((name, value));

        /// <summary>Sends at once: the request has finished when this returns.</summary>
        public AsyncOperation SendWebRequest()
        {
            if (uploadHandler != null)
                message.Content = new ByteArrayContent(uploadHandler.data);
            foreach (var (name, value) in headers)
                if (!message.Headers.TryAddWithoutValidation(name, value))
                    message.Content?.Headers.TryAddWithoutValidation(name, value);
            try
            {
                using var response = client.Send(message);
                isHttpError = !response.IsSuccessStatusCode;
                error = isHttpError ? $"HTTP/1.1 {(int)response.StatusCode} {response.ReasonPhrase}" : null;
                if (downloadHandler != null)
                    downloadHandler.text = response.Content.ReadAsStringAsync().Result;
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                isNetworkError = true;
                error = e.Message;
            }
            return new AsyncOperation();
        }

        public void Dispose() => message.Dispose();
    }
}

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }
}
