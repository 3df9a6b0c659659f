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
	/// <summary>
	/// Imitates the engine's Application, Debug, SystemInfo, Screen, PlayerPrefs and Input, using
	/// the console and files. Input state changes only when NextFrame applies queued frames or
	/// Reset clears them. Unlike Unity, Application reports a fixed platform (Android), identifier
	/// and LAN reachability. OpenURL opens nothing; it only keeps the URL in s_LastURL and logs it.
	/// Quit ends nothing; it sets s_QuitRequested and logs. Both log events are raised on whichever
	/// thread logs, inside Debug's lock, whereas Unity raises logMessageReceived only on the main
	/// thread.
	/// </summary>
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

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static string identifier { get { return "com.game.app"; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static int targetFrameRate { get; set; } = -1;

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
		public static void LogWarning(object message, Object context = null) { Write(LogType.Warning, Text(message), ""); }
		public static void LogError(object message, Object context = null) { Write(LogType.Error, Text(message), ""); }
		public static void LogException(Exception exception, Object context = null) { Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.InnerException != null ? exception.ToString() : exception.StackTrace ?? ""); }
		public static void Assert(bool condition, object message = null) { if (!condition) Write(LogType.Assert, message == null ? "Assertion failed" : Text(message), ""); }
		public static void Break() { }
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
					// A random GUID written as 32 hex digits, saved on first use and read back on
					// later runs, unlike Unity, which derives the identifier from the device.
					s_DeviceId = Guid.NewGuid().ToString("N");
					File.WriteAllText(file, s_DeviceId);
				}
				return s_DeviceId;
			}
		}
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 720 by 1280 and never changed, unlike Unity's Screen, which reports the current
		/// display size.
		/// </summary>
		private static int s_Width = 720, s_Height = 1280;

		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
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
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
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
			// The same key queued twice waits one frame between presses. With A, A queued, frame 1
			// puts A down, frame 2 only puts A up (A is in s_Up, so the second A stays queued),
			// and frame 3 puts A down again.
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
		public static Touch GetTouch(int index) { return s_Touches[index]; }
		public static Vector3 mousePosition { get { return s_MousePosition; } }

		/// <summary>
		/// Mouse buttons are read from the first touch of the current frame only. Button 0 is the
		/// only one that can be true; any other button always reads false.
		/// </summary>
		private static bool MouseTouch(int button, Func<TouchPhase, bool> test)
		{
			return button == 0 && s_Touches.Length > 0 && test(s_Touches[0].phase);
		}
		public static bool GetMouseButton(int button) { return MouseTouch(button, p => p != TouchPhase.Ended && p != TouchPhase.Canceled); }
		public static bool GetMouseButtonDown(int button) { return MouseTouch(button, p => p == TouchPhase.Began); }
		public static bool GetMouseButtonUp(int button) { return MouseTouch(button, p => p == TouchPhase.Ended || p == TouchPhase.Canceled); }

		public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
	}

	public enum KeyCode
	{
		None = 0, Clear = 12, Pause = 19, Escape = 27,
		Greater = 62,
		A = 97, L = 108, N = 110, R = 114, T = 116, X = 120, Y, Z,
		End = 279,
		F1 = 282, F2, F3, F5 = 286,
		Menu = 319,
	}
}
