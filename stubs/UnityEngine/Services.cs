// Stand-in for Unity's static services: Application, Time, Screen, Debug, PlayerPrefs, QualitySettings.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		/// <summary>The program folder's Assets, as a Unity build keeps its data next to the program.</summary>
		public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Assets");
		public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
		/// <summary>&lt;program folder&gt;/PersistentData, made on first use.</summary>
		public static string persistentDataPath => Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "PersistentData")).FullName;
		public static bool isEditor => false;
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;
		public static SystemLanguage systemLanguage =>
			CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "fr" ? SystemLanguage.French : SystemLanguage.English;
		public static void Quit() => Engine.s_quitRequested = true;
		/// <summary>Nothing is opened: the address is logged.</summary>
		public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
	}

	public static class Time
	{
		static readonly Stopwatch s_clock = Stopwatch.StartNew();
		static double s_lastFrame;

		public static int frameCount { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float timeScale { get; set; } = 1;
		public static float realtimeSinceStartup => (float)s_clock.Elapsed.TotalSeconds;

		/// <summary>Real seconds since the last frame, at most a third of a second, as Unity caps it.</summary>
		internal static void NextFrame()
		{
			double now = s_clock.Elapsed.TotalSeconds;
			unscaledDeltaTime = frameCount == 0 ? 0.02f : (float)Math.Min(now - s_lastFrame, 1 / 3.0);
			s_lastFrame = now;
			deltaTime = unscaledDeltaTime * timeScale;
			time += deltaTime;
			frameCount++;
		}
		internal static void Reset() { frameCount = 0; time = 0; timeScale = 1; }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static bool fullScreen { get; set; }
		public static Resolution[] resolutions { get; } =
		{
			new Resolution { width = 800, height = 600 }, new Resolution { width = 1024, height = 768 }, new Resolution { width = 1280, height = 720 },
			new Resolution { width = 1366, height = 768 }, new Resolution { width = 1600, height = 900 }, new Resolution { width = 1920, height = 1080 },
		};
		/// <summary>The desktop's: the largest.</summary>
		public static Resolution currentResolution => resolutions[resolutions.Length - 1];
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width; Screen.height = height; fullScreen = fullscreen;
		}
	}

	public static class QualitySettings
	{
		public static int antiAliasing { get; set; }
		public static int vSyncCount { get; set; }
	}

	/// <summary>Logs to standard output.</summary>
	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.WriteLine("Error: " + message);
		public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0) { }
	}

	/// <summary>Kept in &lt;persistentDataPath&gt;/PlayerPrefs.txt, one "kind TAB key TAB value" a line, written at the end of a frame after a change.</summary>
	public static class PlayerPrefs
	{
		internal static string s_path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
		static Dictionary<string, object> s_values;
		static bool s_dirty;

		static Dictionary<string, object> Values
		{
			get
			{
				if (s_values != null) return s_values;
				s_values = new Dictionary<string, object>();
				if (File.Exists(s_path))
					foreach (string line in File.ReadAllLines(s_path))
					{
						string[] p = line.Split('\t', 3);
						if (p.Length < 3) continue;
						s_values[p[1]] = p[0] == "i" ? int.Parse(p[2], CultureInfo.InvariantCulture)
							: p[0] == "f" ? float.Parse(p[2], CultureInfo.InvariantCulture) : (object)p[2];
					}
				return s_values;
			}
		}

		static T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
		static void Set(string key, object value) { Values[key] = value; s_dirty = true; }

		public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
		public static float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
		public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
		public static bool HasKey(string key) => Values.ContainsKey(key);
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value);

		public static void Save()
		{
			if (!s_dirty) return;
			s_dirty = false;
			var lines = new List<string>();
			foreach (var kv in Values)
				lines.Add((kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" + kv.Key + "\t" + Convert.ToString(kv.Value, CultureInfo.InvariantCulture).Replace("\n", " "));
			File.WriteAllLines(s_path, lines);
		}

		/// <summary>Forgets the values in memory and reads them again from s_path (tests).</summary>
		internal static void Reload() { s_values = null; s_dirty = false; }
	}
}
