using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
	/// <summary>A fresh start of the program (engine, statics and an empty data folder), as a next session.</summary>
	sealed class NextStart : GameTest
	{
		public string Folder => dataPath;
	}

	/// <summary>Holds a button down for that long, then releases it for a frame.</summary>
	static void Hold(string button, float seconds)
	{
		Host.SetButton(button, true);
		Host.Run(seconds);
		Host.SetButton(button, false);
		Host.Frame();
	}

	/// <summary>Moves on the pause menu, then waits out its delay between two moves.</summary>
	static void Move(string axis, float value)
	{
		Axis(axis, value);
		// Waits out the 0.4 s the pause menu needs between two moves.
		Host.Run(0.4f);
	}

	/// <summary>Submits the selected pause menu button and waits for its action and the menu's delay.</summary>
	static void Pick()
	{
		Press("Submit");
		Host.Run(0.4f);
	}

	static void Pause()
	{
		Press("Pause");
		Host.Run(0.6f);
	}

	/// <summary>Pauses, goes down to Exit and says Yes.</summary>
	static void PauseAndExit()
	{
		Pause();
		Move("Vertical", -1f);
		Move("Vertical", -1f);
		Move("Vertical", -1f);
		Pick();
		// In the exit dialog, Yes is one up from where the selection opens.
		Move("Vertical", 1f);
		Pick();
	}

	static void NextPlatform()
	{
		Axis("Horizontal", 1f);
		Host.Run(0.6f);
	}

	/// <summary>Through the logo and the new-game (or continue) text, until the game runs.</summary>
	static void PassIntros()
	{
		Press("Submit");
		Host.Run(1.5f);
		Press("Submit");
		Host.Run(1f);
	}

	static float Mixer(string name)
	{
		GUIManager.Instance.audioMixer.GetFloat(name, out float value);
		return value;
	}

	static Camera PlatformCamera => Find<Camera>("Camera");

	[Fact]
	public void StartingAPlatformFadesSetsItUpShowsTheIntrosRunsTheGameAndLaterContinues()
	{
		OpenSelection();
		NextPlatform();
		NextPlatform();
		Assert.StartsWith("Maple:", Shown("Description"));
		Press("Submit");
		Host.Run(0.25f);
		// Partway through the white fade, and before the platform camera exists.
		Assert.InRange(Find<Image>("WhiteFade").material.GetColor("_Color").a, 0.2f, 0.9f);
		Assert.Null(PlatformCamera);
		Host.Run(2f);
		Assert.Null(Shown("Title"));
		Assert.Equal("GRIMOIRE GLITCH", Shown("LogoText"));
		Assert.Single(Object.FindObjectsOfType<Camera>(), camera => camera.name == "Camera");
		Assert.Equal("PlatformCamera2", PlatformCamera.transform.parent.name);
		// The third platform (index 2): about 0.286, 0.5, 0.714.
		Assert.Equal(new Color(2f / 7f, 0.5f, 1f - 2f / 7f), Find<Camera>("SimulatedPlatform").backgroundColor);
		Assert.Null(Find<MusicManager>("MusicManager"));
		Press("Submit");
		Host.Run(1.5f);
		Assert.Null(Shown("LogoText"));
		Assert.NotNull(Shown("NewGameText"));
		Assert.Null(Shown("ContinueText"));
		// The game stays paused behind the intro text until it is passed.
		Assert.True(Time.timeScale < 0.001f);
		Press("Submit");
		Host.Run(1f);
		Assert.Null(Shown("NewGameText"));
		Assert.Equal(1f, Time.timeScale);
		Assert.True(Find<AudioSource>("MusicManager").isPlaying);
		Assert.False(GUIManager.Instance.blockGui);

		// A coin taken, the progress saved after its wait; the next load continues.
		Axis("Horizontal", 1f, 0.5f);
		Host.Run(16f);
		Assert.True(File.Exists(Path.Combine(dataPath, "progress.dat")));
		Host.LoadScene("Game");
		Host.Run(2.5f);
		Press("Submit");
		Host.Run(1.5f);
		Assert.NotNull(Shown("ContinueText"));
		Assert.Null(Shown("NewGameText"));
	}

	[Fact]
	public void ZoomStopsAtThePlatformLimitsWhileTheHintFlashesThenGoes()
	{
		OpenSelection();
		Press("Submit");
		Host.Run(1.5f);
		Assert.NotNull(Shown("ZoomText"));
		// SomeToy on a 1920x1080 screen: from 540 (the maximum) down to 270.
		Hold("ZoomOut", 1f);
		Assert.Equal(540f, PlatformCamera.orthographicSize);
		// 0.7 s of zooming in reaches neither limit.
		Hold("ZoomIn", 0.7f);
		Assert.InRange(PlatformCamera.orthographicSize, 271f, 535f);
		// The hint's first flash: 2 s shown, 0.15 s hidden.
		Assert.Null(Shown("ZoomText"));
		Host.Run(0.2f);
		Assert.NotNull(Shown("ZoomText"));
		// 8 s in either direction is enough to hit each limit and stop there.
		Hold("ZoomIn", 8f);
		Assert.Equal(270f, PlatformCamera.orthographicSize);
		Hold("ZoomOut", 8f);
		Assert.Equal(540f, PlatformCamera.orthographicSize);
		Assert.Null(Shown("ZoomText"));
		Assert.Null(Find<ZoomMessage>("ZoomMessage"));
	}

	[Fact]
	public void SettingsAreSavedUnderTheIconAndReadBackAtTheNextStart()
	{
		string settings = Path.Combine(dataPath, "settings.dat");
		OpenSelection();
		NextPlatform();
		NextPlatform();
		Press("Submit");
		// The save text shows on the same Submit that picks a platform and is gone within a
		// second.
		Assert.NotNull(Shown("SaveText"));
		Host.Run(1f);
		Assert.Null(Shown("SaveText"));
		Assert.True(File.Exists(settings));
		Host.Run(1.5f);
		PassIntros();
		Hold("ZoomIn", 1f);
		float zoom = PlatformCamera.orthographicSize;
		Assert.True(zoom < 540f);
		// The best stats as an earlier game's outro (UpdateBestStats) left them.
		GameProgress.bestCoins = 42;
		GameProgress.bestTime = 1234.5f;
		// Options: sound 5 -> 4, music 4 -> 3; back to the main menu; the exit dialog saves at once.
		Pause();
		Move("Vertical", -1f);
		Pick();
		Move("Horizontal", -1f);
		Move("Vertical", -1f);
		Move("Horizontal", -1f);
		Press("Cancel");
		Host.Run(0.4f);
		Move("Vertical", -1f);
		Move("Vertical", -1f);
		Press("Submit");
		// Two frames after this Submit the save text must already show.
		Host.Frame();
		Host.Frame();
		Assert.NotNull(Shown("SaveText"));
		Host.Run(1f);
		int seed = PlayerPrefs.GetInt("RandomizeSeed", -1);
		byte[] saved = File.ReadAllBytes(settings);
		// Checked here because NextStart's constructor runs Host.Reset.
		Assert.Empty(Host.Errors);

		// The next start has only settings.dat: no PlayerPrefs, statics as at launch.
		using NextStart next = new NextStart();
		File.WriteAllBytes(Path.Combine(next.Folder, "settings.dat"), saved);
		OpenSelection();
		Assert.StartsWith("Maple:", Shown("Description"));
		Assert.Equal(seed, PlayerPrefs.GetInt("RandomizeSeed", -1));
		Assert.Equal(4, PlayerPrefs.GetInt("SoundVol", -1));
		Assert.Equal(3, PlayerPrefs.GetInt("MusicVol", -1));
		Assert.Equal(42, GameProgress.bestCoins);
		Assert.Equal(1234.5f, GameProgress.bestTime);
		Press("Submit");
		Host.Run(2.5f);
		Assert.Equal(zoom, PlatformCamera.orthographicSize);
		// Sound 4 maps to -5 and music 3 to -10.
		Assert.Equal(-5f, Mixer("SoundVol"));
		Assert.Equal(-10f, Mixer("MusicVol"));
	}

	[Fact]
	public void PauseMenuResumesSetsVolumesShowsHelpRestartsAndExits()
	{
		StartGame();
		Axis("Horizontal", 1f, 0.5f);
		Pause();
		Assert.Equal("PAUSE", Shown("MainMenuTitle"));
		Assert.True(Time.timeScale < 0.001f);
		Pick();
		Host.Run(0.2f);
		Assert.Null(Shown("MainMenuTitle"));
		Assert.Equal(1f, Time.timeScale);

		// Options: sound 5 -> 4, music 4 -> 5.
		Pause();
		Move("Vertical", -1f);
		Pick();
		Move("Horizontal", -1f);
		Move("Vertical", -1f);
		Move("Horizontal", 1f);
		Assert.Equal("Sound: 4/5", Shown("SoundLabel"));
		Assert.Equal("Music: 5/5", Shown("MusicLabel"));
		// Level 5 maps to 0 and each step down to 5 less, as 4 maps to -5.
		Assert.Equal(-5f, Mixer("SoundVol"));
		Assert.Equal(0f, Mixer("MusicVol"));
		Assert.Equal(4, PlayerPrefs.GetInt("SoundVol", -1));
		Assert.Equal(5, PlayerPrefs.GetInt("MusicVol", -1));

		// Help: controls, then the stats page (left of Back), then the controls page (left of Stats).
		Move("Vertical", -1f);
		Pick();
		Assert.NotNull(Shown("Controls"));
		Assert.Null(Shown("CurrentCoins"));
		Move("Horizontal", -1f);
		// Left of Back is Stats.
		Pick();
		Assert.Null(Shown("Controls"));
		Assert.Equal("1", Shown("CurrentCoins"));
		Move("Horizontal", -1f);
		Pick();
		Assert.NotNull(Shown("Controls"));
		Press("Cancel");
		Host.Run(0.4f);
		Press("Cancel");
		Host.Run(0.4f);
		Assert.Equal("PAUSE", Shown("MainMenuTitle"));

		// The exit dialog saves the progress; No, then Restart and Yes.
		Move("Vertical", -1f);
		Move("Vertical", -1f);
		Pick();
		// Opens the exit dialog, then picks its default, No, which still saves.
		Pick();
		Assert.True(File.Exists(Path.Combine(dataPath, "progress.dat")));
		Assert.StartsWith("1/", Shown("Coins"));
		Move("Vertical", 1f);
		Pick();
		Move("Vertical", 1f);
		Pick();
		// Restart with Yes deletes the saved progress.
		Assert.False(File.Exists(Path.Combine(dataPath, "progress.dat")));
		Host.Run(2.5f);
		Press("Submit");
		Host.Run(1.5f);
		Assert.NotNull(Shown("NewGameText"));
		Assert.Null(Shown("IntroText"));
		Assert.StartsWith("0/", Shown("Coins"));
		Press("Submit");
		Host.Run(1f);

		// Exit, Yes: a white fade, then the selection without its intro.
		PauseAndExit();
		Host.Run(1.5f);
		Assert.Equal("CHOOSE YOUR PLATFORM", Shown("Title"));
		Assert.Null(Shown("IntroText"));
		Assert.Null(Shown("Coins"));
	}

	[Fact]
	public void DemoStartsOnlyItsPlatformsOpensTheDoorWithTheAmuletAndOffersTheUpgradeOnExit()
	{
		OpenSelection(demo: true);
		Assert.Equal("DEMO", Shown("DemoBanner"));
		Assert.StartsWith("SomeToy:", Shown("Description"));
		NextPlatform();
		// Full alpha marks the second platform as unavailable in the demo; Submit on it must not
		// start it.
		Assert.Equal(1f, Find<Text>("NotAvailable").color.a);
		Press("Submit");
		Host.Run(2.5f);
		Assert.Null(Shown("LogoText"));
		Assert.NotNull(Shown("Title"));
		NextPlatform();
		Assert.Equal(0f, Find<Text>("NotAvailable").color.a);
		Press("Submit");
		Host.Run(2.5f);
		Assert.NotNull(Shown("LogoText"));
		PassIntros();

		Assert.NotNull(Find<DemoActivator>("DemoDoor"));
		Axis("Horizontal", 1f, 1.6f);
		Assert.Null(Find<DemoActivator>("DemoDoor"));

		// A reposition puts its target at the new local position, also under a scaled parent.
		GameObject wall = new GameObject("Wall");
		// The object stays inactive while it is set up, so the component's Awake and OnEnable only
		// run once its fields are set.
		wall.SetActive(false);
		wall.transform.SetParent(new GameObject("Scaled").transform);
		// With a 2x scaled parent the local position must still be 10, not 5 or 20.
		wall.transform.parent.localScale = new Vector3(2f, 2f, 1f);
		DemoActivator mover = wall.AddComponent<DemoActivator>();
		mover.neededCollectibles = new Collectible[0];
		mover.reposition = true;
		mover.newPos = new Vector3(10f, 0f, 0f);
		wall.SetActive(true);
		Assert.Equal(new Vector3(10f, 0f, 0f), wall.transform.localPosition);

		// Exit, Yes: the demo message first.
		PauseAndExit();
		Assert.NotNull(Shown("DemoMessageText"));
		Assert.Equal("> Get it <", Shown("Upgrade"));
		Assert.Null(Shown("Close"));
		// Upgrade is selected first, so this Submit opens the store page and leaves the message
		// up.
		Press("Submit");
		Assert.Equal("https://store.example/full-game", Host.OpenedURL);
		Axis("Horizontal", 1f);
		Assert.Equal("> Close <", Shown("Close"));
		Press("Submit");
		Assert.Null(Shown("DemoMessageText"));
		Host.Run(1.5f);
		Assert.Equal("CHOOSE YOUR PLATFORM", Shown("Title"));
	}

	[Fact]
	public void FpsCounterShowsTheCurrentAndAverageFrameRate()
	{
		OpenSelection();
		Press("Submit");
		Host.Run(2f);
		Assert.True(Time.timeScale < 0.001f);
		Assert.Equal("Current: 60 FPS\nAverage: 60 FPS\n-", Shown("FPS"));
		// At 30 frames a second the average lags behind.
		Host.Run(0.5f, 1f / 30f);
		Assert.Equal("Current: 30 FPS\nAverage: 36 FPS\n-", Shown("FPS"));
	}

	[Fact]
	public void SoundVolumeWrapsUpFromFiveToZeroAndLeftFromZeroToFive()
	{
		StartGame();
		Pause();
		Move("Vertical", -1f);
		Pick();
		Assert.Equal("Sound: 5/5", Shown("SoundLabel"));
		// Submit on Sound: SoundVolumeUp.
		Pick();
		Assert.Equal("Sound: 0/5", Shown("SoundLabel"));
		// Level 0 maps to -80, not to -25.
		Assert.Equal(-80f, Mixer("SoundVol"));
		Assert.Equal(0, PlayerPrefs.GetInt("SoundVol", -1));
		Move("Horizontal", -1f);
		Assert.Equal("Sound: 5/5", Shown("SoundLabel"));
		Assert.Equal(0f, Mixer("SoundVol"));
		Assert.Equal(5, PlayerPrefs.GetInt("SoundVol", -1));
	}
}
