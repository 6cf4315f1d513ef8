using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// This component keeps the persistent information to be saved in between sessions, as well as a list of
/// references of all collectible objects in the game.
/// </summary>
public class GameProgress : MonoBehaviour 
{
	/// <summary>
	/// Singleton instance.
	/// </summary>
	private static GameProgress instance;

	/// <summary>
	/// Randomize seed.
	/// </summary>
	public static int randomizeSeed;

	/// <summary>
	/// Flag for when the game is on "Demo mode": for the developers, when they release a quick and dirty playable
	/// preview of the game, they will need none of the body-of-the-work level things, and this just bypasses some
	/// code so that players can access the demo's final scene without worrying about the final game saves.
	/// </summary>
	public static bool isDemo;
	
	/// <summary>
	/// Stop loading progress on restarting.
	/// </summary>
	protected static bool noLoadOnReset;

	/// <summary>
	/// Total coins.
	/// </summary>
	public int totalCoins;
	
	/// <summary>
	/// Total gems.
	/// </summary>
	public int totalGems;

	/// <summary>
	/// Reference to the Player.
	/// </summary>
	public Player player;

	/// <summary>
	/// The current play time.
	/// </summary>
	public float currentTime;
	
	/// <summary>
	/// The current number of player deaths.
	/// </summary>
	public int currentDeaths;

	/// <summary>
	/// Best result for coins.
	/// </summary>
	public static int bestCoins;
	
	/// <summary>
	/// Current scrolls.
	/// </summary>
	public int currentScrolls;
	
	/// <summary>
	/// The best scores.
	/// </summary>
	public static int bestScrolls;

	/// <summary>
	/// Current completed rooms.
	/// </summary>
	public int currentRooms;
	
	/// <summary>
	/// The best scores.
	/// </summary>
	public static int bestRooms;
	
	/// <summary>
	/// The current shots.
	/// </summary>
	public int currentShots;
	
	/// <summary>
	/// The enemies killed.
	/// </summary>
	public int enemiesKilled;

	/// <summary>
	/// The best scores.
	/// </summary>
	public static float bestTime = 36000f;
	public static int bestDeaths = 999;
	public static int bestShots = 999;
	public static int bestEnemies = 999;

	/// <summary>
	/// Reference to the amulet that marks the chalice item.
	/// </summary>
	public Amulet chalice;

	/// <summary>
	/// Amount of coins collected. A property: setter updates the counter.
	/// </summary>
	protected int coinsCollected;
	public int CoinsCollected
	{
		get { return coinsCollected; }
		set
		{
			coinsCollected = value;
			UpdateCoinsCounter();
		}
	}

	/// <summary>
	/// Amount of gems collected.
	/// </summary>
	protected int gemsCollected = 0;
	
	/// <summary>
	/// Maximum bullets in one clip.
	/// </summary>
	public int bulletClip = 2;

	/// <summary>
	/// Amount of bullets left in the clip. A property: setter updates the counter.
	/// </summary>
	protected int bullets = 5;
	public int Bullets
	{
		get { return bullets; }
		set { 
			bullets = value;
			UpdateBulletsCounter();
		}
	}

	/// <summary>
	/// Amount of gems collected. A property: setter updates the counter.
	/// </summary>
	public int Gems
	{
		get { return gemsCollected; }
		set
		{
			gemsCollected = value;
			UpdateGemsCounter();
		}
	}

	/// <summary>
	/// Tightly stored references to all collectibles in the game.
	/// </summary>
	protected List<Coin> coins;
	protected List<Chest> chests;
	protected List<Pot> pots;
	protected List<Destructible> breakables;
	protected List<PressurePlate> plates;
	protected List<LevelScreen> levels;
	protected List<LevelScreen> uncheckedLevels;
	protected List<Amulet> amulets;
	protected List<Guardian> guardians;

	/// <summary>
	/// Make sure that the initial save routine does not occur before actually loading progress.
	/// </summary>
	protected bool gameLoaded = false;
	
	/// <summary>
	/// Wait a lot before saving the first time.
	/// </summary>
	protected float saveWaitTime;
	
	/// <summary>
	/// Time between saves.
	/// </summary>
	protected const float timeBetweenSaves = 20;
	
	/// <summary>
	/// Save as soon as the wait time gets to zero (do not accumulate save instructions).
	/// </summary>
	protected bool saveDirty;

	/// <summary>
	/// The singleton instance.
	/// </summary>
	public static GameProgress Instance
	{
		get { return instance; }
	}

	/// <summary>
	/// Setup the singleton. Initialize lists that the objects in the scene register themselves into.
	/// </summary>
	private void Awake ()
	{
		instance = this; //singleton

		//some lists to register all collectible objects in the scene, to facilitate progress tracking
		coins = new List<Coin>();
		chests = new List<Chest>();
		pots = new List<Pot>();
		breakables = new List<Destructible>();
		plates = new List<PressurePlate>();
		levels = new List<LevelScreen>();
		uncheckedLevels = new List<LevelScreen>();
		amulets = new List<Amulet>();
		guardians = new List<Guardian>();

		//initialize randomize seed
		randomizeSeed = PlayerPrefs.GetInt("RandomizeSeed", UnityEngine.Random.Range(0, 4));

		//make sure total items start at zero
		totalCoins = 0;
		totalGems = 0;
	}
	
	/// <summary>
	/// Wait some frames for scene scripts to register lists of references to the objects, then load saved data
	/// into the references and start the saving routine.
	/// </summary>
	private IEnumerator Start () 
	{
		//wait for scene to be ready, references to be registered
		yield return null;
		// Objects add themselves to the lists from their own Start, so loading waits two frames
		// first; loading earlier would find empty lists, and every saved id would be skipped as
		// unknown.
		yield return null;

		//initialize randomize seed
		PlayerPrefs.SetInt("RandomizeSeed", randomizeSeed);

		//process progress load
		saveWaitTime = timeBetweenSaves;
		// The wait time is set before LoadProgress because the reset path inside it sets the wait
		// to zero; in the other order, the post-reset save would be pushed back by the full
		// interval.
		LoadProgress();

		//start saving routine
		StartCoroutine(DelayedSave());
	}

	/// <summary>
	/// Update and check for the requirement of saving both game progress and user settings (both use the same icon
	/// but different files). The icon is turned on or off depending on the occurrence of save events.
	/// </summary>
	protected IEnumerator DelayedSave()
	{
		// Both flags live outside the loop, so a save decided in one pass still happens after the
		// frame yield. The timers use unscaled time so that the countdown keeps running while the
		// game is paused with a zero time scale.
		bool saveNowProgress = false, saveNowSettings = false;
		while (true)
		{
			//update wait time for next save
			if (saveWaitTime > 0)
				saveWaitTime -= Time.unscaledDeltaTime;
			else if (saveDirty)
				saveNowProgress = true;
			// Settings share this loop and the save icon but keep their own timer and dirty flag,
			// so either file can be written without the other.
			if (PlatformSelection.saveSettingsWaitTime > 0)
				PlatformSelection.saveSettingsWaitTime -= Time.unscaledDeltaTime;
			else if (PlatformSelection.saveSettingsDirty)
				saveNowSettings = true;
			
			//turn icon on
			if (saveNowProgress || saveNowSettings)
				SaveIcon.Show(true);

			//wait a frame so that the icon shows before the disk operation
			yield return null;
			// This is one frame after the icon was shown, so the icon is on screen during the
			// blocking file write.
			if (saveNowProgress || saveNowSettings)
			{
				//save depending on each case, then turn off and wait a frame
				if (saveNowProgress)
				{
					saveNowProgress = false;
					SaveToDisk();
				}
				if (saveNowSettings)
				{
					saveNowSettings = false;
					PlatformSelection.SaveSettingsToDisk();
				}
				// The icon is hidden only after both writes, then one more frame passes before the
				// timers are checked again.
				SaveIcon.Show(false);
				yield return null;
			}
		}
	}

	/// <summary>
	/// Update the coins counter in the GUI.
	/// </summary>
	protected void UpdateCoinsCounter()
	{
		// The counter reads collected over registered, for example "3/40", so it changes both on
		// collection and when a new coin registers.
		GUIManager.Instance.coinsCounter.text = string.Empty + coinsCollected + "/" + totalCoins;
	}

	/// <summary>
	/// Update the gems counter in the GUI.
	/// </summary>
	protected void UpdateGemsCounter()
	{
		GUIManager.Instance.gemsCounter.text = string.Empty + gemsCollected + "/" + totalGems;
	}

	/// <summary>
	/// Update the bullets counter in the GUI.
	/// </summary>
	protected void UpdateBulletsCounter()
	{
		GUIManager.Instance.bulletsCounter.text = string.Empty + bullets + "/" + bulletClip;
	}

	/// <summary>
	/// Update data and status for a collected coin. It receives a reference to the coin to save it as collected, but
	/// it's an optional method parameter. If null, it will skip that.
	/// </summary>
	public void CollectCoin(Coin coin, bool save = true)
	{
		// This goes through the property so the GUI counter updates before the guardians read the
		// new total.
		CoinsCollected++;
		if (coin != null)
			coin.collected = true;
		foreach (Guardian guardian in guardians) //update guardian status
			guardian.UpdateStatus();
		// The checks are nested, so Hoarder is only checked at 99 coins or more: it needs both 99
		// coins and every registered coin.
		if (CoinsCollected >= 5) //unlock HI5 achievement
		{
			Achievements.Instance.UnlockAchievement(Achievements.AchievementID.HighFive);
			if (CoinsCollected >= 99) //unlock 99 coins
			{
				Achievements.Instance.UnlockAchievement(Achievements.AchievementID.Got99);
				if (CoinsCollected >= totalCoins) //unlock hoarder achievement
					Achievements.Instance.UnlockAchievement(Achievements.AchievementID.Hoarder);
			}
		}
		// Callers that restore state in bulk pass false; otherwise this only marks a save as
		// pending, and the disk write waits for the save loop.
		if (save)
			SaveProgress(false);	
	}
	
	/// <summary>
	/// Update data and status for a collected gem.
	/// </summary>
	public void CollectGem(Gem gem, bool save = true)
	{
		Gems++;
		foreach (Guardian guardian in guardians) //update guardian status
			guardian.UpdateStatus();
		Achievements.Instance.UnlockAchievement(Achievements.AchievementID.Shiny);
		// With no registered gems, totalGems is 0, so the first gem also unlocks this.
		if (Gems >= totalGems)
			Achievements.Instance.UnlockAchievement(Achievements.AchievementID.ChestMaster);
		if (save)
			SaveProgress(false);
	}
	
	/// <summary>
	/// Collecting for a chest is lightweight, since we don't have to alter any amount of the game progress immediately,
	/// everything is handled when the chest is opened (for animations), and the chest's contents are revealed.
	/// </summary>
	public void CollectChest(Chest chest, bool save = true)
	{
		chest.collected = true; //mark as collected, used by the save routines
	}

	/// <summary>
	/// A pot can hold a collectible, so we update the overall "total" counter when we register the object. In this
	/// method we only update the flag for it being collected ("broken").
	/// </summary>
	public void CollectPot(Pot pot, bool save = true)
	{
		pot.collected = true;
		if (save && !pot.holdsCoin) //if it is a coin, save progress will be called by the coin being collected
			SaveProgress(false);
	}
	
	/// <summary>
	/// Breaking a destructible will only save it as destroyed, no contents to get.
	/// </summary>
	public void BreakDestructible(Destructible breakable, bool save = true)
	{
		breakable.isBroken = true;
		if (save)
			SaveProgress(false);
	}
	
	/// <summary>
	/// Pressure plates only request a save.
	/// </summary>
	public void ActivatePressurePlate(PressurePlate plate, bool save = true)
	{
		if (save)
			SaveProgress(false);
	}
	
	/// <summary>
	/// Screens being visited only request a save.
	/// </summary>
	public void VisitLevelScreen(LevelScreen level, bool save = true)
	{
		if (save)
			SaveProgress(false);
	}
	
	/// <summary>
	/// Collecting an amulet is quite simple: chalices aren't counted as scrolls, and the amulet has its flag set.
	/// </summary>
	public void CollectAmulet(Amulet amulet, bool save = true)
	{
		// This compares references, so only the exact amulet object assigned as chalice is
		// excluded from the scroll count.
		if (amulet != chalice) //chalice isn't counted as "scroll"
			currentScrolls++;
		amulet.collected = true;
		if (save)
			SaveProgress(false);
	}
	
	/// <summary>
	/// Guardians: just a simple flag.
	/// </summary>
	public void CollectGuardian(Guardian guardian, bool save = true)
	{
		guardian.collected = true;
		if (save)
			SaveProgress(false);
	}

	/// <summary>
	/// Each time a coin is created, it qualifies as possible to be collected. This just updates that statistic.
	/// </summary>
	public void RegisterCoin(Coin coin)
	{
		// Coins with id -1 are neither tracked nor counted, and a coin registering twice is
		// counted once.
		if (coin.coinId != -1 && !coins.Contains(coin))
		{
			coins.Add(coin);
			totalCoins++;
			UpdateCoinsCounter();
		}
	}
	
	/// <summary>
	/// Same as before, but for chests.
	/// </summary>
	public void RegisterChest(Chest chest)
	{
		if (!chests.Contains(chest))
		{
			chests.Add(chest);
			// A chest adds to exactly one total: a gem if it holds one, otherwise a coin.
			if (chest.holdsGem)
			{
				totalGems++;
				UpdateGemsCounter();
			}
			else
			{
				totalCoins++;
				UpdateCoinsCounter();
			}
		}
	}
	
	/// <summary>
	/// Same as before, but for pots.
	/// </summary>
	public void RegisterPot(Pot pot)
	{
		if (!pots.Contains(pot))
		{
			pots.Add(pot);
			if (pot.holdsCoin)
			{
				totalCoins++;
				UpdateCoinsCounter();
			}
		}
	}
	
	/// <summary>
	/// Same as before, but for destructibles.
	/// </summary>
	public void RegisterDestructible(Destructible breakable)
	{
		if (!breakables.Contains(breakable))
		{
			breakables.Add(breakable);
		}
	}
	
	/// <summary>
	/// Same as before, but for pressure plates.
	/// </summary>
	public void RegisterPressurePlate(PressurePlate plate)
	{
		if (!plates.Contains(plate))
		{
			plates.Add(plate);
		}
	}
	
	/// <summary>
	/// Same as before, but for level screens.
	/// </summary>
	public void RegisterLevelScreen(LevelScreen level)
	{
		if (!levels.Contains(level))
		{
			levels.Add(level);
			// Only screens whose check icon is not yet showing go on the list. LevelScreen
			// instantiates and hides its icon before registering, so at that point every screen
			// with an icon qualifies.
			if (level.hasCompletedIcon && !level.completedIcon.activeInHierarchy)
				uncheckedLevels.Add(level);
		}
	}
	
	/// <summary>
	/// Same as before, but for amulets.
	/// </summary>
	public void RegisterAmulet(Amulet amulet)
	{
		if (!amulets.Contains(amulet))
		{
			amulets.Add(amulet);
		}
	}
	
	/// <summary>
	/// Same as before, but for guardians.
	/// </summary>
	public void RegisterGuardian(Guardian guardian)
	{
		if (!guardians.Contains(guardian))
		{
			guardians.Add(guardian);
		}
	}

	/// <summary>
	/// We only check if all levels have been completed when a room is marked as completed. All levels marked as
	/// possible to complete are recorded in a list. We run through it and remove every completed room.
	/// </summary>
	public void CheckAllMapChecked()
	{
		if (Achievements.Instance.IsAchievementUnlocked(Achievements.AchievementID.Check))
			return;
		bool complete = true;
		// There is no increment on purpose. RemoveAt shifts the next room to index 0, so completed
		// rooms are dropped for good and the scan stops at the first unchecked one, which stays
		// for the next call. An empty list counts as complete.
		for (int i = 0; i < uncheckedLevels.Count;)
		{
			if (!uncheckedLevels[i].completedIcon.activeSelf)
			{
				complete = false;
				break;
			}
			uncheckedLevels.RemoveAt(i);
		}
		if (complete)
			Achievements.Instance.UnlockAchievement(Achievements.AchievementID.Check);
	}

	/// <summary>
	/// Counting deaths of enemies for achievement purposes only.
	/// </summary>
	public void KillEnemy()
	{
		enemiesKilled++;
		// From 50 kills on, every kill calls the unlock again.
		if (enemiesKilled >= 50)
			Achievements.Instance.UnlockAchievement(Achievements.AchievementID.ColdHeart);
		SaveProgress(false);
	}

	/// <summary>
	/// Update playtime.
	/// </summary>
	private void Update()
	{
		// Scaled time is used here, so time spent with a zero time scale is not counted, unlike
		// the save timer.
		currentTime += Time.deltaTime;
	}
	
	/// <summary>
	/// Compares the stats of the current game to the all-time best values for each.
	/// </summary>
	public void UpdateBestStats()
	{
		// Lower is better for time, deaths, shots and enemies; higher is better for coins, scrolls
		// and rooms. These bests are static and are not written to the save file.
		bestTime = Mathf.Min(currentTime, bestTime);
		bestDeaths = Mathf.Min(currentDeaths, bestDeaths);
		bestCoins = Mathf.Max(CoinsCollected, bestCoins);
		bestScrolls = Mathf.Max(currentScrolls, bestScrolls);
		bestRooms = Mathf.Max(currentRooms, bestRooms);
		bestShots = Mathf.Min(currentShots, bestShots);
		bestEnemies = Mathf.Min(enemiesKilled, bestEnemies);
	}

	/// <summary>
	/// Requests a save of the current progress. With forceNowIfDirty, a pending save is triggered right away.
	/// </summary>
	public void SaveProgress (bool forceNowIfDirty = false)
	{
		// Requests are dropped before loading, so the file is never overwritten with state that
		// has not been loaded yet.
		if (!gameLoaded) //if you die while still trying to load game, for example
			return;
		if (forceNowIfDirty) //forced to save the last saving event because a quit event has occured for example
		{
			// Forcing only clears the wait when a save is pending. The write itself still happens
			// in the save loop a frame or two later, never inside this call.
			if (saveDirty) //if dirty, trigger save semaphore right now
				saveWaitTime = 0;
		}
		else //request a save operation - do not pile them up
			saveDirty = true;
	}

	/// <summary>
	/// Actually writes data to disk. Occurs at most with a certain frequency, capped by a wait time called
	/// saveWaitTime and set to timeBetweenSaves.
	/// </summary>
	protected void SaveToDisk()
	{
		// Resetting the wait here limits disk writes to one every timeBetweenSaves seconds (20),
		// however many requests arrive.
		saveDirty = false;
		saveWaitTime = timeBetweenSaves;

		//debug
		FPSCounter.errorText = "Saving progress to disk";

		//get user path
		string userPath = SocialPlatformManager.ActivePlatform.CurrentUserSocialId.Equals(string.Empty) ? 
			string.Empty : "/" + SocialPlatformManager.ActivePlatform.CurrentUserSocialId;

		//create targeted folder if it does not exist already
		if(!Directory.Exists(Application.persistentDataPath + userPath))
			Directory.CreateDirectory(Application.persistentDataPath + userPath);

		//set stream to targetted file and create the writer to that stream
		FileStream file = File.OpenWrite(Application.persistentDataPath + userPath + "/progress.dat");
		// With an empty social id the file is persistentDataPath/progress.dat; otherwise it sits
		// in a subfolder named after the user id.
		BinaryWriter writer = new BinaryWriter(file);

		//process save operation
		BinaryWriterPushData(writer);

		//close operations
		writer.Close();
		file.Close();
	}

	/// <summary>
	/// Pushes the game data into the binary file.
	/// </summary>
	public void BinaryWriterPushData(BinaryWriter writer)
	{
		// The layout must match BinaryReaderPullData field for field: each section is a count
		// followed by one record per object. On load, an unknown id is skipped by reading one
		// bool, so each record must be an id plus exactly one bool.
		writer.Write(coins.Count);
		foreach (Coin coin in coins) //serialize and save all ids for collected coins
			coin.Save(writer);
		writer.Write(chests.Count);
		foreach (Chest chest in chests) //serialize and save all ids for collected chests
			chest.Save(writer);
		writer.Write(pots.Count);
		foreach (Pot pot in pots) //serialize and save all ids for collected pots
			pot.Save(writer);
		writer.Write(breakables.Count);
		foreach (Destructible breakable in breakables) //serialize and save all ids for destroyed destructibles
			breakable.Save(writer);
		writer.Write(plates.Count);
		foreach (PressurePlate plate in plates) //serialize and save all ids for activate pressure plates
			plate.Save(writer);
		writer.Write(levels.Count);
		foreach (LevelScreen level in levels) //serialize and save all ids for visited levels
			level.Save(writer);
		// The bullet count comes before the two respawn floats; the reader reads them in this
		// order.
		writer.Write(bullets);
		if (isDemo)//demo starts the player at a hardcoded position
		{
			writer.Write(-97f);
			writer.Write(1190f);
		}
		else
		{
			writer.Write(player.respawnPoint.x);
			writer.Write(player.respawnPoint.y);
		}
		writer.Write(amulets.Count);
		foreach (Amulet amulet in amulets) //serialize and save all ids for collected amulets
			amulet.Save(writer);
		writer.Write(guardians.Count);
		foreach (Guardian guardian in guardians) //serialize and save all ids for collected guardians
			guardian.Save(writer);
		writer.Write(enemiesKilled);

		//also save unlocked achievements while we're at it
		writer.Write(15);
		for (int i = 0; i < 15; i++) //first batch of achievements
			writer.Write(Achievements.Instance.IsAchievementUnlocked((Achievements.AchievementID)i));
		writer.Write(5);
		for (int i = 15; i < 20; i++) //second batch of achievements
			writer.Write(Achievements.Instance.IsAchievementUnlocked((Achievements.AchievementID)i));

		//save all progress data
		writer.Write(currentTime);
		writer.Write(currentDeaths);
		writer.Write(currentShots);
	}

	/// <summary>
	/// Loads progress and updates the registered object flags.
	/// </summary>
	public void LoadProgress () 
	{
		//safe mode, no more nulls
		gameLoaded = true;
		// gameLoaded is set first so saves are accepted even when there is no file or the load is
		// skipped. noLoadOnReset is static and so survives a scene reload. A zero wait means the
		// next save request is written on the next frame instead of after the interval.
		if (noLoadOnReset) //cancel load operation because a reset has occured
		{
			noLoadOnReset = false;
			saveWaitTime = 0; //save right now
			return;
		}

		//get user path
		string userPath = SocialPlatformManager.ActivePlatform.CurrentUserSocialId.Equals(string.Empty) ? 
			string.Empty : "/" + SocialPlatformManager.ActivePlatform.CurrentUserSocialId;

		//check if file exists
		if (File.Exists(Application.persistentDataPath + userPath + "/progress.dat"))
		{
			//set stream to targetted file and create the reader to that stream
			FileStream file = File.OpenRead(Application.persistentDataPath + userPath + "/progress.dat");
			BinaryReader reader = new BinaryReader(file);

			//process load operation
			try
			{
				// A file that ends mid-section keeps whatever objects were already restored.
				// CloseSaveFile may already have run inside; closing a .NET stream or reader twice
				// is allowed.
				BinaryReaderPullData(reader, file);
			}
			catch (EndOfStreamException)
			{
				//a file that ends early keeps what was read
			}

			//close operations
			CloseSaveFile(file, reader);
		}
	}

	/// <summary>
	/// Pulls all game info from the binary file.
	/// </summary>
	public void BinaryReaderPullData(BinaryReader reader, Stream file)
	{
		//load info on which coins have already been taken
		int total = reader.ReadInt32(), id;
		bool registered = false;
		// Each id is matched by a linear scan of the registered objects, so the order of the list
		// does not matter.
		for (int i = 0; i < total; i++)
		{
			id = reader.ReadInt32();
			registered = false;
			foreach (Coin coin in coins)
			{
				if (coin.coinId == id)
				{
					registered = true;
					coin.Load(reader);
					break;
				}
			}
			if (!registered) //if not found by id, should avoid errors further down the pipeline
			{
				Debug.LogWarning("PROGRESS LOAD: Read inexistent coin id: " + id);
				reader.ReadBoolean(); //to skip the data that would be read by the coin
			}
		}

		//avoid accessing inexistent data in the file, so test if there's nothing to be read
		if (file.Position == file.Length)
		{
			// Reaching the end here means the file stops after this section; the later sections
			// keep their in-scene defaults.
			CloseSaveFile(file, reader);
			return; //stop processing
		}

		//load info on which chests have already been opened
		total = reader.ReadInt32();
		for (int i = 0; i < total; i++)
		{
			id = reader.ReadInt32();
			registered = false;
			foreach (Chest chest in chests)
			{
				if (chest.chestId == id)
				{
					registered = true;
					chest.Load(reader);
					break;
				}
			}
			if (!registered) //if not found by id, should avoid errors further down the pipeline
			{
				Debug.LogWarning("PROGRESS LOAD: Read inexistent chest id: " + id);
				reader.ReadBoolean(); //to skip the data that would be read by the chest
			}
		}

		//avoid accessing inexistent data in the file, so test if there's nothing to be read
		if (file.Position == file.Length)
		{
			CloseSaveFile(file, reader);
			return; //stop processing
		}

		//load info on which pots have already been smashed
		total = reader.ReadInt32();
		for (int i = 0; i < total; i++)
		{
			id = reader.ReadInt32();
			registered = false;
			foreach (Pot pot in pots)
			{
				if (pot.potId == id)
				{
					registered = true;
					pot.Load(reader);
					break;
				}
			}
			if (!registered) //if not found by id, should avoid errors further down the pipeline
			{
				Debug.LogWarning("PROGRESS LOAD: Read inexistent pot id: " + id);
				reader.ReadBoolean(); //to skip the data that would be read by the pot
			}
		}

		//avoid accessing inexistent data in the file, so test if there's nothing to be read
		if (file.Position == file.Length)
		{
			CloseSaveFile(file, reader);
			return; //stop processing
		}
		
		//load info on which destructibles have already been broken
		total = reader.ReadInt32();
		for (int i = 0; i < total; i++)
		{
			id = reader.ReadInt32();
			registered = false;
			foreach (Destructible breakable in breakables)
			{
				if (breakable.destructibleId == id)
				{
					registered = true;
					breakable.Load(reader);
					break;
				}
			}
			if (!registered) //if not found by id, should avoid errors further down the pipeline
			{
				Debug.LogWarning("PROGRESS LOAD: Read inexistent destructible id: " + id);
				reader.ReadBoolean(); //to skip the data that would be read by the destructible
			}
		}

		//avoid accessing inexistent data in the file, so test if there's nothing to be read
		if (file.Position == file.Length)
		{
			CloseSaveFile(file, reader);
			return; //stop processing
		}
		
		//load info on which pressure plates have been activated
		total = reader.ReadInt32();
		for (int i = 0; i < total; i++)
		{
			id = reader.ReadInt32();
			registered = false;
			foreach (PressurePlate plate in plates)
			{
				if (plate.plateId == id)
				{
					registered = true;
					plate.Load(reader);
					break;
				}
			}
			if (!registered) //if not found by id, should avoid errors further down the pipeline
			{
				Debug.LogWarning("PROGRESS LOAD: Read inexistent pressure plate id: " + id);
				reader.ReadBoolean(); //to skip the data that would be read by the plate
			}
		}

		//avoid accessing inexistent data in the file, so test if there's nothing to be read
		if (file.Position == file.Length)
		{
			CloseSaveFile(file, reader);
			return; //stop processing
		}
		
		//load info on which level screens have already been visited
		total = reader.ReadInt32();
		for (int i = 0; i < total; i++)
		{
			id = reader.ReadInt32();
			registered = false;
			foreach (LevelScreen level in levels)
			{
				if (level.levelId == id)
				{
					registered = true;
					level.Load(reader);
					break;
				}
			}
			if (!registered) //if not found by id, should avoid errors further down the pipeline
			{
				Debug.LogWarning("PROGRESS LOAD: Read inexistent level screen id: " + id);
				reader.ReadBoolean(); //to skip the data that would be read by the level screen
			}
		}

		//avoid accessing inexistent data in the file, so test if there's nothing to be read
		if (file.Position == file.Length)
		{
			CloseSaveFile(file, reader);
			return; //stop processing
		}

		//store the amounts of bullet to load for the last played level
		Bullets = reader.ReadInt32();

		//read and update last known player position
		Vector3 point = Vector3.zero;
		point.x = reader.ReadSingle();
		point.y = reader.ReadSingle();
		// The two floats are always read so the sections after them stay aligned, even when demo
		// mode replaces the position.
		if (isDemo)//respawn at the hardcoded position
		{
			point.x = -578;
			point.y = 392;
		}

		//set player at the last saved position
		player.SetRespawnPoint(point);
		// Respawn moves the player to the restored point right away, during the load.
		player.Respawn();

		//avoid accessing inexistent data in the file, so test if there's nothing to be read
		if (file.Position == file.Length)
		{
			CloseSaveFile(file, reader);
			return; //stop processing
		}

		//load info on which amulets have already been collected
		total = reader.ReadInt32();
		for (int i = 0; i < total; i++)
		{
			id = reader.ReadInt32();
			registered = false;
			foreach (Amulet amulet in amulets)
			{
				if (amulet.amuletId == id)
				{
					registered = true;
					amulet.Load(reader);
					break;
				}
			}
			if (!registered) //if not found by id, should avoid errors further down the pipeline
			{
				Debug.LogWarning("PROGRESS LOAD: Read inexistent amulet id: " + id);
				reader.ReadBoolean(); //to skip the data that would be read by the amulet
			}
		}

		//avoid accessing inexistent data in the file, so test if there's nothing to be read
		if (file.Position == file.Length)
		{
			CloseSaveFile(file, reader);
			return; //stop processing
		}
		
		//load info on which guardians are unlocked
		total = reader.ReadInt32();
		for (int i = 0; i < total; i++)
		{
			id = reader.ReadInt32();
			registered = false;
			foreach (Guardian guardian in guardians)
			{
				if (guardian.guardianId == id)
				{
					registered = true;
					guardian.Load(reader);
					break;
				}
			}
			if (!registered) //if not found by id, should avoid errors further down the pipeline
			{
				Debug.LogWarning("PROGRESS LOAD: Read inexistent guardian id: " + id);
				reader.ReadBoolean(); //to skip the data that would be read by the guardian
			}
		}

		//avoid accessing inexistent data in the file, so test if there's nothing to be read
		if (file.Position == file.Length)
		{
			CloseSaveFile(file, reader);
			return; //stop processing
		}

		//load total of enemies killed
		enemiesKilled = reader.ReadInt32();

		//to older save files
		if (file.Position == file.Length)
		{
			CloseSaveFile(file, reader);
			return; //stop processing
		}

		//load unlocked platform achievements
		total = reader.ReadInt32();
		for (int i = 0; i < total; i++)
		{
			// The bool is always read, keeping the stream aligned, but ids from 20 upward are not
			// unlocked.
			if (reader.ReadBoolean() && i < 20)
				Achievements.Instance.UnlockAchievement((Achievements.AchievementID)i);
		}

		//to older save files without the second batch of achievements
		if (file.Position == file.Length)
		{
			//make stats worse than a fresh game, so that players don't get unlocked achievements by mistake,
			//data will be updated the next save event
			currentTime = 9000; 
			// A file that stops here has no stats, so these values fill them in. They can only
			// lose against the bests until the next save writes real values.
			currentDeaths = 100;
			currentShots = 500;
			
			CloseSaveFile(file, reader);
			return; //stop processing
		}
		
		//load second batch of unlocked platform achievements
		int offset = total; //lets the program know where in the achievement list it is
		total = reader.ReadInt32();
		for (int i = offset; i < offset + total; i++) //add the loaded base count on the terminating condition
		{
			if (reader.ReadBoolean() && i < 20)
				Achievements.Instance.UnlockAchievement((Achievements.AchievementID)i);
		}

		//to older save files without progress stats
		if (file.Position == file.Length)
		{
			//make stats worse than a fresh game, so that players don't get unlocked achievements by mistake,
			//data will be updated the next save event
			currentTime = 9000; 
			currentDeaths = 100;
			currentShots = 500;
			CloseSaveFile(file, reader);
			return; //stop processing
		}

		//finally load game progress datas
		currentTime = reader.ReadSingle();
		currentDeaths = reader.ReadInt32();
		currentShots = reader.ReadInt32();
	}

	/// <summary>
	/// Frees the used file from being used. Pretty self explanatory.
	/// </summary>
	protected void CloseSaveFile(Stream file, BinaryReader reader)
	{
		reader.Close();
		file.Close();
	}

	/// <summary>
	/// Called from the menu to reset all progress, this is irreversible.
	/// </summary>
	public void ResetProgress()
	{
		//cancel all saves
		saveDirty = false;
		// Pending requests are cleared so the old in-memory state is not written back after the
		// file is deleted. gameLoaded stays false until LoadProgress runs again, so new requests
		// are dropped.
		saveWaitTime = timeBetweenSaves;

		//"deload" game
		gameLoaded = false;
		// This is static so it survives the scene reload; the next LoadProgress skips reading and
		// starts fresh.
		noLoadOnReset = true;

		//debug
		FPSCounter.errorText = "Reset progress called";

		//get user path
		string userPath = SocialPlatformManager.ActivePlatform.CurrentUserSocialId.Equals(string.Empty) ? 
			string.Empty : "/" + SocialPlatformManager.ActivePlatform.CurrentUserSocialId;

		//delete progress file if it exists
		if (File.Exists(Application.persistentDataPath + userPath + "/progress.dat"))
			File.Delete(Application.persistentDataPath + userPath + "/progress.dat");

		//initialize random seed differently
		randomizeSeed = UnityEngine.Random.Range(0, 4);
		// Random.Range with int bounds excludes the maximum, so the seed is 0 to 3, the same range
		// Awake uses when nothing is stored.
		PlayerPrefs.SetInt("RandomizeSeed", randomizeSeed);
		PlayerPrefs.SetInt("DemoDialogShown", 0);

		//save settings now
		PlatformSelection.SaveSettings(true);
	}
}
