// Stand-in for the Unity engine: Application, Debug (console + logMessageReceived), SystemInfo, Screen,
// PlayerPrefs (a JSON file in the data folder) and Input (state that the host sets).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		internal static bool s_QuitRequested;
		internal static string s_LastURL;
		private static string s_DataPath;

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback main = logMessageReceived, threaded = logMessageReceivedThreaded;
			if (main != null) main(condition, stackTrace, type);
			if (threaded != null) threaded(condition, stackTrace, type);
		}

		/// <summary>From env GAME_DATA_DIR, else ./data, made absolute; created on use.</summary>
		public static string persistentDataPath
		{
			get
			{
				string env = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				string p = Path.GetFullPath(string.IsNullOrEmpty(env) ? "data" : env);
				if (p != s_DataPath) { Directory.CreateDirectory(p); s_DataPath = p; }
				return p;
			}
		}
		public static string temporaryCachePath { get { string p = Path.Combine(persistentDataPath, "cache"); Directory.CreateDirectory(p); return p; } }
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static string version { get { return "1.0.0"; } }
		public static string unityVersion { get { return "5.6.7f1"; } }
		public static string productName { get { return "Game"; } }
		public static string companyName { get { return ""; } }
		public static string identifier { get { return "com.game.app"; } }
		public static string bundleIdentifier { get { return identifier; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }

		public static void OpenURL(string url)
		{
			s_LastURL = url;
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void Quit()
		{
			s_QuitRequested = true;
			Debug.Log("Application.Quit");
		}
	}

	public interface ILogger
	{
		bool logEnabled { get; set; }
		LogType filterLogType { get; set; }
		bool IsLogTypeAllowed(LogType logType);
		void Log(LogType logType, object message);
		void Log(object message);
	}

	public class Logger : ILogger
	{
		public bool logEnabled { get; set; } = true;
		public LogType filterLogType { get; set; } = LogType.Log;

		public bool IsLogTypeAllowed(LogType logType)
		{
			if (!logEnabled) return false;
			if (logType == LogType.Exception) return true;
			if (filterLogType == LogType.Exception) return false;
			return logType <= filterLogType;
		}
		public void Log(LogType logType, object message) { Debug.Write(logType, Debug.Text(message), ""); }
		public void Log(object message) { Log(LogType.Log, message); }
	}

	public static class Debug
	{
		private static readonly object s_Lock = new object();
		private static readonly Logger s_Logger = new Logger();

		public static ILogger logger { get { return s_Logger; } }
		public static ILogger unityLogger { get { return s_Logger; } }
		public static bool isDebugBuild { get { return true; } }

		internal static string Text(object message) { return message == null ? "Null" : message.ToString(); }

		internal static void Write(LogType type, string text, string stackTrace)
		{
			if (!s_Logger.IsLogTypeAllowed(type)) return;
			lock (s_Lock)
			{
				string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : type == LogType.Assert ? "Assert: " : "Error: ";
				Console.Out.WriteLine(prefix + text);
				if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace)) Console.Out.WriteLine(stackTrace);
				Console.Out.Flush();
				try { Application.RaiseLog(text, stackTrace, type); }
				catch (Exception e) { Console.Out.WriteLine("Exception in a log handler: " + e); }
			}
		}

		public static void Log(object message) { Write(LogType.Log, Text(message), ""); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(CultureInfo.InvariantCulture, format, args)); }
		public static void LogWarning(object message, Object context = null) { Write(LogType.Warning, Text(message), ""); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(CultureInfo.InvariantCulture, format, args)); }
		public static void LogError(object message, Object context = null) { Write(LogType.Error, Text(message), ""); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(CultureInfo.InvariantCulture, format, args)); }
		public static void LogException(Exception exception, Object context = null) { Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.InnerException != null ? exception.ToString() : exception.StackTrace ?? ""); }
		public static void Assert(bool condition, object message = null) { if (!condition) Write(LogType.Assert, message == null ? "Assertion failed" : Text(message), ""); }
		public static void Break() { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f, bool depthTest = true) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f, bool depthTest = true) { }
	}


	public static class SystemInfo
	{
		private static string s_DeviceId;

		/// <summary>Stable: kept in a file in the data folder.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (s_DeviceId != null) return s_DeviceId;
				string file = Path.Combine(Application.persistentDataPath, "device_id.txt");
				if (File.Exists(file)) s_DeviceId = File.ReadAllText(file).Trim();
				if (string.IsNullOrEmpty(s_DeviceId))
				{
					s_DeviceId = Guid.NewGuid().ToString("N");
					File.WriteAllText(file, s_DeviceId);
				}
				return s_DeviceId;
			}
		}
		public static string deviceModel { get { return "StandIn Device"; } }
		public static string deviceName { get { return "StandIn"; } }
		public static string operatingSystem { get { return "Android OS 7.0 / API-24"; } }
		public static int systemMemorySize { get { return 2048; } }
	}

	public static class Screen
	{
		private static int s_Width = 720, s_Height = 1280;

		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }
		public static float dpi { get { return 320f; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static bool fullScreen { get; set; } = true;
		public static void SetResolution(int width, int height, bool fullscreen) { s_Width = width; s_Height = height; fullScreen = fullscreen; }
	}

	/// <summary>Kept as JSON in PlayerPrefs.json in Application.persistentDataPath.</summary>
	public static class PlayerPrefs
	{
		private static readonly object s_Lock = new object();
		private static Dictionary<string, object> s_Values;
		private static string s_File;
		private static bool s_Dirty;
		private static bool s_Hooked;

		private static Dictionary<string, object> Values
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (s_Values != null && s_File == file) return s_Values;
				if (s_Values != null && s_Dirty) Flush();
				s_File = file;
				s_Values = new Dictionary<string, object>();
				if (!s_Hooked) { s_Hooked = true; AppDomain.CurrentDomain.ProcessExit += (o, e) => Flush(); }
				if (File.Exists(file))
				{
					try
					{
						JsonElement root = Json.Parse(File.ReadAllText(file));
						foreach (JsonProperty p in root.GetProperty("ints").EnumerateObject()) s_Values[p.Name] = p.Value.GetInt32();
						foreach (JsonProperty p in root.GetProperty("floats").EnumerateObject()) s_Values[p.Name] = p.Value.GetSingle();
						foreach (JsonProperty p in root.GetProperty("strings").EnumerateObject()) s_Values[p.Name] = p.Value.GetString();
					}
					catch (Exception e) { Debug.LogWarning("PlayerPrefs: cannot read " + file + ": " + e.Message); }
				}
				return s_Values;
			}
		}

		/// <summary>Writes the file when something changed (after each frame, on Save and at exit).</summary>
		internal static void Flush()
		{
			lock (s_Lock)
			{
				if (!s_Dirty || s_Values == null) return;
				s_Dirty = false;
				using (MemoryStream ms = new MemoryStream())
				{
					using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = true }))
					{
						w.WriteStartObject();
						foreach (string section in new[] { "ints", "floats", "strings" })
						{
							w.WriteStartObject(section);
							foreach (KeyValuePair<string, object> kv in s_Values)
							{
								if (section == "ints" && kv.Value is int) w.WriteNumber(kv.Key, (int)kv.Value);
								else if (section == "floats" && kv.Value is float) w.WriteNumber(kv.Key, (float)kv.Value);
								else if (section == "strings" && kv.Value is string) w.WriteString(kv.Key, (string)kv.Value);
							}
							w.WriteEndObject();
						}
						w.WriteEndObject();
					}
					string tmp = s_File + ".tmp";
					File.WriteAllBytes(tmp, ms.ToArray());
					File.Move(tmp, s_File, true);
				}
			}
		}

		private static void Set(string key, object value) { lock (s_Lock) { Values[key] = value; s_Dirty = true; } }
		private static T Get<T>(string key, T defaultValue)
		{
			lock (s_Lock)
			{
				object v;
				return Values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
			}
		}

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key) { return Get(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key) { return Get(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static bool HasKey(string key) { lock (s_Lock) return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { lock (s_Lock) { if (Values.Remove(key)) s_Dirty = true; } }
		public static void DeleteAll() { lock (s_Lock) { Values.Clear(); s_Dirty = true; } }
		public static void Save() { lock (s_Lock) { if (s_Values != null) Flush(); } }
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		private static readonly Queue<Touch[]> s_TouchFrames = new Queue<Touch[]>();
		private static Touch[] s_Touches = new Touch[0];
		private static readonly Queue<KeyCode> s_KeyQueue = new Queue<KeyCode>();
		private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Down = new HashSet<KeyCode>(), s_Up = new HashSet<KeyCode>();
		private static readonly List<KeyCode> s_ReleaseNext = new List<KeyCode>();
		private static Vector3 s_MousePosition;

		internal static void QueueTouches(IEnumerable<Touch[]> frames) { foreach (Touch[] f in frames) s_TouchFrames.Enqueue(f ?? new Touch[0]); }
		internal static void QueueKeyPress(KeyCode key) { s_KeyQueue.Enqueue(key); }

		/// <summary>Applies the next queued input frame: one touches array, and one key going down or up.</summary>
		internal static void NextFrame()
		{
			s_Down.Clear();
			s_Up.Clear();
			foreach (KeyCode k in s_ReleaseNext) { s_Held.Remove(k); s_Up.Add(k); }
			s_ReleaseNext.Clear();
			if (s_KeyQueue.Count > 0 && !s_Up.Contains(s_KeyQueue.Peek()))
			{
				KeyCode k = s_KeyQueue.Dequeue();
				s_Down.Add(k);
				s_Held.Add(k);
				s_ReleaseNext.Add(k);
			}
			s_Touches = s_TouchFrames.Count > 0 ? s_TouchFrames.Dequeue() : new Touch[0];
			if (s_Touches.Length > 0) s_MousePosition = s_Touches[0].position;
		}

		internal static void Reset()
		{
			s_TouchFrames.Clear();
			s_KeyQueue.Clear();
			s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_ReleaseNext.Clear();
			s_Touches = new Touch[0];
		}

		public static int touchCount { get { return s_Touches.Length; } }
		public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }
		public static Touch GetTouch(int index) { return s_Touches[index]; }
		public static bool touchSupported { get { return true; } }
		public static bool multiTouchEnabled { get; set; } = true;
		public static bool simulateMouseWithTouches { get; set; } = true;
		public static Vector3 mousePosition { get { return s_MousePosition; } }

		private static bool MouseTouch(int button, Func<TouchPhase, bool> test)
		{
			return button == 0 && s_Touches.Length > 0 && test(s_Touches[0].phase);
		}
		public static bool GetMouseButton(int button) { return MouseTouch(button, p => p != TouchPhase.Ended && p != TouchPhase.Canceled); }
		public static bool GetMouseButtonDown(int button) { return MouseTouch(button, p => p == TouchPhase.Began); }
		public static bool GetMouseButtonUp(int button) { return MouseTouch(button, p => p == TouchPhase.Ended || p == TouchPhase.Canceled); }

		public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
		public static bool anyKey { get { return s_Held.Count > 0 || s_Touches.Length > 0; } }
		public static bool anyKeyDown { get { return s_Down.Count > 0 || MouseTouch(0, p => p == TouchPhase.Began); } }
		public static float GetAxis(string axisName) { return 0f; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32, Exclaim = 33, DoubleQuote = 34, Hash = 35,
		Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
		Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
		Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3,
	}
}
