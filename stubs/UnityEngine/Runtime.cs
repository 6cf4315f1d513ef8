// Stand-in for Unity's runtime services (UnityEngine): Time, Input, PlayerPrefs, Application, Screen,
// Cursor, Debug, LayerMask, SceneManager and SplashScreen. Input and the screen size are set by the
// program hosting the game, through Host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace UnityEngine
{
	public static class Time
	{
		internal static bool inFixedStep;
		static float scaledDelta;

		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;
		public static float unscaledDeltaTime { get; private set; }
		public static float deltaTime => inFixedStep ? fixedDeltaTime : scaledDelta;
		public static double timeAsDouble { get; private set; }
		public static double unscaledTimeAsDouble { get; private set; }
		public static float time => (float)timeAsDouble;
		public static int frameCount { get; private set; }

		internal static void BeginFrame(float unscaled)
		{
			unscaledDeltaTime = unscaled;
			scaledDelta = unscaled * timeScale;
			timeAsDouble += scaledDelta;
			unscaledTimeAsDouble += unscaled;
			frameCount++;
		}

		internal static void Reset()
		{
			timeScale = 1f;
			timeAsDouble = unscaledTimeAsDouble = 0;
			unscaledDeltaTime = scaledDelta = 0f;
			frameCount = 0;
		}
	}

	public static class Input
	{
		internal static readonly Dictionary<string, bool> buttons = new Dictionary<string, bool>();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly Dictionary<string, bool> previous = new Dictionary<string, bool>();
		static bool reset;

		static bool Now(string name) => !reset && buttons.TryGetValue(name, out bool down) && down;
		static bool Before(string name) => previous.TryGetValue(name, out bool down) && down;

		/// <summary>
		/// A name never set reads as released here, and GetAxis gives 0, unlike Unity, which throws
		/// for a button or axis its input manager does not define.
		/// </summary>
		public static bool GetButton(string buttonName) => Now(buttonName);
		public static bool GetButtonDown(string buttonName) => Now(buttonName) && !Before(buttonName);
		public static bool GetButtonUp(string buttonName) => !reset && !Now(buttonName) && Before(buttonName);
		public static float GetAxis(string axisName) => !reset && axes.TryGetValue(axisName, out float value) ? value : 0f;

		public static bool anyKeyDown
		{
			get
			{
				foreach (string name in buttons.Keys)
					if (GetButtonDown(name))
						return true;
				return false;
			}
		}

		/// <summary>All buttons and axes read as released for the rest of the frame.</summary>
		public static void ResetInputAxes() { reset = true; }

		internal static void EndFrame()
		{
			reset = false;
			previous.Clear();
			foreach (KeyValuePair<string, bool> pair in buttons)
				previous[pair.Key] = pair.Value;
		}

		internal static void Reset()
		{
			buttons.Clear();
			axes.Clear();
			previous.Clear();
			reset = false;
		}
	}

	/// <summary>Kept in the file PlayerPrefs.txt under Application.persistentDataPath.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;

		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, string>();
					if (File.Exists(FilePath))
						foreach (string line in File.ReadAllLines(FilePath))
						{
							int tab = line.IndexOf('\t');
							if (tab > 0)
								values[line.Substring(0, tab)] = line.Substring(tab + 1);
						}
				}
				return values;
			}
		}

		public static int GetInt(string key, int defaultValue = 0) =>
			Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;

		public static void SetInt(string key, int value)
		{
			Values[key] = value.ToString(CultureInfo.InvariantCulture);
			// Each SetInt writes the file at once here, while Unity keeps changes in memory until
			// Save is called or the player quits.
			Save();
		}

		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> pair in Values)
				lines.Add(pair.Key + "\t" + pair.Value);
			File.WriteAllLines(FilePath, lines);
		}

		internal static void Reload() { values = null; }
	}

	public static class Application
	{
		static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Program");

		/// <summary>Where the game keeps its files; the host may point it elsewhere.</summary>
		public static string persistentDataPath
		{
			get => dataPath;
			set { dataPath = value; PlayerPrefs.Reload(); }
		}

		public static int targetFrameRate = -1;

		/// <summary>
		/// Only raises a flag for the host here; Unity's player would close.
		/// </summary>
		public static void Quit() { Host.QuitRequested = true; }

		/// <summary>Records the address; nothing is opened.</summary>
		public static void OpenURL(string url) { Host.OpenedURL = url; }
	}

	public static class Screen
	{
		public static int width = 1920;
		public static int height = 1080;
	}

	public static class Cursor
	{
		public static bool visible = true;
	}

	/// <summary>Writes to standard error, as Unity writes its player log.</summary>
	public static class Debug
	{
		public static void Log(object message) => Console.Error.WriteLine(message);
		public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
	}

	public struct LayerMask
	{
		static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

		/// <summary>
		/// Only the built-in layer names give a bit here; a layer defined in a project, which Unity
		/// would map, adds nothing to the mask.
		/// </summary>
		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string name in layerNames)
				if (Array.IndexOf(builtIn, name) >= 0)
					mask |= 1 << Array.IndexOf(builtIn, name);
			return mask;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single }

	public static class SceneManager
	{
		/// <summary>Takes effect at the end of the frame: the old scene's objects are destroyed and the new one built.</summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode) => Host.SceneLoad(sceneName);
	}
}

namespace UnityEngine.Rendering
{
	public static class SplashScreen
	{
		public static bool isFinished => true;
	}
}
