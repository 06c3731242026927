// Stand-in for Unity's runtime services: Time, Input, Screen, Application, Debug, PlayerPrefs, Resources,
// AssetBundle, SystemInfo, Handheld, WWW and the Android bridge. Plain: a result is computed only where the
// game reads one back; the rest is held or logged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Each frame counts as exactly 1/60 s of game time (scaled) and of realtimeSinceStartup
        /// (unscaled); Unity measures the real time between frames.
        /// </summary>
        const float frame = 1f / 60f;
        public static float timeScale { get; set; } = 1;
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            deltaTime = frame * timeScale;
            time += deltaTime;
            realtimeSinceStartup += frame;
            frameCount++;
        }

        internal static void Reset() { timeScale = 1; deltaTime = 0; time = 0; realtimeSinceStartup = 0; frameCount = 0; }
    }

    public enum KeyCode { None, A, Escape, Home, Pause, LeftArrow, RightArrow, UpArrow, DownArrow, Return, Space }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly HashSet<string> buttons = new HashSet<string>();
        static readonly List<Touch> touchList = new List<Touch>();

        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }
        public static bool GetButtonDown(string buttonName) { return buttons.Contains(buttonName); }
        /// <summary>
        /// GetButton is true only in the frame the host pressed the button, as GetButtonDown is;
        /// Unity keeps it true while the button is held.
        /// </summary>
        public static bool GetButton(string buttonName) { return buttons.Contains(buttonName); }
        public static int touchCount { get { return touchList.Count; } }
        public static Touch[] touches { get { return touchList.ToArray(); } }
        public static Touch GetTouch(int index) { return touchList[index]; }

        /// <summary>Host: a key (KeyCode name) or joystick button (e.g. jb3, jStart) down in the next frame.</summary>
        public static void Press(string name)
        {
            if (Enum.TryParse(name, out KeyCode key)) keys.Add(key); else buttons.Add(name);
        }

        /// <summary>Host: a touch as the next frame sees it.</summary>
        public static void SetTouch(Touch touch) { touchList.Add(touch); }

        internal static void EndFrame() { keys.Clear(); buttons.Clear(); touchList.Clear(); }
        internal static void Clear() { EndFrame(); }
    }

    public struct Resolution { public int width, height; }
    public enum ScreenOrientation { Portrait, LandscapeLeft, LandscapeRight, AutoRotation }
    public static class SleepTimeout { public const int NeverSleep = -1; }

    public static class Screen
    {
        /// <summary>
        /// The screen size and dpi are fixed here; Unity reports the device's.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
        public static float dpi { get { return 160; } }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
        public static int sleepTimeout { get; set; }
        public static ScreenOrientation orientation { get; set; }
    }

    public enum RuntimePlatform { WindowsEditor, LinuxPlayer, Android, IPhonePlayer, WebGLPlayer }
    public enum SystemLanguage { Chinese, ChineseSimplified, ChineseTraditional, English, Japanese }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>
        /// Always LinuxPlayer, and version below is fixed, where Unity reports the running platform
        /// and the built app's version.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string version { get { return "1.9.6"; } }
        public static int targetFrameRate { get; set; }

        /// <summary>
        /// Taken from env MUSYNC_DATA, else .musync under the user's home, and each read creates
        /// the folder; Unity uses a per-platform location of its own.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("MUSYNC_DATA");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".musync");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "Assets", "StreamingAssets"); } }
        internal static string resourcesPath { get { return Path.Combine(AppContext.BaseDirectory, "Assets", "Resources"); } }

        /// <summary>
        /// From env MUSYNC_LANGUAGE when it names a SystemLanguage, else English, rather than the
        /// device's language as in Unity.
        /// </summary>
        public static SystemLanguage systemLanguage
        {
            get { return Enum.TryParse(Environment.GetEnvironmentVariable("MUSYNC_LANGUAGE"), out SystemLanguage l) ? l : SystemLanguage.English; }
        }

        /// <summary>LAN, unless env MUSYNC_NETWORK names another NetworkReachability.</summary>
        public static NetworkReachability internetReachability
        {
            get { return Enum.TryParse(Environment.GetEnvironmentVariable("MUSYNC_NETWORK"), out NetworkReachability n) ? n : NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        /// <summary>
        /// Nothing opens here; Unity hands the address to the system's browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("[Application] OpenURL " + url); }
        public static void Quit() { Debug.Log("[Application] Quit"); Engine.Quit(); }
        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger
    {
        ILogHandler logHandler { get; set; }
    }

    sealed class Logger : ILogger, ILogHandler
    {
        public ILogHandler logHandler { get; set; }
        public Logger() { logHandler = this; }

        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            var text = string.Format(format, args);
            Console.WriteLine(logType == LogType.Log ? text : logType + ": " + text);
        }

        public void LogException(Exception exception, Object context) { Console.WriteLine("Exception: " + exception); }
    }

    public static class Debug
    {
        public static ILogger unityLogger { get; } = new Logger();
        /// <summary>
        /// Always false here; Unity gives true in the Editor and in development builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }
        public static void Log(object message) { unityLogger.logHandler.LogFormat(LogType.Log, null, "{0}", message); }
        public static void LogWarning(object message) { unityLogger.logHandler.LogFormat(LogType.Warning, null, "{0}", message); }
        public static void LogError(object message) { unityLogger.logHandler.LogFormat(LogType.Error, null, "{0}", message); }
        public static void LogException(Exception exception) { unityLogger.logHandler.LogException(exception, null); }
    }

    /// <summary>Kept in persistentDataPath/PlayerPrefs.json, written at each change.</summary>
    public static class PlayerPrefs
    {
        static string loadedFrom;
        static Dictionary<string, object> values = new Dictionary<string, object>();

        static string File { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                var file = File;
                if (loadedFrom == file) return values;
                loadedFrom = file;
                values = new Dictionary<string, object>();
                if (System.IO.File.Exists(file))
                    foreach (var p in JsonDocument.Parse(System.IO.File.ReadAllText(file)).RootElement.EnumerateObject())
                        values[p.Name] = p.Value.ValueKind == JsonValueKind.Number ? (object)p.Value.GetInt32() : p.Value.GetString();
                return values;
            }
        }

        /// <summary>
        /// The file is rewritten on every Set and DeleteAll; Unity writes its prefs at quit or on
        /// Save.
        /// </summary>
        static void Write() { System.IO.File.WriteAllText(File, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true })); }

        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static void SetInt(string key, int value) { Values[key] = value; Write(); }
        public static void SetString(string key, string value) { Values[key] = value; Write(); }
        public static void DeleteAll() { Values.Clear(); Write(); }
    }

    public class TextAsset : Object
    {
        internal byte[] data;
        public string text { get { return Encoding.UTF8.GetString(data); } }
        public byte[] bytes { get { return data; } }
    }

    public static class Resources
    {
        /// <summary>Resources/&lt;path&gt;.txt or .bytes as a TextAsset, else &lt;path&gt;.png as a blank Sprite, else the asset
        /// of a loaded bundle built from Resources assets (see AssetBundle); null when absent.</summary>
        public static Object Load(string path) { return (Object)LoadText(path) ?? (Object)LoadSprite(path) ?? AssetBundle.Find(path); }

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }

        static TextAsset LoadText(string path)
        {
            foreach (var ext in new[] { ".txt", ".bytes" })
            {
                var file = Path.Combine(Application.resourcesPath, path + ext);
                if (System.IO.File.Exists(file)) return new TextAsset { name = Path.GetFileName(path), data = System.IO.File.ReadAllBytes(file) };
            }
            return null;
        }

        static Sprite LoadSprite(string path)
        {
            return System.IO.File.Exists(Path.Combine(Application.resourcesPath, path + ".png")) ? new Sprite(Path.GetFileName(path)) : null;
        }

        /// <summary>
        /// Does nothing here; Unity frees the asset's memory.
        /// </summary>
        public static void UnloadAsset(Object asset) { }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    /// <summary>
    /// A file under persistentDataPath whose content is its main asset (a TextAsset). A file whose first line is
    /// "UnityFS" (the signature of Unity's bundle files) was also built from assets of the game's Resources, one a
    /// line: its path there, a tab, its text. While it is loaded, Resources.Load finds those: this is how the play
    /// scenes, which load a chart with Resources.Load before they load the song's bundle, find a downloaded song's.
    /// </summary>
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        readonly Dictionary<string, TextAsset> assets = new Dictionary<string, TextAsset>();

        public Object mainAsset { get; private set; }

        public static AssetBundle LoadFromFile(string path)
        {
            if (!System.IO.File.Exists(path)) return null;
            var asset = new TextAsset { name = Path.GetFileNameWithoutExtension(path), data = System.IO.File.ReadAllBytes(path) };
            var bundle = new AssetBundle { name = asset.name, mainAsset = asset };
            var lines = asset.text.Split('\n');
            if (lines[0].TrimEnd('\r') == "UnityFS")
                foreach (var line in lines.Skip(1).Select(l => l.TrimEnd('\r').Split('\t', 2)).Where(l => l.Length == 2))
                    bundle.assets[line[0]] = new TextAsset { name = Path.GetFileName(line[0]), data = Encoding.UTF8.GetBytes(line[1]) };
            loaded.Add(bundle);
            return bundle;
        }

        internal static TextAsset Find(string path)
        {
            foreach (var bundle in loaded)
                if (bundle.assets.TryGetValue(path, out var asset)) return asset;
            return null;
        }

        /// <summary>A fresh start of the game (Engine.Reset) has no bundle loaded.</summary>
        internal static void UnloadAll() { loaded.Clear(); }

        /// <summary>
        /// The argument is ignored: only the bundle's entries leave Resources.Load's search; Unity
        /// with true also destroys objects loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { loaded.Remove(this); }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Built from the machine name; Unity gives an id derived from the device.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return "device-" + Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        /// <summary>
        /// Always true here; Unity answers for the device.
        /// </summary>
        public static bool supportsVibration { get { return true; } }
    }

    public static class QualitySettings { public static int vSyncCount { get; set; } }

    public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }

    /// <summary>The device: no movie is shown and nothing vibrates; both are logged.</summary>
    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
        {
            Debug.Log("[Handheld] PlayFullScreenMovie " + path);
            return true;
        }

        public static void Vibrate() { Debug.Log("[Handheld] Vibrate"); }
    }

    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename)
        {
            // Writes an empty file under persistentDataPath; Unity writes a PNG image of the
            // screen.
            System.IO.File.WriteAllBytes(Path.Combine(Application.persistentDataPath, filename), new byte[0]);
            Debug.Log("[ScreenCapture] " + filename);
        }
    }

    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// The encoding is ignored: FormUrlEncodedContent sends values as UTF-8; Unity encodes the
        /// value with the one given.
        /// </summary>
        public void AddField(string fieldName, string value, Encoding e) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
    }

    /// <summary>
    /// Real HTTP, and file://. A request goes through the proxy that env HTTP_PROXY names when it is made (the
    /// stand-in servers, stubs/Server): an http address through HttpClient; an https address as a plain-HTTP proxy
    /// request (the whole https address on the request line, no CONNECT tunnel: no TLS can be served here), which
    /// the stand-in server answers. The servers are on this machine, so the game's first look at isDone waits for
    /// the answer (up to the timeout) and logs it.
    /// </summary>
    public sealed class WWW : YieldInstruction
    {
        static readonly TimeSpan timeout = TimeSpan.FromSeconds(10);
        static readonly HttpClient client = new HttpClient { Timeout = timeout };
        static readonly Dictionary<string, HttpClient> proxied = new Dictionary<string, HttpClient>();
        readonly Task<byte[]> task;
        bool logged;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            if (url.StartsWith("file://")) { task = Task.FromResult(System.IO.File.ReadAllBytes(url.Substring(7))); return; }
            task = Task.Run(() => Fetch(url, form));
        }

        static async Task<byte[]> Fetch(string url, WWWForm form)
        {
            var proxy = Environment.GetEnvironmentVariable("HTTP_PROXY");
            if (!string.IsNullOrEmpty(proxy) && url.StartsWith("https://")) return await ProxyRequest(new Uri(proxy), url, form);
            var http = Client(proxy);
            var response = form == null ? await http.GetAsync(url) : await http.PostAsync(url, new FormUrlEncodedContent(form.fields));
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync();
        }

        static HttpClient Client(string proxy)
        {
            if (string.IsNullOrEmpty(proxy)) return client;
            lock (proxied)
            {
                if (!proxied.TryGetValue(proxy, out var c))
                    proxied[proxy] = c = new HttpClient(new HttpClientHandler { Proxy = new System.Net.WebProxy(proxy) }) { Timeout = timeout };
                return c;
            }
        }

        // The whole request on one connection that the proxy closes after its answer.
        static async Task<byte[]> ProxyRequest(Uri proxy, string url, WWWForm form)
        {
            var body = form == null ? new byte[0] : await new FormUrlEncodedContent(form.fields).ReadAsByteArrayAsync();
            var head = (form == null ? "GET " : "POST ") + url + " HTTP/1.1\r\nHost: " + new Uri(url).Authority
                + "\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
            using (var cancel = new System.Threading.CancellationTokenSource(timeout))
            using (var tcp = new System.Net.Sockets.TcpClient())
            {
                await tcp.ConnectAsync(proxy.Host, proxy.Port, cancel.Token);
                var stream = tcp.GetStream();
                await stream.WriteAsync(Encoding.ASCII.GetBytes(head).Concat(body).ToArray(), cancel.Token);
                var answer = new MemoryStream();
                await stream.CopyToAsync(answer, cancel.Token);
                var bytes = answer.ToArray();
                var text = Encoding.ASCII.GetString(bytes);
                int end = text.IndexOf("\r\n\r\n");
                if (end < 0) throw new HttpRequestException("no answer from the proxy");
                var status = text.Substring(0, text.IndexOf("\r\n")).Split(' ', 2)[1];
                if (!status.StartsWith("2")) throw new HttpRequestException("Response status code does not indicate success: " + status + ".");
                return bytes.Skip(end + 4).ToArray();
            }
        }

        public string url { get; }

        public bool isDone
        {
            get
            {
                if (logged) return true;
                // Until the request has ended, each read blocks for up to 10 s (the timeout);
                // Unity's isDone returns at once.
                try { task.Wait(timeout); } catch (AggregateException) { }
                if (!task.IsCompleted) return false;
                logged = true;
                Debug.Log("[WWW] " + url + ": " + (task.IsCompletedSuccessfully ? task.Result.Length + " bytes" : error));
                return true;
            }
        }

        /// <summary>
        /// Only 0 or 1 here; Unity reports the fraction downloaded.
        /// </summary>
        public float progress { get { return isDone ? 1 : 0; } }
        public string error { get { return task.IsFaulted ? task.Exception.GetBaseException().Message : task.IsCanceled ? "timed out" : null; } }
        public byte[] bytes { get { return isDone && task.IsCompletedSuccessfully ? task.Result : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
    }

    /// <summary>The Android bridge: there is no Android here; calls are logged and nothing answers.</summary>
    public class AndroidJavaObject
    {
        readonly string className;
        public AndroidJavaObject(string className, params object[] args) { this.className = className; Debug.Log("[Android] new " + className); }
        public void Call(string methodName, params object[] args) { Debug.Log("[Android] " + className + "." + methodName + "(" + string.Join(", ", args) + ")"); }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) { Call(methodName, args); return default(ReturnType); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene { name = Engine.activeScene }; }
        public static void LoadScene(string sceneName) { Engine.RequestLoad(sceneName); }
        public static void LoadScene(int sceneBuildIndex) { Engine.RequestLoad(Engine.SceneName(sceneBuildIndex)); }
    }
}

// Imported by some scripts, which use nothing from them.
namespace UnityEngine.Rendering { internal static class Placeholder { } }
namespace UnityEngine.Profiling { internal static class Placeholder { } }
namespace UnityEngine.Events { internal static class Placeholder { } }
namespace UnityEngine.Serialization { internal static class Placeholder { } }
