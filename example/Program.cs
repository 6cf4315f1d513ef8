using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Starts the game as Unity's player would: loads the "Game" scene, runs frames of 1/60 s of game time and takes
/// typed commands, one a line, printing after each one what the screen shows.
/// </summary>
public static class Program
{
	/// <summary>
	/// The buttons the game reads.
	/// </summary>
	static readonly string[] buttons = { "Submit", "Cancel", "Fire1", "Jump", "Pause", "ZoomIn", "ZoomOut" };

	public static void Main(string[] args)
	{
		int data = Array.IndexOf(args, "--data");
		// The path is used only when a word follows "--data"; a trailing "--data" is ignored.
		if (data >= 0 && data + 1 < args.Length)
			Application.persistentDataPath = args[data + 1];
		GameScene.Register(Array.IndexOf(args, "--demo") >= 0);
		Host.LoadScene("Game");
		Host.Frame();
		Console.WriteLine("Commands: a button (Submit, Cancel, Fire1, Jump, Pause, ZoomIn, ZoomOut), hold BUTTON SECONDS, " +
			"AXIS VALUE [SECONDS] (Horizontal, Vertical), wait SECONDS, quit.");
		PrintScreen();
		string line;
		// Stops when the game asks to quit or the input runs out, since ReadLine then gives null.
		while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
		{
			// A null separator splits on any whitespace, so a blank line leaves no words and is
			// skipped.
			string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				continue;
			if (words[0] == "quit")
				break;
			if (!Run(words))
				Console.WriteLine("Unknown command: " + line);
			PrintScreen();
		}
	}

	/// <summary>
	/// Runs one command.
	/// </summary>
	static bool Run(string[] words)
	{
		// A missing number counts as 0 seconds. Parse cannot throw here, because every number was
		// already checked with the same styles and culture.
		float Seconds(int index) => words.Length > index ? float.Parse(words[index], CultureInfo.InvariantCulture) : 0f;
		// Past the command each word but hold's button is a number: a line with a number that can't be read is unknown.
		for (int i = 1; i < words.Length; i++)
			if ((i != 1 || words[0] != "hold") && !float.TryParse(words[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _))
				return false;
		if (words[0] == "wait" && words.Length == 2)
			Host.Run(Seconds(1));
		else if (words[0] == "hold" && words.Length == 3 && Array.IndexOf(buttons, words[1]) >= 0)
			Press(words[1], Seconds(2));
		else if (Array.IndexOf(buttons, words[0]) >= 0 && words.Length == 1)
			Press(words[0], 0f);
		else if ((words[0] == "Horizontal" || words[0] == "Vertical") && words.Length >= 2)
		{
			Host.SetAxis(words[0], Seconds(1));
			if (words.Length > 2)
				Host.Run(Seconds(2));
			else
				Host.Frame();
			// The axis goes back to 0 after the hold, with one more frame so the game sees the
			// release.
			Host.SetAxis(words[0], 0f);
			Host.Frame();
		}
		else
			return false;
		return true;
	}

	/// <summary>
	/// Holds a button down for that long (one frame at least), then releases it for a frame.
	/// </summary>
	static void Press(string button, float seconds)
	{
		Host.SetButton(button, true);
		// GetButtonDown is true only in this frame. With 0 seconds, the press lasts just this
		// frame.
		Host.Frame();
		Host.Run(seconds);
		Host.SetButton(button, false);
		// The release frame lets GetButtonUp fire, and it lets the next press of the same button
		// count as a new one.
		Host.Frame();
	}

	/// <summary>
	/// Prints every Text on screen, by its object's name; the label of a highlighted button is marked with "> ".
	/// </summary>
	static void PrintScreen()
	{
		Console.WriteLine("----");
		foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
		{
			if (!text.enabled || text.color.a <= 0f || text.text.Length == 0)
				continue;
			CustomButton button = text.transform.parent == null ? null : text.transform.parent.GetComponent<CustomButton>();
			string mark = button != null && button.buttonState != CustomButton.State.Normal ? "> " : string.Empty;
			Console.WriteLine(mark + text.name + ": " + text.text.Replace("\n", " | "));
		}
		if (Host.QuitRequested)
			Console.WriteLine("(the game quit)");
	}
}
