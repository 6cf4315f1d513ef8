/*
 * Tests drive the game two ways, checking the text each named element shows: directly, by pressing
 * buttons and moving axes while the host advances time, and through Program.Main with console
 * commands.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class SelectionTests : GameTest
{
	[Fact]
	public void IntroSkipsToTheSelectionWhoseDescriptionFollowsThePlatformAndCancelYesQuits()
	{
		GameScene.Register(false);
		Host.LoadScene("Game");
		Host.Run(1f);
		Assert.NotNull(Shown("IntroText"));
		Assert.Null(Shown("Title"));
		Press("Submit");
		Host.Run(1.5f);
		Assert.Null(Shown("IntroText"));
		Assert.StartsWith("SomeToy:", Shown("Description"));
		Axis("Horizontal", 1f);
		Host.Run(0.6f);
		Assert.StartsWith("SomeToy Advanced:", Shown("Description"));
		Axis("Horizontal", -1f);
		Host.Run(0.6f);
		// Two left moves from the advanced entry pass back over SomeToy to Emulator.
		Axis("Horizontal", -1f);
		Host.Run(0.6f);
		Assert.StartsWith("Emulator:", Shown("Description"));
		Press("Cancel");
		// Cancel starts on No, and one left move selects Yes.
		Assert.Equal("> No <", Shown("No"));
		Axis("Horizontal", -1f);
		Assert.Equal("> Yes <", Shown("Yes"));
		Assert.False(Host.QuitRequested);
		Press("Submit");
		Assert.True(Host.QuitRequested);
	}

	[Fact]
	public void StartAnswersANumberItCannotReadAsAnUnknownCommandAndGoesOn()
	{
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		// The first two lines carry arguments that are not numbers, yet the later lines still run.
		Console.SetIn(new StringReader("Horizontal x\nwait Submit\nwait 1\nSubmit\nwait 1.5\n"));
		Console.SetOut(output);
		Program.Main(new string[0]);
		// Restore the real console so other tests still write to it.
		Console.SetOut(console);
		Assert.Contains("Unknown command: Horizontal x", output.ToString());
		Assert.Contains("Unknown command: wait Submit", output.ToString());
		Assert.Equal("CHOOSE YOUR PLATFORM", Shown("Title"));
	}
}
