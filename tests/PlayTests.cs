using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Playing in the example's Game scene: control, death, collecting, saving and rooms; then the rules of the save
/// file and of the camera's screen division.
/// </summary>
public class PlayTests : GameTest
{
	string ProgressFile => Path.Combine(dataPath, "progress.dat");

	/// <summary>Runs frames until the condition holds, for that long at most; whether it holds.</summary>
	static bool Until(Func<bool> done, float seconds)
	{
		// Each step is one frame at 60 fps. The condition is checked again after the loop, so a
		// last-frame success counts.
		for (float t = 0f; t < seconds && !done(); t += 1f / 60f)
			Host.Frame();
		return done();
	}

	/// <summary>Moves the pause menu's selection that many buttons down (up when negative), then submits it.</summary>
	static void Pick(int steps)
	{
		for (int i = 0; i < Math.Abs(steps); i++)
		{
			// A negative Vertical axis moves down, so positive steps push -1.
			Axis("Vertical", -Math.Sign(steps));
			Host.Run(0.4f);
		}
		Press("Submit");
		Host.Run(0.5f);
	}

	/// <summary>Adds an 8x8 trigger with a renderer, a sound, an animator and the component, as the scene's items have.</summary>
	static T Item<T>(string name, float x, float y = -60f) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.position = new Vector3(x, y, 0f);
		BoxCollider2D box = go.AddComponent<BoxCollider2D>();
		box.size = new Vector2(8f, 8f);
		box.isTrigger = true;
		go.AddComponent<SpriteRenderer>();
		go.AddComponent<AudioSource>();
		go.AddComponent<Animator>();
		return go.AddComponent<T>();
	}

	void WriteProgress(Action<BinaryWriter> write)
	{
		using (BinaryWriter writer = new BinaryWriter(File.Create(ProgressFile)))
			write(writer);
	}

	/// <summary>A section of the save file: its count, then each id marked taken.</summary>
	static void Section(BinaryWriter writer, params int[] ids)
	{
		// A section is an int count, then each id as an int followed by a bool.
		writer.Write(ids.Length);
		foreach (int id in ids)
		{
			writer.Write(id);
			writer.Write(true);
		}
	}

	static bool Unlocked(Achievements.AchievementID id) => Achievements.Instance.IsAchievementUnlocked(id);

	[Fact]
	public void PlayerWalksTurnsJumpsLandsAndShootsUntilTheClipIsEmpty()
	{
		StartGame();
		Player player = Find<Player>("Player");
		PlayerControl control = player.GetComponent<PlayerControl>();
		Animator animator = player.GetComponent<Animator>();
		Host.SetAxis("Horizontal", 1f);
		Host.Run(0.3f);
		Assert.Equal("Walk", animator.currentState);	// 60 units a second from x = -90
		// 0.3 s at 60 units a second from x = -90 gives about -72.
		Assert.InRange(player.transform.position.x, -75f, -70f);
		Axis("Horizontal", -1f);
		Assert.False(control.facingRight);
		Assert.Equal(-1f, player.transform.localScale.x);

		// No one-shot has played yet, so the land sound checked below comes from this jump.
		Assert.Null(player.GetComponent<AudioSource>().lastOneShot);
		Press("Jump");
		float top = player.transform.position.y;
		bool landed = false;
		// 60 frames is about one second, enough for the jump to rise and land.
		for (int i = 0; i < 60; i++, Host.Frame())
		{
			top = Mathf.Max(top, player.transform.position.y);
			landed |= animator.currentState == "Land";
		}
		Assert.InRange(top, -32f, -27f);
		Assert.True(landed);
		Assert.Same(control.landSound, player.GetComponent<AudioSource>().lastOneShot);
		Assert.Equal(-57f, player.transform.position.y, 0.5f);

		Press("Fire1");	// to the left, at the wall
		Assert.Equal("1/2", Shown("Bullets"));
		Assert.Equal(1, GameProgress.Instance.currentShots);
		Assert.Equal(-200f, Find<Rigidbody2D>("Bullet(Clone)").velocity.x);
		Press("Fire1");
		Host.Run(1f);
		// The second bullet hits the wall within the second.
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<Bullet>());
		// The clip is empty, so this press fires nothing and the shot count stays at 2.
		Press("Fire1");
		Assert.Equal("0/2", Shown("Bullets"));
		Assert.Equal(2, GameProgress.Instance.currentShots);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<Bullet>());
	}

	[Fact]
	public void ADamagerAndAnArrowKillThePlayerWhoComesBackAtItsRespawnPoint()
	{
		StartGame();
		Player player = Find<Player>("Player");
		Host.SetAxis("Horizontal", 1f);	// past every item (the guardian at x = 10 sets the respawn point last) into the enemy
		Assert.True(Until(() => player.isDying, 4f));
		Host.SetAxis("Horizontal", 0f);
		Assert.Equal(1, GameProgress.Instance.currentDeaths);
		Assert.True(Until(() => !player.isDying, 3f));
		Assert.Equal(new Vector3(10f, -57f, 0f), player.transform.position);
		Assert.Equal(Vector2.zero, player.GetComponent<Rigidbody2D>().velocity);	// not still falling

		Arrow arrow = Item<Arrow>("Arrow", 50f, -57f);
		arrow.isMoving = true;
		arrow.speed = 100f;
		arrow.hitEffect = Host.MakePrefab(new GameObject("Quill"));
		Assert.True(Until(() => player.isDying, 1f));
		Assert.Equal(2, GameProgress.Instance.currentDeaths);
		Assert.True(Until(() => !player.isDying, 3f));
		Assert.Equal(new Vector3(10f, -57f, 0f), player.transform.position);
	}

	[Fact]
	public void WalkingRightTakesEveryKindOfItemWithItsCountersAndAchievements()
	{
		StartGame();
		GameProgress progress = GameProgress.Instance;
		Press("Fire1");	// the bullet stops at the first coin; the Bullets pickup refills the clip
		Assert.Equal("1/2", Shown("Bullets"));
		// Between the guardian (x = 10) and the enemy (x = 80): a pot up in the air that a trigger on the way breaks.
		Item<Coin>("MoreCoin", 24f);
		Pot farPot = Item<Pot>("FarPot", 60f, 40f);
		farPot.holdsCoin = true;
		Item<CollectTrigger>("PotTrigger", 32f).collectible = farPot;
		Amulet chalice = progress.chalice = Item<Amulet>("Chalice", 40f);
		Item<Chest>("GemChest", 48f).holdsGem = true;
		Item<Chest>("CoinChest", 58f);
		// This frame lets the new items register before the counters are read.
		Host.Frame();
		// Five coins: the scene's two, plus MoreCoin, the pot's coin and CoinChest's (2 + 1 + 1 +
		// 1). The two gems come from the scene's chest and GemChest.
		Assert.Equal("0/5", Shown("Coins"));

		Axis("Horizontal", 1f, 1.6f);	// to x = 6: coin, chest with gem, pot with coin, bullets, amulet, guardian
		Assert.Equal("2/5", Shown("Coins"));
		Assert.Equal("1/2", Shown("Gems"));
		Assert.Equal("2/2", Shown("Bullets"));
		Assert.Equal(1, progress.currentScrolls);
		Assert.True(Find<Guardian>("Guardian").collected);
		Assert.True(Unlocked(Achievements.AchievementID.Shiny));
		Assert.False(Unlocked(Achievements.AchievementID.ChestMaster));

		Axis("Horizontal", 1f, 0.45f);	// to x = 35
		Assert.Equal("4/5", Shown("Coins"));
		Assert.True(farPot.collected);
		Assert.True(chalice.collected);
		Assert.Equal(1, progress.currentScrolls);
		Assert.False(Unlocked(Achievements.AchievementID.HighFive));

		Axis("Horizontal", 1f, 0.35f);	// to x = 58; a chest counts its contents once it shows them
		Host.Run(0.6f);
		Assert.Equal("5/5", Shown("Coins"));
		Assert.Equal("2/2", Shown("Gems"));
		Assert.True(Unlocked(Achievements.AchievementID.HighFive));
		Assert.True(Unlocked(Achievements.AchievementID.ChestMaster));
	}

	[Fact]
	public void ProgressIsSavedAfterTheWaitOrAtTheExitDialogAndContinuedByANewScene()
	{
		StartGame();	// the progress started about 4 s ago, as the platform was chosen
		Axis("Horizontal", 1f, 1.6f);	// every item of Room1
		Host.Run(10f);
		// About 4 + 1.6 + 10 = 15.6 s from the start is still short of the 20-s wait. 5 more
		// seconds pass it.
		Assert.False(File.Exists(ProgressFile));
		Host.Run(5f);
		byte[] saved = File.ReadAllBytes(ProgressFile);
		Press("Fire1");	// kills the enemy: another save waits 20 s
		Host.Run(1f);
		Assert.Equal(saved, File.ReadAllBytes(ProgressFile));
		Press("Pause");
		Host.Run(1f);
		Pick(3);	// Exit: the dialog saves now
		byte[] forced = File.ReadAllBytes(ProgressFile);
		// The forced save also holds the kill made after the timed save.
		Assert.NotEqual(saved, forced);
		Press("Cancel");
		Press("Cancel");
		Host.Run(1f);

		// A new scene continues from the saved file.
		StartGame();
		Assert.Equal("2/2", Shown("Coins"));
		Assert.Equal("1/1", Shown("Gems"));
		Assert.Equal(1, GameProgress.Instance.currentScrolls);
		Assert.Equal(1, GameProgress.Instance.enemiesKilled);
		Assert.Equal(new Vector3(10f, -57f, 0f), Find<Player>("Player").transform.position);

		// Nine bytes per one-id section (4 + 4 + 1), for two sections, make 18 bytes.
		File.WriteAllBytes(ProgressFile, forced[..18]);	// an older file: only the coins and the chests, one of each
		StartGame();
		Assert.Equal("1/2", Shown("Coins"));
		Assert.Equal("1/1", Shown("Gems"));
		Assert.False(Find<Pot>("Pot").collected);

		Press("Pause");
		Host.Run(1f);
		Pick(2);	// Restart
		Pick(-1);	// Yes
		Assert.False(File.Exists(ProgressFile));
	}

	[Fact]
	public void CrossingIntoRoom2MovesTheCameraAndEntersAndLeavesTheRooms()
	{
		StartGame();
		Transform camera = Find<CameraFollow>("GameCamera").transform;
		LevelScreen room1 = Find<LevelScreen>("Room1"), room2 = Find<LevelScreen>("Room2");
		Damager enemy = Find<Damager>("Enemy");
		Bullets pickup = Find<Bullets>("Bullets");
		MovingSpikes spikes = Item<MovingSpikes>("Spikes", 300f);
		// The spikes belong to Room2, so they move only while Room2 is the current room.
		spikes.myLevel = room2;
		Assert.False(room1.minimapCellFog.activeSelf);
		Assert.True(room2.minimapCellFog.activeSelf);
		Assert.Same(room1.musicTags, MusicManager.Instance.currentTags);

		Axis("Horizontal", 1f, 2.1f);	// to x = 36, taking every item
		Press("Fire1");
		Host.Run(0.5f);
		Assert.True(enemy.isDead);
		Assert.True(pickup.collected);
		Assert.False(spikes.isMoving);
		Assert.Equal(0, GameProgress.Instance.currentRooms);
		Host.SetAxis("Horizontal", 1f);
		Assert.True(Until(() => Time.timeScale < 1f, 3f));	// the game stands still while the camera moves
		Host.Run(0.75f);
		// Halfway through the move, the camera is between the two screens at x = 0 and x = 240.
		Assert.InRange(camera.position.x, 60f, 180f);
		Assert.True(Until(() => Time.timeScale == 1f, 2f));
		Host.SetAxis("Horizontal", 0f);
		Assert.Equal(new Vector3(240f, 0f, -10f), camera.position);
		Assert.False(room2.minimapCellFog.activeSelf);
		Assert.Same(room2.musicTags, MusicManager.Instance.currentTags);
		Assert.True(spikes.isMoving);
		// Leaving Room1 brings back its enemy and its Bullets pickup.
		Assert.False(enemy.isDead);
		Assert.False(pickup.collected);
		Assert.Equal(1, GameProgress.Instance.currentRooms);	// Room2, seen and with nothing to take

		Host.SetAxis("Horizontal", -1f);
		Assert.True(Until(() => Time.timeScale < 1f, 3f));
		Assert.True(Until(() => Time.timeScale == 1f, 3f));
		Host.SetAxis("Horizontal", 0f);
		Assert.Equal(new Vector3(0f, 0f, -10f), camera.position);
		Assert.False(spikes.isMoving);
		Assert.Equal(2, GameProgress.Instance.currentRooms);	// Room1: its Bullets pickup does not count

		// A left shake moves the camera 2 units, then returns it once the time is up.
		CameraFollow.Shake(CameraFollow.ScreenShake.Left, 0.2f);
		Host.Run(0.05f);
		Assert.Equal(-2f, camera.position.x);
		Host.Run(0.5f);
		Assert.Equal(new Vector3(0f, 0f, -10f), camera.position);
	}

	[Fact]
	public void TheSaveFileSkipsUnknownIdsInEverySection()
	{
		WriteProgress(w =>
		{
			// Id 99 matches nothing in the scene and is skipped. The known id after it is still
			// read.
			Section(w, 99, 0);	// coins
			Section(w, 99, 0);	// chests
			Section(w, 99, 0);	// pots
			Section(w, 99);	// destructibles: none in the scene
			Section(w, 99);	// pressure plates: none in the scene
			Section(w, 99, 1);	// rooms: Room2 seen
			w.Write(1);	// bullets
			w.Write(-90f);	// respawn point
			w.Write(-57f);
			Section(w, 99, 0);	// amulets
			Section(w, 99, 0);	// guardians
			w.Write(3);	// enemies killed; no achievements: an older file
		});
		StartGame();
		Assert.Equal("2/2", Shown("Coins"));
		Assert.Equal("1/1", Shown("Gems"));
		// The clip count comes from the file, not from a full clip.
		Assert.Equal("1/2", Shown("Bullets"));
		Assert.False(Find<LevelScreen>("Room2").minimapCellFog.activeSelf);
		Assert.True(Find<Amulet>("Amulet").collected);
		Assert.True(Find<Guardian>("Guardian").collected);
		Assert.Equal(3, GameProgress.Instance.enemiesKilled);
	}

	[Fact]
	public void FilesThatEndEarlyKeepWhatTheyHoldAndTheSavesGoOn()
	{
		WriteProgress(w =>
		{
			Section(w, 0);	// coins: the first taken
			w.Write(1);	// chests: one, cut before its id
		});
		// 13 bytes: one nine-byte section and the next section's count.
		long cut = new FileInfo(ProgressFile).Length;
		using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(dataPath, "settings.dat"))))
			writer.Write(2);	// the sound volume, cut before the music's
		StartGame();
		// The volume that was read is kept even though the file ends before the next value.
		Assert.Equal(2, PlayerPrefs.GetInt("SoundVol"));
		Assert.Equal("1/2", Shown("Coins"));
		Axis("Horizontal", 1f, 1.6f);
		// 21 s passes the 20-s wait, so the short file is written over.
		Host.Run(21f);
		Assert.True(new FileInfo(ProgressFile).Length > cut);	// saved again
	}

	[Fact]
	public void TheSecondAchievementBatchFollowsTheFirstAndFilesWithoutItGetWorseStats()
	{
		void Write(bool secondBatch) => WriteProgress(w =>
		{
			for (int i = 0; i < 6; i++)
				w.Write(0);	// no coins, chests, pots, destructibles, plates, rooms
			w.Write(2);
			w.Write(-90f);
			w.Write(-57f);
			for (int i = 0; i < 3; i++)
				w.Write(0);	// no amulets, guardians, enemies killed
			// The first batch holds 15 achievements, ids 0 to 14. The second holds 5 more, ids 15
			// to 19.
			w.Write(15);
			for (int i = 0; i < 15; i++)
				w.Write(i == (int)Achievements.AchievementID.Shiny);
			if (!secondBatch)
				return;
			w.Write(5);
			for (int i = 15; i < 20; i++)
				w.Write(i == (int)Achievements.AchievementID.Deaths || i == (int)Achievements.AchievementID.Medals);
			w.Write(120f);	// time, deaths, shots
			w.Write(4);
			w.Write(7);
		});
		Write(true);
		StartGame();
		Assert.True(Unlocked(Achievements.AchievementID.Shiny));
		Assert.True(Unlocked(Achievements.AchievementID.Deaths));
		Assert.True(Unlocked(Achievements.AchievementID.Medals));
		Assert.False(Unlocked(Achievements.AchievementID.Sprinter));
		Assert.False(Unlocked(Achievements.AchievementID.Shots));
		Assert.False(Unlocked(Achievements.AchievementID.Pacifist));
		// The stored 120 s plus the few seconds the start takes.
		Assert.InRange(GameProgress.Instance.currentTime, 120f, 125f);
		Assert.Equal(4, GameProgress.Instance.currentDeaths);
		Assert.Equal(7, GameProgress.Instance.currentShots);

		Write(false);
		StartGame();
		// With no second batch, the stats fall back to 9000 s, 100 deaths and 500 shots.
		Assert.InRange(GameProgress.Instance.currentTime, 9000f, 9005f);
		Assert.Equal(100, GameProgress.Instance.currentDeaths);
		Assert.Equal(500, GameProgress.Instance.currentShots);
	}

	[Fact]
	public void TheCameraGoesToTheScreenLeftOfAndBelowTheOriginAlsoFromItsEdge()
	{
		StartGame();
		Player player = Find<Player>("Player");
		// The player is made kinematic so that it stays where it is placed instead of falling.
		player.GetComponent<Rigidbody2D>().isKinematic = true;
		Vector3 CameraAfterMoving(float x, float y)
		{
			player.transform.position = new Vector3(x, y, 0f);
			Host.Run(3f);
			return Find<CameraFollow>("GameCamera").transform.position;
		}
		// With screens 240 wide and 160 high, x = -200 lies in the screen from -360 to -120, and y
		// = -100 lies in the one centred at -160.
		Assert.Equal(new Vector3(-240f, -160f, -10f), CameraAfterMoving(-200f, -100f));
		Assert.Equal(new Vector3(0f, 0f, -10f), CameraAfterMoving(-90f, -57f));
		// The point behind the player (8 units back) on the screens' edge at x = -360: the player is in screen -240.
		Assert.Equal(new Vector3(-240f, -160f, -10f), CameraAfterMoving(-352f, -100f));
	}
}
