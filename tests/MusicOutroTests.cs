using System.IO;
using UnityEngine;
using XInputDotNetPure;
using Xunit;
using Tag = MusicManager.MusicTag;

public class MusicOutroTests : GameTest
{
	/// <summary>The clip of the loudest music source: the loop the player hears.</summary>
	static string Heard()
	{
		AudioSource[] sources = MusicManager.Instance.GetComponents<AudioSource>();
		// Picks the louder of the two sources, and the first one on a tie. This needs exactly two
		// AudioSources on the manager.
		AudioSource loud = sources[0].volume >= sources[1].volume ? sources[0] : sources[1];
		Assert.True(loud.isPlaying);
		return loud.clip.name;
	}

	static Player Player => Find<Player>("Player");

	/// <summary>Puts the player in the second room, waits for the camera, then walks into the outro trigger.</summary>
	static void ReachOutro()
	{
		// This is past the Room1/Room2 edge. The run gives the camera time to move, since the game
		// stands still while it does.
		Player.transform.position = new Vector3(300f, -57f, 0f);
		Host.Run(2f);
		// At 60 units a second, 0.6 s carries the player 36 units right, into the trigger.
		Axis("Horizontal", 1f, 0.6f);
		Host.Run(1.5f);
	}

	static void Submit()
	{
		Press("Submit");
		Host.Run(1.5f);
	}

	static bool Active(string name) => Find<UnityEngine.UI.Image>(name) != null;

	/// <summary>Job 12: Start, then Normal, then a tag of Room1 (Normal again turns to Variation); a forced Outro
	/// fades out and restarts on its loop; a ForcedSongDeactivate in Room2 restarts the song with Room2's tags.</summary>
	[Fact]
	public void SongChangesLoopsByTheRoomTagsAndAForcedSongRestartsAtForcedSongDeactivate()
	{
		StartGame();
		// The first loop heard is Start, so stripping "Start" leaves the song's name. Every other
		// loop is that name plus its tag.
		string song = Heard().Replace("Start", "");
		// While Start plays, the second source already holds the Normal loop that follows it.
		Assert.Equal(song + "Normal", MusicManager.Instance.GetComponents<AudioSource>()[1].clip.name);
		// At 7.5 s Normal still plays. Another 8 s (15.5 s in all) reaches the Variation that a
		// repeated Normal turns into.
		Host.Run(7.5f);
		Assert.Equal(song + "Normal", Heard());
		Host.Run(8f);
		Assert.Equal(song + "Variation", Heard());
		// The tags are set before the fade so that the restart picks the Outro loop.
		MusicManager.Instance.currentTags = new[] { Tag.Outro };
		MusicManager.Instance.ForceFadeOutSong();
		Host.Run(0.5f);
		// Half a second into the fade, the volume is at most half.
		Assert.InRange(MusicManager.Instance.GetComponent<AudioSource>().volume, 0f, 0.5f);
		Host.Run(1f);
		Assert.Equal(song + "Outro", Heard());
		// The trigger is built here, at x = 262, in the room the player is about to enter.
		GameObject gate = new GameObject("Gate");
		gate.transform.position = new Vector3(262f, -57f, 0f);
		gate.AddComponent<BoxCollider2D>().isTrigger = true;
		gate.AddComponent<ForcedSongDeactivate>();
		Player.transform.position = new Vector3(250f, -57f, 0f);
		// Standing 12 units short of the gate leaves the Outro playing.
		Host.Run(2f);
		Assert.Equal(song + "Outro", Heard());
		// 0.2 s at 60 units a second covers the 12 units to the gate. The restart begins again at
		// the Start loop.
		Axis("Horizontal", 1f, 0.2f);
		Host.Run(1.5f);
		Assert.Equal(song + "Start", Heard());
	}

	/// <summary>Job 13: outro text, credits, stats with Exit highlighted; Restart resets the progress and restarts
	/// the game, Exit goes straight to the selection.</summary>
	[Fact]
	public void OutroShowsTextCreditsAndStatsThenRestartResetsAndExitGoesToTheSelection()
	{
		StartGame();
		// This short walk right comes before the outro, so the stats show one coin.
		Axis("Horizontal", 1f, 0.4f);
		ReachOutro();
		Assert.NotNull(Shown("OutroText"));
		Submit();
		Assert.Null(Shown("OutroText"));
		Assert.NotNull(Shown("CreditsText"));
		Submit();
		Assert.Null(Shown("CreditsText"));
		Assert.Equal("1", Shown("CurrentCoins"));
		// Exit is highlighted first. Moving left selects Restart.
		Assert.Equal(CustomButton.State.Highlighted, Find<CustomButton>("OutroExit").buttonState);
		Axis("Horizontal", -1f);
		Assert.Equal(CustomButton.State.Highlighted, Find<CustomButton>("OutroRestart").buttonState);
		Assert.True(File.Exists(Path.Combine(dataPath, "progress.dat")));
		Submit();
		// Restart removes the save file before the game starts again.
		Assert.False(File.Exists(Path.Combine(dataPath, "progress.dat")));
		Host.Run(1f);
		Submit();
		Assert.NotNull(Shown("NewGameText"));
		Submit();
		// The coin count is back to zero, so nothing of the earlier run is kept.
		Assert.Equal("0/2", Shown("Coins"));
		ReachOutro();
		Submit();
		Submit();
		Assert.Null(Shown("Title"));
		Submit();
		// Exit skips the intro and goes straight to the platform selection.
		Assert.Equal("CHOOSE YOUR PLATFORM", Shown("Title"));
		Assert.Null(Shown("IntroText"));
	}

	static bool Unlocked(Achievements.AchievementID id) => Achievements.Instance.IsAchievementUnlocked(id);

	/// <summary>Job 14: the stats an earlier game and this run left, kept at their best by the outro; the medals
	/// against the targets and the achievements of the best medals, on a first run and again after Restart.</summary>
	[Fact]
	public void OutroKeepsTheBestStatsShowsTheirMedalsAndUnlocksTheAchievementsOfTheBestMedals()
	{
		StartGame();
		// As an earlier game and a long run would have left them.
		GameProgress.bestDeaths = 5;
		GameProgress.bestCoins = 120;
		GameProgress.bestScrolls = 3;
		GameProgress.bestRooms = 55;
		GameProgress.Instance.currentTime = 3000f;
		GameProgress.Instance.currentDeaths = 25;
		GameProgress.Instance.enemiesKilled = 21;
		ReachOutro();
		Submit();
		Submit();
		// 3000 s is 50 minutes, shown as "00:50:00". With no earlier best time, it becomes the
		// best.
		Assert.Equal(("00:50:00", "00:50:00"), (Shown("CurrentTime"), Shown("BestTime")));
		Assert.Equal(("25", "5"), (Shown("CurrentDeaths"), Shown("BestDeaths")));
		Assert.Equal(("0", "120"), (Shown("CurrentCoins"), Shown("BestCoins")));
		Assert.Equal(("21", "21"), (Shown("CurrentEnemies"), Shown("BestEnemies")));
		Assert.False(Active("MedalBestTime") || Active("MedalCurrentDeaths") || Active("MedalCurrentCoins") || Active("MedalBestEnemies"));
		Assert.True(Active("MedalBestDeaths") && Active("MedalBestCoins") && Active("MedalBestShots") && Active("MedalCurrentShots"));
		Assert.False(Unlocked(Achievements.AchievementID.Sprinter) || Unlocked(Achievements.AchievementID.Pacifist) || Unlocked(Achievements.AchievementID.Medals));
		Assert.True(Unlocked(Achievements.AchievementID.Deaths) && Unlocked(Achievements.AchievementID.Shots));
		// Restart and play a short run with no kills.
		Host.Run(0.5f);
		Axis("Horizontal", -1f);
		Submit();
		Host.Run(1f);
		Submit();
		Submit();
		ReachOutro();
		Submit();
		Submit();
		// No kills beats the earlier 21, so fewer enemies counts as better.
		Assert.Equal(("0", "0"), (Shown("CurrentEnemies"), Shown("BestEnemies")));
		Assert.True(Active("MedalBestTime") && Active("MedalBestEnemies"));
		Assert.True(Unlocked(Achievements.AchievementID.Sprinter) && Unlocked(Achievements.AchievementID.Pacifist) && Unlocked(Achievements.AchievementID.Medals));
	}

	/// <summary>Job 15: the player's death vibrates the right motor only once the plugged pad is used.</summary>
	[Fact]
	public void OnlyAPadInUseVibratesAndItsMotorsStopAfterTheVibrationTime()
	{
		StartGame();
		// The pad is plugged in but not used yet, so the death below must not vibrate it.
		GamePad.SetState(PlayerIndex.One, new GamePadState { IsConnected = true });
		Player.transform.position = new Vector3(60f, -57f, 0f);
		Axis("Horizontal", 1f, 0.2f);
		Host.Run(0.1f);
		Assert.True(Player.isDying);
		Assert.Equal((0f, 0f), (GamePad.LeftMotor[0], GamePad.RightMotor[0]));
		Host.Run(3f);
		Assert.False(Player.isDying);
		// Pressing A for one frame and then releasing it marks the pad as in use.
		GamePad.SetState(PlayerIndex.One, new GamePadState { IsConnected = true, Buttons = new GamePadButtons { A = ButtonState.Pressed } });
		Host.Frame();
		GamePad.SetState(PlayerIndex.One, new GamePadState { IsConnected = true });
		Player.transform.position = new Vector3(60f, -57f, 0f);
		Axis("Horizontal", 1f, 0.2f);
		Host.Run(0.1f);
		Assert.Equal((0f, 1f), (GamePad.LeftMotor[0], GamePad.RightMotor[0]));
		// The motors stop within 0.3 s of the death.
		Host.Run(0.3f);
		Assert.Equal((0f, 0f), (GamePad.LeftMotor[0], GamePad.RightMotor[0]));
	}

	/// <summary>
	/// 8000 samples at 8000 Hz make each loop one second long, in step with the one-second runs
	/// below.
	/// </summary>
	static MusicManager.Loop Loop(Tag tag, int repeats = 1) =>
		new MusicManager.Loop { tag = tag, clip = AudioClip.Create(tag.ToString(), 8000, 1, 8000, false), loopRepeats = repeats };

	/// <summary>Rules: Start is followed by Normal, a loop repeats its loopRepeats, a tag equal to the last one
	/// turns to Normal (or to Variation after Normal), a tag the song lacks plays its Normal loop.</summary>
	[Fact]
	public void NextLoopFollowsStartWithNormalAvoidsRepeatingATagAndFallsBackToNormal()
	{
		LoadScene(() =>
		{
			GameObject go = new GameObject("Music");
			go.AddComponent<AudioSource>().loop = true;
			MusicManager music = go.AddComponent<MusicManager>();
			music.songFadeInTime = 0.1f;
			// A length of 1000 s keeps the song from ending during the test.
			music.songs = new[] { new MusicManager.Song { length = 1000f, loops = new[] { Loop(Tag.Start), Loop(Tag.Normal), Loop(Tag.Variation), Loop(Tag.Snakes, 2) } } };
			music.currentTags = new[] { Tag.Snakes };
		});
		// Half a second in, each one-second step samples the middle of a loop instead of its edge.
		Host.Run(0.5f);
		// Snakes plays its two repeats. The next Snakes would repeat the last tag, so Normal plays
		// between.
		foreach (string loop in new[] { "Start", "Normal", "Snakes", "Snakes", "Normal", "Snakes", "Snakes" })
		{
			Assert.Equal(loop, Heard());
			Host.Run(1f);
		}
		MusicManager.Instance.currentTags = new[] { Tag.Normal };
		// Normal after Normal turns into Variation, and then back to Normal.
		foreach (string loop in new[] { "Normal", "Variation", "Normal" })
		{
			Assert.Equal(loop, Heard());
			Host.Run(1f);
		}
		// The song has no Bats loop, so its Normal loop plays.
		MusicManager.Instance.currentTags = new[] { Tag.Bats };
		Host.Run(1f);
		Assert.Equal("Normal", Heard());
	}
}
