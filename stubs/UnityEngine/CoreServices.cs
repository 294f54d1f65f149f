// Stand-in for the Unity engine (Time, Application, Screen, Cursor, SystemInfo, Debug, PlayerPrefs, Input): simulated services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;

		internal static void Reset()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
			frameCount = 0;
			timeScale = 1f;
		}

		internal static void Advance(float dt)
		{
			deltaTime = dt * timeScale;
			unscaledDeltaTime = dt;
			time += deltaTime;
			unscaledTime += dt;
			// realtimeSinceStartup advances by the simulated step rather than by wall-clock time
			// as in Unity, so it stays in step with unscaledTime.
			realtimeSinceStartup += dt;
			frameCount++;
		}
	}

	public enum RuntimePlatform { WindowsPlayer = 2, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17 }

	// Unity's numbers.
	public enum SystemLanguage { English = 10, Hungarian = 18, Unknown = 42 }

	public static class Application
	{
		/// <summary>
		/// Fixed values: the platform is always LinuxPlayer and isEditor is always false, whatever
		/// the host is.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isEditor { get { return false; } }

		public static SystemLanguage systemLanguage
		{
			get
			{
				// Read from the LANG environment variable and limited to Hungarian or English,
				// while Unity reports the operating system's language from its full list.
				string lang = Environment.GetEnvironmentVariable("LANG") ?? string.Empty;
				return lang.StartsWith("hu", StringComparison.OrdinalIgnoreCase) ? SystemLanguage.Hungarian : SystemLanguage.English;
			}
		}

		public static void Quit() { Engine.QuitRequested = true; }

		// The stand-in has no browser: the address goes to standard output.
		public static void OpenURL(string url) { System.Console.Out.WriteLine(url); }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 450;
		public static int height { get; private set; } = 800;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		/// <summary>
		/// fullscreen is ignored; only the stored width and height change.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum CursorLockMode { None, Locked, Confined }

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }
	}

	public static class SystemInfo
	{
		public static bool supportsImageEffects { get { return true; } }
	}

	// Every message is one line on standard error.
	public static class Debug
	{
		static string Text(object message) { return message == null ? "Null" : message.ToString(); }

		public static void Log(object message) { System.Console.Error.WriteLine(Text(message)); }
		public static void LogError(object message) { System.Console.Error.WriteLine("Error: " + Text(message)); }
		public static void LogException(Exception exception) { System.Console.Error.WriteLine("Exception: " + exception); }
	}

	// Kept in a text file, one "type<TAB>key<TAB>value" line per key, loaded on first use.
	public static class PlayerPrefs
	{
		static string path;
		static Dictionary<string, object> values;

		internal static void Open(string file)
		{
			path = file;
			values = null;
		}

		static string FilePath
		{
			get
			{
				return path ?? Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS")
					?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UnityStandIn", "PlayerPrefs.txt");
			}
		}

		static Dictionary<string, object> Data
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (!File.Exists(FilePath)) return values;
				foreach (string line in File.ReadAllLines(FilePath))
				{
					string[] p = line.Split('\t');
					if (p.Length != 3) continue;
					string key = Unescape(p[1]), v = Unescape(p[2]);
					if (p[0] == "int") values[key] = int.Parse(v);
					else values[key] = v;
				}
				return values;
			}
		}

		static T Get<T>(string key, T defaultValue)
		{
			object v;
			return Data.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
		}

		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { Data[key] = value; }
		public static void SetString(string key, string value) { Data[key] = value ?? string.Empty; }

		public static void Save()
		{
			StringBuilder b = new StringBuilder();
			foreach (KeyValuePair<string, object> p in Data)
			{
				b.Append(p.Value is int ? "int" : "string").Append('\t').Append(Escape(p.Key)).Append('\t').Append(Escape(p.Value.ToString())).Append('\n');
			}
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
			File.WriteAllText(FilePath, b.ToString());
		}

		static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string s)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					c = s[++i];
					c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
				}
				b.Append(c);
			}
			return b.ToString();
		}
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	// Tests drive it with SetMouse/SetTouches between frames; Down/Up compare with the previous frame.
	public static class Input
	{
		static readonly bool[] held = new bool[3], now = new bool[3], before = new bool[3];
		static Touch[] touchList = new Touch[0];

		public static Vector3 mousePosition { get; set; }
		/// <summary>
		/// Only stored: touches never move the pointer or press mouse buttons here. Unity turns
		/// touch input into mouse input while this is true.
		/// </summary>
		public static bool simulateMouseWithTouches { get; set; } = true;
		public static Touch[] touches { get { return (Touch[])touchList.Clone(); } }

		public static bool GetMouseButton(int button) { return now[button]; }
		public static bool GetMouseButtonDown(int button) { return now[button] && !before[button]; }
		public static bool GetMouseButtonUp(int button) { return !now[button] && before[button]; }

		// Stand-in only: the pointer for the next frames; buttons are left, right, middle.
		public static void SetMouse(Vector3 position, params bool[] buttons)
		{
			mousePosition = position;
			for (int i = 0; i < held.Length; i++) held[i] = buttons != null && i < buttons.Length && buttons[i];
		}

		// Stand-in only: the touches reported from the next frame on (until set again).
		public static void SetTouches(params Touch[] touches)
		{
			touchList = touches ?? new Touch[0];
		}

		internal static void NewFrame()
		{
			Array.Copy(now, before, now.Length);
			Array.Copy(held, now, held.Length);
		}

		internal static void Clear()
		{
			Array.Clear(held, 0, 3);
			Array.Clear(now, 0, 3);
			Array.Clear(before, 0, 3);
			touchList = new Touch[0];
			mousePosition = Vector3.zero;
			simulateMouseWithTouches = true;
		}
	}
}
