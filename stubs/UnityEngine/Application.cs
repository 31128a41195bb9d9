// Stand-in for the Unity engine's application services (UnityEngine.Application, Debug, Time, Screen,
// PlayerPrefs, SystemInfo, QualitySettings, RenderSettings, LayerMask, Handheld, AndroidJavaClass and
// AndroidJavaObject): only the members the game calls. The log goes to standard output, PlayerPrefs
// to a file of key=value lines, and the Android Java calls answer java.util.Locale from this machine
// (the platform is Android unless a test sets another; off Android there is no Java to call).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine {
	public enum RuntimePlatform { WindowsPlayer, LinuxPlayer, Android }
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum SystemLanguage { English, German, Japanese, Polish, Russian, Unknown }

	public static class Application {
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		internal static LogCallback _logCallback;

		public static string dataPath { get; set; }
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static bool isEditor { get { return false; } }
		public static int targetFrameRate { get; set; }

		public static void Quit() { PlayerLoop._quitRequested = true; }

		public static void RegisterLogCallback(LogCallback handler) { _logCallback = handler; }
	}

	public static class Debug {
		static bool _inCallback;

		public static void Log(object message) { Write(Convert.ToString(message, CultureInfo.InvariantCulture), string.Empty, LogType.Log); }

		public static void LogException(Exception exception) {
			Write(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? string.Empty, LogType.Exception);
		}

		static void Write(string text, string stackTrace, LogType type) {
			System.Console.Out.WriteLine(text.Replace("\r\n", "\n"));
			if (type == LogType.Exception) System.Console.Out.WriteLine(stackTrace);
			if (_inCallback || Application._logCallback == null) return;
			_inCallback = true;
			try { Application._logCallback(text, stackTrace, type); }
			finally { _inCallback = false; }
		}
	}

	public static class Time {
		static float _realtime, _time, _deltaTime;

		public static float timeScale { get; set; } = 1f;
		public static int captureFramerate { get; set; }
		public static float deltaTime { get { return _deltaTime; } }
		public static float time { get { return _time; } }
		public static float realtimeSinceStartup { get { return _realtime; } }

		internal static void BeginFrame() {
			_realtime += PlayerLoop.FrameTime;
			// realtimeSinceStartup advances by a fixed PlayerLoop.FrameTime each frame, not with
			// the wall clock as in Unity.
			_deltaTime = (captureFramerate > 0 ? 1f / captureFramerate : PlayerLoop.FrameTime) * timeScale;
			_time += _deltaTime;
		}
	}

	public static class SleepTimeout {
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen {
		/// <summary>
		/// The size is fixed at 1600 by 900 whatever fullScreen says; Unity reports the actual
		/// window or display.
		/// </summary>
		public static int width { get { return 1600; } }
		public static int height { get { return 900; } }
		public static float dpi { get { return 0f; } }
		public static bool fullScreen { get; set; }
		public static bool showCursor { get; set; }
		public static int sleepTimeout { get; set; }
	}

	public static class PlayerPrefs {
		static Dictionary<string, string> _prefs;

		// Where the prefs are kept; the host sets it.
		public static string _filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".lodger_prefs");

		static Dictionary<string, string> Prefs {
			get {
				if (_prefs == null) {
					_prefs = new Dictionary<string, string>();
					if (File.Exists(_filePath)) {
						foreach (var line in File.ReadAllLines(_filePath)) {
							int separator = line.IndexOf('=');
							if (separator > 0) _prefs[line.Substring(0, separator)] = line.Substring(separator + 1);
						}
					}
				}
				return _prefs;
			}
		}

		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }

		public static string GetString(string key, string defaultValue = "") {
			string value;
			return Prefs.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetString(string key, string value) { Prefs[key] = value; }

		public static void DeleteKey(string key) { Prefs.Remove(key); }

		/// <summary>
		/// Only this call writes the file; Unity also writes the prefs by itself when the
		/// application quits.
		/// </summary>
		public static void Save() {
			var lines = new List<string>();
			foreach (var pair in Prefs) lines.Add(pair.Key + "=" + pair.Value);
			File.WriteAllLines(_filePath, lines);
		}
	}

	public static class SystemInfo {
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		/// <summary>
		/// The graphics values are fixed (no video memory, shader level 30) whatever the machine;
		/// Unity reports the graphics device.
		/// </summary>
		public static int graphicsMemorySize { get { return 0; } }
		public static int graphicsPixelFillrate { get { return -1; } }
		public static int graphicsShaderLevel { get { return 30; } }
	}

	public static class QualitySettings {
		public static int pixelLightCount { get; set; }
	}

	public enum FogMode { Linear }

	public static class RenderSettings {
		public static Color ambientLight { get; set; }
		public static bool fog { get; set; }
		public static Color fogColor { get; set; }
		public static float fogDensity { get; set; }
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; }
		public static FogMode fogMode { get; set; }
	}

	// The project's layers (its TagManager).
	public static class LayerMask {
		static Dictionary<string, int> _layers = new Dictionary<string, int> {
			{ "Default", 0 }, { "Indoors0_0", 9 }, { "Indoors0_1", 10 }, { "Indoors1_0", 11 }, { "Indoors1_1", 12 }, { "Roof", 13 }
		};

		public static int NameToLayer(string layerName) {
			int layer;
			return _layers.TryGetValue(layerName, out layer) ? layer : -1;
		}
	}

	public static class Handheld {
		public static void Vibrate() { Debug.Log("Handheld: vibrate."); }

		// There is no video player here: the movie is only named in the log.
		public static void PlayFullScreenMovie(string path) { Debug.Log("Handheld: play full screen movie '" + path + "'."); }
	}

	// Only java.util.Locale is there, answered from this machine's culture.
	public class AndroidJavaObject {
		internal CultureInfo _locale;

		public T Call<T>(string methodName, params object[] args) {
			if (methodName != "getDisplayLanguage") throw new Exception("java.lang.NoSuchMethodError: " + methodName);
			// Unlike Java, which names the language in the default locale's own language (Deutsch
			// on a German machine), this gives the English name of the neutral culture: de-DE
			// gives German, and the invariant culture gives English.
			CultureInfo language = _locale.IsNeutralCulture || _locale.Name == string.Empty ? _locale : _locale.Parent;
			object result = language.Name == string.Empty ? "English" : language.EnglishName;
			return (T)result;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject {
		string _className;

		public AndroidJavaClass(string className) {
			if (Application.platform != RuntimePlatform.Android) throw new Exception("JNI: there is no Java VM off Android.");
			if (className != "java/util/Locale" && className != "java.util.Locale") throw new Exception("java.lang.ClassNotFoundException: " + className);
			_className = className;
		}

		public T CallStatic<T>(string methodName, params object[] args) {
			if (methodName != "getDefault") throw new Exception("java.lang.NoSuchMethodError: " + _className + "." + methodName);
			object result = new AndroidJavaObject { _locale = CultureInfo.CurrentCulture };
			return (T)result;
		}

		public T GetStatic<T>(string fieldName) {
			if (fieldName != "US") throw new Exception("java.lang.NoSuchFieldError: " + _className + "." + fieldName);
			object result = new AndroidJavaObject { _locale = new CultureInfo("en-US") };
			return (T)result;
		}
	}
}
