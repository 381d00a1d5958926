// Stand-in for the game engine's services (Time, Screen, Input, Application, PlayerPrefs, Debug,
// JsonUtility, WWW, scene loading, the Java bridge), written for headless runs on .NET. It is not
// the engine's code. Screen size, folders and input are set by the start through HeadlessPlayer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Unity smooths this value over recent frames; this stub returns the current deltaTime
        /// unchanged.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1f;
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
        public static int frameCount { get; private set; }
        private static float levelLoadTime;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
        }

        internal static void OnSceneLoaded() { levelLoadTime = time; }

        internal static void Reset()
        {
            time = deltaTime = unscaledDeltaTime = unscaledTime = realtimeSinceStartup = levelLoadTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
        public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
        public static float dpi = 160f;
        public static int sleepTimeout;
        public static bool autorotateToPortrait = true, autorotateToPortraitUpsideDown = true, autorotateToLandscapeLeft = true, autorotateToLandscapeRight = true;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Menu = 319, Mouse0 = 323, Mouse1, Mouse2
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
        public int tapCount;
    }

    /// <summary>Mouse, keys and the scroll wheel, fed by the start one frame at a time.</summary>
    public static class Input
    {
        private struct Pending { public Vector2 pos; public int button; public KeyCode key; public float scroll; }
        private static readonly Queue<Pending> queue = new Queue<Pending>();
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static bool buttonHeld, buttonDown, buttonUp;
        private static Vector3 mouse;
        private static Vector2 scroll;

        public static bool multiTouchEnabled = true;
        public static bool simulateMouseWithTouches = true;
        public static Vector3 mousePosition { get { return mouse; } }
        public static Vector2 mouseScrollDelta { get { return scroll; } }
        /// <summary>
        /// This stub always reports zero touches and an empty touches array, so touch-driven code
        /// never runs, while Unity reports the touches on the device.
        /// </summary>
        public static int touchCount { get { return 0; } }
        public static Touch[] touches { get { return new Touch[0]; } }
        public static bool anyKeyDown { get { return keysDown.Count > 0 || buttonDown; } }
        public static bool touchSupported { get { return false; } }

        public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key) || (key == KeyCode.Mouse0 && buttonDown); }
        public static bool GetKey(KeyCode key) { return keysDown.Contains(key) || (key == KeyCode.Mouse0 && buttonHeld); }
        /// <summary>
        /// Only the left mouse button ever reports a release here, because released keys are not
        /// tracked; Unity reports GetKeyUp for any key in the frame it is released.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) { return key == KeyCode.Mouse0 && buttonUp; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && buttonDown; }
        /// <summary>
        /// Only button 0 is modelled, so buttons 1 and 2 always read false here, unlike Unity,
        /// which reports all three mouse buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && buttonHeld; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && buttonUp; }
        /// <summary>
        /// Only "Mouse ScrollWheel" gives a value here; every other axis name reads 0 instead of
        /// the input set up for that axis in Unity.
        /// </summary>
        public static float GetAxis(string axisName) { return axisName == "Mouse ScrollWheel" ? scroll.y : 0f; }

        internal static void Queue(Vector2 pos, int button) { queue.Enqueue(new Pending { pos = pos, button = button, key = KeyCode.None }); }
        internal static void QueueKey(KeyCode key) { queue.Enqueue(new Pending { key = key, button = 2 }); }
        internal static void QueueScroll(Vector2 pos, float delta) { queue.Enqueue(new Pending { pos = pos, scroll = delta, button = 3 }); }

        /// <summary>One queued pointer change, key or scroll becomes current per frame.</summary>
        internal static void BeginFrame()
        {
            if (queue.Count == 0) return;
            Pending p = queue.Dequeue();
            switch (p.button)
            {
                case 2: keysDown.Add(p.key); return;
                case 3: mouse = p.pos; scroll = new Vector2(0f, p.scroll); return;
            }
            mouse = p.pos;
            if (p.button == 1 && !buttonHeld) { buttonDown = true; buttonHeld = true; }
            if (p.button == -1 && buttonHeld) { buttonUp = true; buttonHeld = false; }
        }

        internal static void EndFrame()
        {
            keysDown.Clear();
            buttonDown = buttonUp = false;
            scroll = Vector2.zero;
        }

        internal static bool Idle { get { return queue.Count == 0; } }

        internal static void Reset()
        {
            queue.Clear();
            EndFrame();
            buttonHeld = false;
            mouse = Vector3.zero;
        }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum SystemLanguage { English = 10, Unknown = 42 }

    public static class Application
    {
        public static string dataPath { get; private set; } = AppContext.BaseDirectory;
        public static string persistentDataPath { get; private set; } = Path.Combine(Path.GetTempPath(), "headless-player");
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
        public static string temporaryCachePath { get { return Path.GetTempPath(); } }
        public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate = -1;
        public static string version = "1.0";
        public static string bundleIdentifier = "app.headless";
        public static string identifier { get { return bundleIdentifier; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isMobilePlatform { get { return false; } }
        public static SystemLanguage systemLanguage = SystemLanguage.English;
        public static bool runInBackground;
        internal static bool quitRequested;
        public static bool QuitRequested { get { return quitRequested; } }
        public static string loadedLevelName { get { return Runtime.activeScene; } }

        internal static void Reset(string data, string persistent)
        {
            if (data != null) dataPath = data;
            if (persistent != null) persistentDataPath = persistent;
            Directory.CreateDirectory(persistentDataPath);
            quitRequested = false;
        }

        /// <summary>
        /// Unity's player exits on Quit; this stub only logs and sets the QuitRequested flag, and
        /// code after the call keeps running.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            quitRequested = true;
        }

        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        [Obsolete("Application.CaptureScreenshot is obsolete. Use ScreenCapture.CaptureScreenshot instead (UnityUpgradable)")]
        public static void CaptureScreenshot(string filename, int superSize = 0) { Debug.Log("CaptureScreenshot: " + filename + " (nothing is drawn headless)"); }

        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevel(string name) { SceneManagement.SceneManager.LoadScene(name); }
    }

    /// <summary>Key-value store kept in a JSON file in Application.persistentDataPath, written on each change.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> store;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        private static Dictionary<string, JsonElement> Store
        {
            get
            {
                if (store == null)
                {
                    store = new Dictionary<string, JsonElement>();
                    try
                    {
                        if (File.Exists(FilePath)) store = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) ?? store;
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message);
                    }
                }
                return store;
            }
        }

        /// <summary>
        /// Each Set call writes the whole file at once in this stub, while Unity keeps changes in
        /// memory and writes them on Save or when the application quits.
        /// </summary>
        private static void Set(string key, object value)
        {
            Store[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public static void Save()
        {
            if (store == null) return;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(store));
        }

        internal static void Unload() { store = null; }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            JsonElement e;
            return Store.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            JsonElement e;
            return Store.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            JsonElement e;
            return Store.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }

        public static bool HasKey(string key) { return Store.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            if (Store.Remove(key)) Save();
        }

        public static void DeleteAll()
        {
            Store.Clear();
            Save();
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Every line goes to standard output; the start and tests may listen here too.</summary>
        public static event Action<LogType, string> logged;
        public static bool isDebugBuild { get { return true; } }

        private static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            string line = type == LogType.Log ? text : "[" + type.ToString().ToLowerInvariant() + "] " + text;
            Console.Out.WriteLine(line);
            if (logged != null) logged(type, text);
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
        public static void Break() { }
    }

    /// <summary>Field-based JSON, handed on to System.Text.Json: public fields and [SerializeField] ones, no properties.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { OnlySerializedFields } },
        };

        private static void OnlySerializedFields(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                FieldInfo field = info.Properties[i].AttributeProvider as FieldInfo;
                if (field == null || !Cloner.IsSerialized(field)) info.Properties.RemoveAt(i);
            }
            foreach (FieldInfo f in info.Type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (!Cloner.IsSerialized(f)) continue;
                JsonPropertyInfo p = info.CreateJsonPropertyInfo(f.FieldType, f.Name);
                FieldInfo field = f;
                p.Get = o => field.GetValue(o);
                p.Set = (o, v) => field.SetValue(o, v);
                info.Properties.Add(p);
            }
        }

        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }
        public static object FromJson(string json, Type type) { return JsonSerializer.Deserialize(json, type, options); }

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonSerializer.Serialize(obj, obj.GetType(), new JsonSerializerOptions(options) { WriteIndented = prettyPrint });
        }

        /// <summary>
        /// Unity changes only the fields named in the JSON and leaves the others as they were; this
        /// stub reads into a fresh instance and copies every serialized field, so a field missing
        /// from the JSON gets that instance's default or initializer value.
        /// </summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            object read = FromJson(json, objectToOverwrite.GetType());
            foreach (FieldInfo f in objectToOverwrite.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (Cloner.IsSerialized(f)) f.SetValue(objectToOverwrite, f.GetValue(read));
        }
    }

    /// <summary>There is no network here: every request fails, on the frame after it is made.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly int frame;

        public WWW(string url)
        {
            this.url = url;
            frame = Time.frameCount;
            Debug.Log("WWW: no network for " + url);
        }

        public string url { get; private set; }
        /// <summary>As in the engine, a request is not done in the frame that made it.</summary>
        public bool isDone { get { return Time.frameCount > frame; } }
        public string error { get { return "No network connection (headless)"; } }
        public string text { get { return ""; } }
        public byte[] bytes { get { return new byte[0]; } }
        public float progress { get { return 1f; } }
        /// <summary>
        /// This stub never loads anything, so texture is always null and text and bytes are always
        /// empty, while Unity fills them from a successful download.
        /// </summary>
        public Texture2D texture { get { return null; } }
        public Dictionary<string, string> responseHeaders { get { return new Dictionary<string, string>(); } }
        public override bool keepWaiting { get { return !isDone; } }
        public void Dispose() { }
        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
    }

    public static class Social
    {
        public static void ShowAchievementsUI() { Debug.Log("Social.ShowAchievementsUI: no platform services here"); }
        public static void ShowLeaderboardUI() { Debug.Log("Social.ShowLeaderboardUI: no platform services here"); }
    }

    /// <summary>The Java bridge: there is no Java here, so calls do nothing.</summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return default(T); }
        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
        public T GetStatic<T>(string fieldName) { return default(T); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        /// <summary>
        /// Unity's IsValid checks the scene itself; here only the name counts, so the Scene from
        /// GetActiveScene is invalid until a scene has been loaded.
        /// </summary>
        public bool IsValid() { return !string.IsNullOrEmpty(name); }
    }

    public static class SceneManager
    {
        /// <summary>Loads at the end of the frame: every object not kept with DontDestroyOnLoad goes, then the scene's builder runs.</summary>
        public static void LoadScene(string sceneName)
        {
            Debug.Log("LoadScene: " + sceneName);
            Runtime.pendingScene = sceneName;
            Runtime.requestedScene = sceneName;
        }

        public static Scene GetActiveScene() { return new Scene { name = Runtime.activeScene }; }
    }
}
