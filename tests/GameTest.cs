using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The base of the tests: each gets a fresh engine, its own persistentDataPath and the game's statics as they were
/// before any test ran; helpers drive the input frame by frame as a player would.
/// </summary>
public abstract class GameTest : IDisposable
{
	/// <summary>
	/// Filled once, by the first test constructed, so every later test is put back to the values
	/// seen at that point.
	/// </summary>
	static List<(FieldInfo field, object value)> statics;

	protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		// Host is left out of the snapshot below; its own state comes back through Reset instead.
		Host.Reset();
		if (statics == null)
		{
			statics = new List<(FieldInfo, object)>();
			// Open generic types are skipped because their static fields can't be read without
			// type arguments. Const fields are skipped because they can't be set.
			foreach (Assembly assembly in new[] { typeof(GameProgress).Assembly, typeof(Screen).Assembly, typeof(XInputDotNetPure.GamePad).Assembly })
				foreach (Type type in assembly.GetTypes())
					if (!type.IsGenericTypeDefinition && type != typeof(Host))
						foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
							if (!f.IsLiteral)
								statics.Add((f, f.GetValue(null)));
		}
		foreach ((FieldInfo field, object value) in statics)
		{
			object now = field.GetValue(null);
			// An array is emptied in place: the snapshot holds the same array object, so putting
			// the reference back would keep what earlier tests wrote into it.
			if (now is Array array)
				Array.Clear(array);
			else if (!field.IsInitOnly)
				field.SetValue(null, value);
			else if (now != null && now.GetType().GetMethod("Clear", Type.EmptyTypes) is MethodInfo clear && now is IEnumerable)
				clear.Invoke(now, null);
		}
		Directory.CreateDirectory(dataPath);
		// Each test gets its own folder, so save files never carry over between tests.
		Application.persistentDataPath = dataPath;
		// A fixed seed makes anything random in the scripts repeat from run to run.
		UnityEngine.Random.InitState(1);
	}

	/// <summary>Ends the test; no script may have failed on the way.</summary>
	public void Dispose()
	{
		// Errors are copied before Reset, and asserted last, so a failing test still resets the
		// host and deletes its folder.
		string[] errors = Host.Errors.ToArray();
		Host.Reset();
		Directory.Delete(dataPath, true);
		Assert.Empty(errors);
	}

	/// <summary>Presses a button for one frame and releases it the next.</summary>
	protected static void Press(string button)
	{
		Host.SetButton(button, true);
		Host.Frame();
		// Releasing on the next frame keeps the button down for exactly one frame.
		Host.SetButton(button, false);
		Host.Frame();
	}

	/// <summary>Holds an axis at a value for that long (a frame at least), then lets it go for a frame.</summary>
	protected static void Axis(string axis, float value, float seconds = 0f)
	{
		Host.SetAxis(axis, value);
		Host.Frame();
		// With the default of 0 seconds this adds nothing, so the axis is held for the single
		// frame above.
		Host.Run(seconds);
		Host.SetAxis(axis, 0f);
		Host.Frame();
	}

	/// <summary>The text of the active Text of that object's name, as the screen shows it; null when none shows.</summary>
	protected static string Shown(string name)
	{
		foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
			if (text.name == name && text.enabled)
				return text.text;
		return null;
	}

	/// <summary>The active object of that name in the scene; null when there is none.</summary>
	protected static T Find<T>(string name) where T : Component
	{
		foreach (T component in UnityEngine.Object.FindObjectsOfType<T>())
			if (component.name == name)
				return component;
		return null;
	}

	/// <summary>Loads the example's Game scene and waits through the intro to the platform selection.</summary>
	protected static void OpenSelection(bool demo = false)
	{
		GameScene.Register(demo);
		Host.LoadScene("Game");
		Host.Run(1f);
		Press("Submit");
		Host.Run(1.5f);
	}

	/// <summary>Starts the game on the selected platform, through its logo and intro text, and lets it run a second.</summary>
	protected static void StartGame(int platformSteps = 0, bool demo = false)
	{
		OpenSelection(demo);
		// Each step is one push right plus 0.6 s for the selection to move, as in
		// MenuTests.NextPlatform.
		for (int i = 0; i < platformSteps; i++)
		{
			Axis("Horizontal", 1f);
			Host.Run(0.6f);
		}
		Press("Submit");
		Host.Run(2.5f);
		Press("Submit");
		Host.Run(1.5f);
		Press("Submit");
		Host.Run(1f);
	}

	/// <summary>Registers and loads a small scene that the test builds.</summary>
	protected static void LoadScene(Action build)
	{
		// Set before the scene is built, so bodies fall with this gravity from their first frame.
		Physics2D.gravity = new Vector2(0f, -400f);
		Host.RegisterScene("Test", build);
		Host.LoadScene("Test");
	}
}
