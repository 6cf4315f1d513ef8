/*
 * Builds the game's scene from code alone. Register sets world gravity and hands the engine a
 * builder that runs Build later with the demo flag. Build first makes the objects outside the game
 * container: the save icon, the FPS counter, the vibration manager and the platform selection. It
 * then fills the container in a fixed order, so that later pieces can take references to earlier
 * ones: simulated platform, progress, GUI, music, player, camera, then the rooms and their
 * contents. One mixer and one music group are shared across these pieces. The per-platform arrays
 * are sized from platformDescriptions and indexed by casting the index to VirtualPlatform.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

/// <summary>
/// Builds the "Game" scene in code, as Unity would load it from its scene file: the platform selection, then the
/// game container with the simulated platform, the GUI, the player and two rooms side by side. Art is left blank
/// and sound is silent.
/// </summary>
public static class GameScene
{
	/// <summary>
	/// The size of one screen (one room) in world units, as CameraFollow divides the world.
	/// </summary>
	public const float ScreenX = 240f, ScreenY = 160f;

	/// <summary>
	/// Entry i describes platform (VirtualPlatform)i, so the order must match the enum. The array's
	/// length also sets how many platforms BuildSelection and BuildSimulatedPlatform create. The
	/// seven-entry literal arrays in BuildSimulatedPlatform are not sized from it, so adding an
	/// entry here means growing those as well.
	/// </summary>
	static readonly string[] platformDescriptions =
	{
		"SomeToy: four shades of green on a small handheld screen.",
		"SomeToy Advanced: a wider handheld screen in colour, with a shadow under the picture.",
		"Maple: a home computer of the eighties, in its own colours.",
		"Black and white TV: a picture in greys, with a lower pitch to the sound.",
		"Inverted green PC: a monochrome monitor with its glow.",
		"Color NSBOS: the colour console of the living room.",
		"Emulator: the game as an emulator shows it."
	};

	/// <summary>
	/// Registers the builder of the "Game" scene with the engine, for the full game or its demo.
	/// </summary>
	public static void Register(bool demo)
	{
		// Gravity is set once, for the whole program, before the scene exists. At -400 units per
		// second squared, an object falls about a screen height of 160 units in under a second.
		Physics2D.gravity = new Vector2(0f, -400f);
		// The lambda captures demo, so nothing is built here; the scene is made only when the
		// registered builder is invoked.
		Host.RegisterScene("Game", () => Build(demo));
	}

	/// <summary>
	/// A new object, under a parent, at a local position.
	/// </summary>
	static GameObject Obj(string name, Transform parent, float x = 0f, float y = 0f, params Type[] components)
	{
		// Passing typeof(RectTransform) here gives the object a RectTransform from the start,
		// which the UI helpers rely on.
		GameObject go = new GameObject(name, components);
		// With worldPositionStays false the object keeps its local values, and the position set
		// next is read relative to the parent.
		go.transform.SetParent(parent, false);
		go.transform.localPosition = new Vector3(x, y, 0f);
		return go;
	}

	/// <summary>
	/// A UI object holding a Text.
	/// </summary>
	static Text Label(string name, Transform parent, string text, bool active = true)
	{
		// The Text sits on an object created with a RectTransform, so it can take part in UI
		// layout under its parent.
		Text label = Obj(name, parent, 0f, 0f, typeof(RectTransform)).AddComponent<Text>();
		label.text = text;
		// The active flag is applied after the text is set, so hidden labels already carry their
		// text when something turns them on.
		label.gameObject.SetActive(active);
		return label;
	}

	/// <summary>
	/// A UI object holding an Image.
	/// </summary>
	static Image Picture(string name, Transform parent, bool active = true)
	{
		Image image = Obj(name, parent, 0f, 0f, typeof(RectTransform)).AddComponent<Image>();
		image.gameObject.SetActive(active);
		return image;
	}

	/// <summary>
	/// A silent clip.
	/// </summary>
	static AudioClip Clip(string name, float seconds = 0.5f) => AudioClip.Create(name, (int)(seconds * 8000), 1, 8000, false);

	/// <summary>
	/// An object with a box collider (a trigger or solid) and an audio source, as the items and platforms have.
	/// </summary>
	static GameObject Box(string name, Transform parent, float x, float y, float width, float height, bool trigger)
	{
		// x and y are local to the parent, so boxes placed in a room move with the room's offset.
		GameObject go = Obj(name, parent, x, y);
		BoxCollider2D box = go.AddComponent<BoxCollider2D>();
		box.size = new Vector2(width, height);
		// Pickups, triggers and doorways pass true so the player overlaps them; floors, ceilings,
		// walls and the demo door pass false so they block.
		box.isTrigger = trigger;
		go.AddComponent<SpriteRenderer>();
		// Each box gets its own silent clip of the default 0.5 seconds, which is 4000 samples at
		// 8000 Hz, mono.
		go.AddComponent<AudioSource>().clip = Clip(name + "Sound");
		return go;
	}

	/// <summary>
	/// A pause menu button with its label, running a GUIManager method.
	/// </summary>
	static CustomButton Button(string name, Transform parent, string label, UnityAction onClick)
	{
		CustomButton button = Obj(name, parent, 0f, 0f, typeof(RectTransform)).AddComponent<CustomButton>();
		// The label is made a child of the button, and the button keeps its GameObject rather than
		// the Text component.
		button.text = Label(name + "Label", button.transform, label).gameObject;
		// The handler is added as a listener rather than replacing the existing ones, so it runs
		// alongside any listeners the button already had.
		button.onClick.AddListener(onClick);
		return button;
	}

	/// <summary>
	/// Links buttons top to bottom, and left to right when asked.
	/// </summary>
	static void Navigate(bool horizontal, params CustomButton[] buttons)
	{
		// Only adjacent pairs are linked, and the ends do not wrap. With four buttons this makes
		// three links, (0,1), (1,2) and (2,3); with one button or none the loop does nothing.
		for (int i = 0; i + 1 < buttons.Length; i++)
		{
			if (horizontal)
			{
				// Both directions are set, so moving right and then left returns to the same
				// button.
				buttons[i].navigation.selectOnRight = buttons[i + 1];
				buttons[i + 1].navigation.selectOnLeft = buttons[i];
			}
			else
			{
				buttons[i].navigation.selectOnDown = buttons[i + 1];
				buttons[i + 1].navigation.selectOnUp = buttons[i];
			}
		}
	}

	/// <summary>
	/// A stats page: current and best values with their medals.
	/// </summary>
	static StatsUpdater Stats(string name, Transform parent, bool creditsStats, bool active)
	{
		GameObject page = Obj(name, parent, 0f, 0f, typeof(RectTransform));
		// The page's active state is set before the updater is added. Both callers pass false, so
		// stats pages start hidden.
		page.SetActive(active);
		StatsUpdater stats = page.AddComponent<StatsUpdater>();
		stats.creditsStats = creditsStats;
		// Each local helper names the child after the StatsUpdater field it fills. Texts start
		// empty, and each medal is a plain Image, giving 14 texts and 14 medals for seven stats.
		Text T(string field) => Label(field, page.transform, string.Empty);
		GameObject M(string field) => Picture(field, page.transform).gameObject;
		stats.currentTime = T("CurrentTime"); stats.bestTime = T("BestTime");
		stats.currentDeaths = T("CurrentDeaths"); stats.bestDeaths = T("BestDeaths");
		stats.currentCoins = T("CurrentCoins"); stats.bestCoins = T("BestCoins");
		stats.currentScrolls = T("CurrentScrolls"); stats.bestScrolls = T("BestScrolls");
		stats.currentRooms = T("CurrentRooms"); stats.bestRooms = T("BestRooms");
		stats.currentShots = T("CurrentShots"); stats.bestShots = T("BestShots");
		stats.currentEnemies = T("CurrentEnemies"); stats.bestEnemies = T("BestEnemies");
		stats.medalCurrentTime = M("MedalCurrentTime"); stats.medalBestTime = M("MedalBestTime");
		stats.medalCurrentDeaths = M("MedalCurrentDeaths"); stats.medalBestDeaths = M("MedalBestDeaths");
		stats.medalCurrentCoins = M("MedalCurrentCoins"); stats.medalBestCoins = M("MedalBestCoins");
		stats.medalCurrentScrolls = M("MedalCurrentScrolls"); stats.medalBestScrolls = M("MedalBestScrolls");
		stats.medalCurrentRooms = M("MedalCurrentRooms"); stats.medalBestRooms = M("MedalBestRooms");
		stats.medalCurrentShots = M("MedalCurrentShots"); stats.medalBestShots = M("MedalBestShots");
		stats.medalCurrentEnemies = M("MedalCurrentEnemies"); stats.medalBestEnemies = M("MedalBestEnemies");
		return stats;
	}

	/// <summary>
	/// Builds the whole scene.
	/// </summary>
	public static void Build(bool demo)
	{
		// A single mixer goes to the selection, the simulated platform and the GUI. A single music
		// group feeds both the selection music and the in-game music source.
		AudioMixer mixer = new AudioMixer();
		AudioMixerGroup musicGroup = new AudioMixerGroup();
		// The container is created empty and handed to the selection before any of its children
		// exist; everything from BuildSimulatedPlatform onward is parented under it.
		GameObject gameContainer = new GameObject("GameContainer");

		// Always on screen: the save icon, the FPS counter and the controller's vibration.
		SaveIcon saveIcon = new GameObject("SaveIcon").AddComponent<SaveIcon>();
		// These three objects are roots, outside the game container, so they stay in place
		// whatever happens to the container.
		saveIcon.saveContainer = Label("SaveText", saveIcon.transform, "Saving...").gameObject;
		FPSCounter fps = new GameObject("FPSCounter").AddComponent<FPSCounter>();
		fps.fpsText = Label("FPS", fps.transform, string.Empty);
		new GameObject("VibrationManager").AddComponent<VibrationManager>();

		// The platform selection.
		PlatformSelection selection = BuildSelection(demo, mixer, musicGroup, gameContainer);

		// The game: the simulated platform, progress, GUI, music, camera, player and rooms.
		Transform game = gameContainer.transform;
		// The simulated platform is built first inside the container, and the selection receives
		// its component.
		selection.simulationMgr = BuildSimulatedPlatform(game, mixer);
		GameProgress progress = Obj("GameProgress", game).AddComponent<GameProgress>();
		// The GUI must exist before the rooms, because the minimap cells and the chest icon are
		// parented under its HUD and its chest icon container.
		GUIManager gui = BuildGui(game, mixer);
		ZoomMessage zoom = Obj("ZoomMessage", game).AddComponent<ZoomMessage>();
		zoom.targetMessage = Label("ZoomText", zoom.transform, "ZoomIn / ZoomOut to resize the screen").gameObject;
		// The selection receives the music manager's GameObject, not its MusicManager component.
		selection.musicManager = BuildMusic(game, demo, musicGroup);

		Player player = BuildPlayer(game);
		// Progress only gets the player here, after BuildPlayer, since the player did not exist
		// when progress was created.
		progress.player = player;
		GameObject cameraObject = Obj("GameCamera", game);
		Camera camera = cameraObject.AddComponent<Camera>();
		// An orthographic size of half the screen height (80) and an aspect of 240/160 = 1.5 make
		// the camera show exactly 240 by 160 units, one room.
		camera.orthographicSize = ScreenY / 2f;
		camera.aspect = ScreenX / ScreenY;
		CameraFollow follow = cameraObject.AddComponent<CameraFollow>();
		follow.screenX = ScreenX;
		follow.screenY = ScreenY;
		follow.player = player;
		// These lookups go by the names given in BuildPlayer. Renaming either child there would
		// leave these fields null.
		follow.playerFollowFront = player.transform.Find("FollowFront");
		follow.playerFollowBack = player.transform.Find("FollowBack");
		selection.gameCamera = cameraObject;

		// This relies on BuildGui naming its HUD object "HUD".
		Transform minimap = Obj("Minimap", gui.transform.Find("HUD")).transform;
		// One prefab is shared by both rooms as their completed icon.
		GameObject completedIcon = Host.MakePrefab(new GameObject("CompletedIcon", typeof(RectTransform)));
		completedIcon.AddComponent<Image>();
		// Room1 sits at x 0 and Room2 one screen to the right at 240, so their levelIds come out
		// as 0 and 1. Room1 lists two music tags, Room2 one.
		LevelScreen first = Room("Room1", game, 0f, minimap, completedIcon, MusicManager.MusicTag.Normal, MusicManager.MusicTag.Variation);
		LevelScreen second = Room("Room2", game, ScreenX, minimap, completedIcon, MusicManager.MusicTag.Normal);

		// First room: a respawn point and every kind of item, then a vulnerable enemy.
		Transform room = first.transform;
		// The respawn point matches the player's start at (-90, -57). Its 16-unit height puts its
		// bottom at -65, just under the floor top at -64.
		RespawnPoint respawn = Box("RespawnPoint", room, -90f, -57f, 8f, 16f, true).AddComponent<RespawnPoint>();
		respawn.myLevel = first;
		// Items of height 8 centred at y -60 have their bottom at -64, so they rest on the floor
		// whose top is -72 + 8.
		Coin coin = Box("Coin", room, -70f, -60f, 8f, 8f, true).AddComponent<Coin>();
		coin.myLevel = first;
		GameObject chestObject = Box("Chest", room, -55f, -60f, 8f, 8f, true);
		// The Animator is added before the Chest component, since Chest.Load looks it up with
		// GetComponent.
		chestObject.AddComponent<Animator>();
		Chest chest = chestObject.AddComponent<Chest>();
		chest.myLevel = first;
		chest.holdsGem = true;
		// The room keeps its chest, and the chest's HUD icon is parented in the GUI's chest
		// container, which BuildGui must already have made.
		first.chest = chest;
		first.chestIcon = Picture("ChestIcon", gui.chestsIconsContainer.transform).gameObject;
		GameObject potObject = Box("Pot", room, -40f, -60f, 8f, 8f, true);
		potObject.AddComponent<Animator>();
		Pot pot = potObject.AddComponent<Pot>();
		pot.myLevel = first;
		pot.holdsCoin = true;
		Bullets bullets = Box("Bullets", room, -25f, -60f, 8f, 8f, true).AddComponent<Bullets>();
		bullets.myLevel = first;
		Amulet amulet = Box("Amulet", room, -10f, -60f, 8f, 8f, true).AddComponent<Amulet>();
		amulet.myLevel = first;
		GameObject guardianObject = Box("Guardian", room, 10f, -57f, 8f, 14f, true);
		guardianObject.AddComponent<Animator>();
		Guardian guardian = guardianObject.AddComponent<Guardian>();
		guardian.myLevel = first;
		// Room1 is set up with one Coin and a pot set to hold a coin, which makes the two coins,
		// and a chest set to hold a gem, which makes the one gem.
		guardian.coinsNeeded = 2;
		guardian.gemsNeeded = 1;
		GameObject enemyObject = Box("Enemy", room, 80f, -57f, 8f, 14f, true);
		// The tag is set before the Damager is added, so the object already carries "Enemy" when
		// its component is attached.
		enemyObject.tag = "Enemy";
		enemyObject.AddComponent<Animator>();
		Damager enemy = enemyObject.AddComponent<Damager>();
		enemy.isVulnerable = true;
		enemy.myLevel = first;

		// Second room: the outro.
		BuildOutro(second.transform, follow, gui);

		// The demo keeps the way to the second room shut until the amulet is taken.
		if (demo)
		{
			// x = ScreenX / 2 = 120 is the border between Room1 (-120 to 120) and Room2 (120 to
			// 360). Being 48 tall and centred at -40, the solid box spans -64 to -16, from the
			// floor top upward. It is parented to the container, not to either room.
			DemoActivator door = Box("DemoDoor", game, ScreenX / 2f, -40f, 4f, 48f, false).AddComponent<DemoActivator>();
			door.neededCollectibles = new Collectible[] { amulet };
			door.activate = false;
		}
	}

	/// <summary>
	/// The platform selection, with its intro, exit dialog and the intros of the game.
	/// </summary>
	static PlatformSelection BuildSelection(bool demo, AudioMixer mixer, AudioMixerGroup musicGroup, GameObject gameContainer)
	{
		GameObject root = new GameObject("PlatformSelection");
		PlatformSelection selection = root.AddComponent<PlatformSelection>();
		root.AddComponent<AudioSource>();
		selection.isDemo = demo;
		selection.audioMixer = mixer;
		selection.gameContainer = gameContainer;
		// A linear curve from (0, 0) to (1, 1) maps the movement's progress straight through, with
		// no easing.
		selection.movementCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		selection.speed = 2f;
		selection.fadeSpeed = 2f;
		selection.titleText = Label("Title", root.transform, "CHOOSE YOUR PLATFORM");
		selection.logoImage = Picture("Logo", root.transform);
		selection.description = Label("Description", root.transform, string.Empty);
		selection.description.rectTransform.sizeDelta = new Vector2(600f, 60f);
		selection.introText = Label("IntroText", root.transform, "Grimoire Glitch: a game for seven machines that never were", false);
		selection.whiteFade = Picture("WhiteFade", root.transform);
		selection.selectionCamera = Obj("SelectionCamera", root.transform).AddComponent<Camera>();

		selection.platformsContainer = Obj("Platforms", root.transform);
		// Every per-platform array below is sized from the same count, so index i refers to the
		// same platform in each of them.
		int count = platformDescriptions.Length;
		selection.platforms = new SimulatedPlatform.VirtualPlatform[count];
		selection.selectionImages = new GameObject[count];
		selection.selectionBorders = new SpriteRenderer[count];
		for (int i = 0; i < count; i++)
		{
			// The cast assumes the enum values run from 0 to count - 1 in the order of
			// platformDescriptions.
			selection.platforms[i] = (SimulatedPlatform.VirtualPlatform)i;
			Transform holder = Obj("Platform" + i, selection.platformsContainer.transform).transform;
			selection.selectionImages[i] = Obj("Image", holder);
			selection.selectionImages[i].AddComponent<SpriteRenderer>();
			selection.selectionBorders[i] = Obj("Border", holder).AddComponent<SpriteRenderer>();
		}
		// The field is given the static array itself, not a copy, so both names refer to the same
		// instance.
		selection.descriptionTexts = platformDescriptions;

		GameObject music = Obj("SelectionMusic", root.transform);
		selection.selectionMusic = music.AddComponent<AudioSource>();
		selection.selectionMusic.outputAudioMixerGroup = musicGroup;
		selection.selectionMusic.loop = true;
		// Each selection song is 30 seconds at 8000 Hz, which is 240000 samples. The order array
		// holds indexes into these two clips.
		selection.selectionMusicClips = new[] { Clip("SelectionSong1", 30f), Clip("SelectionSong2", 30f) };
		selection.selectionMusicOrder = new[] { 0, 1 };
		selection.changeSelectionSound = Obj("ChangeSound", root.transform).AddComponent<AudioSource>();
		selection.playSelectionSound = Obj("PlaySound", root.transform).AddComponent<AudioSource>();
		selection.playSelectionSound.clip = Clip("Play");
		selection.changeSelectionClips = new[] { Clip("Change1"), Clip("Change2") };
		selection.logoSoundLight = Clip("LogoLight");
		selection.logoSoundHeavy = Clip("LogoHeavy");
		selection.introTextSound = Clip("IntroText");
		selection.continueTextSound = Clip("ContinueText");
		selection.exitDialogMoveSound = Clip("ExitMove");
		selection.exitDialogPressSound = Clip("ExitPress");

		selection.playContainer = Picture("Play", root.transform).gameObject;
		selection.playContainer.AddComponent<Animator>();
		selection.notAvailableText = Label("NotAvailable", root.transform, "Not available in the demo");
		selection.demoObjects = new[] { Label("DemoBanner", root.transform, "DEMO").gameObject };
		// The demo offers only these two platforms.
		selection.demoPlatforms = new List<SimulatedPlatform.VirtualPlatform> { SimulatedPlatform.VirtualPlatform.SomeToy, SimulatedPlatform.VirtualPlatform.Maple };
		selection.demoStartIndex = 0;

		// The exit dialog starts hidden, with its Yes and No markers as its children.
		selection.exitDialog = Label("ExitDialog", root.transform, "Quit the game? Horizontal: choose, Submit: confirm", false).gameObject;
		selection.exitYesArrows = Label("Yes", selection.exitDialog.transform, "> Yes <").gameObject;
		selection.exitNoArrows = Label("No", selection.exitDialog.transform, "> No <").gameObject;

		// The intros of the game, which stay on screen after the selection hides.
		selection.introCanvas = new GameObject("IntroCanvas", typeof(RectTransform));
		selection.introCanvas.AddComponent<Canvas>();
		selection.introCanvas.SetActive(false);
		selection.introLogo = Obj("IntroLogo", selection.introCanvas.transform, 0f, 0f, typeof(RectTransform));
		Label("LogoText", selection.introLogo.transform, "GRIMOIRE GLITCH");
		selection.introGameText = Label("NewGameText", selection.introCanvas.transform, "A new adventure begins. Press Submit.", false).gameObject;
		selection.continueText = Label("ContinueText", selection.introCanvas.transform, "Welcome back! Your adventure goes on. Press Submit.", false).gameObject;
		return selection;
	}

	/// <summary>
	/// The simulated platform: a camera per platform, the displays, interlace and the zoom limits.
	/// </summary>
	static SimulatedPlatform BuildSimulatedPlatform(Transform game, AudioMixer mixer)
	{
		GameObject root = Obj("SimulatedPlatform", game);
		// This camera renders only the "UI" layer, as do the per-platform cameras created in the
		// loop.
		root.AddComponent<Camera>().cullingMask = LayerMask.GetMask("UI");
		root.AddComponent<PostProcessingBehaviour>();
		SimulatedPlatform platform = root.AddComponent<SimulatedPlatform>();
		platform.masterAudio = mixer;
		int count = platformDescriptions.Length;
		platform.bgColors = new Color[count];
		platform.materials = new Material[count];
		platform.guiMaterials = new Material[count];
		platform.interlaceSprites = new Sprite[count];
		platform.platformCameras = new Camera[count];
		for (int i = 0; i < count; i++)
		{
			// Colours step from (0, 0.5, 1) for platform 0 to (6/7, 0.5, 1/7) for platform 6.
			// Dividing by 7 means neither end reaches a full 0 or 1 on the red and blue channels
			// except at i = 0.
			platform.bgColors[i] = new Color(i / 7f, 0.5f, 1f - i / 7f);
			platform.materials[i] = new Material();
			platform.guiMaterials[i] = new Material();
			// Only the black and white TV and the inverted green PC get an interlace sprite; the
			// other entries stay null.
			if (i == (int)SimulatedPlatform.VirtualPlatform.BlackWhiteTV || i == (int)SimulatedPlatform.VirtualPlatform.InvertedGreenPC)
				platform.interlaceSprites[i] = new Sprite();
			// Each camera sits on its own child under a "PlatformCamera" + i holder.
			Camera cam = Obj("Camera", Obj("PlatformCamera" + i, root.transform).transform).AddComponent<Camera>();
			cam.cullingMask = LayerMask.GetMask("UI");
			platform.platformCameras[i] = cam;
		}
		// These four arrays hold one value per platform in enum order, with seven entries each.
		// Only the colour console (index 5) has a different minimum y, 200.
		platform.minOrthos = new[] { 360, 360, 400, 420, 420, 400, 360 };
		platform.minimestOrthos = new[] { 270, 270, 300, 320, 320, 300, 270 };
		platform.minYPos = new[] { -400f, -400f, -400f, -400f, -400f, 200f, -400f };
		platform.referenceAspectRatios = new[] { 1.111f, 1.5f, 1.333f, 1.333f, 1.333f, 1.333f, 1.5f };
		// Each display is a plain child of the root holding a SpriteRenderer.
		GameObject Display(string name) { GameObject go = Obj(name, root.transform); go.AddComponent<SpriteRenderer>(); return go; }
		platform.display = Display("Display");
		platform.shadowDisplay = Display("ShadowDisplay");
		platform.interlaceCamera = Obj("InterlaceCamera", root.transform);
		platform.interlace = Display("Interlace");
		// The interlace display is moved under the interlace camera, keeping its local values, so
		// it follows that camera.
		platform.interlace.transform.SetParent(platform.interlaceCamera.transform, false);
		platform.guiDisplay = Display("GuiDisplay");
		platform.guiShadowDisplay = Display("GuiShadowDisplay");
		platform.guiDisplayBg = Display("GuiDisplayBg");
		platform.guiScreenCamera = Obj("GuiScreenCamera", root.transform);
		platform.guiScreenCamera.AddComponent<PostProcessingBehaviour>();
		return platform;
	}

	/// <summary>
	/// The GUI: the HUD counters and minimap, and the pause menu with its submenus and dialogs.
	/// </summary>
	static GUIManager BuildGui(Transform game, AudioMixer mixer)
	{
		GameObject root = Obj("GUI", game);
		// The GUI root renders only the "UI" layer. Its AudioSource is later reused by the demo
		// message.
		root.AddComponent<Camera>().cullingMask = LayerMask.GetMask("UI");
		root.AddComponent<AudioSource>();
		GUIManager gui = root.AddComponent<GUIManager>();
		gui.audioMixer = mixer;
		gui.buttonSelectSound = Clip("Select");
		gui.buttonPressSound = Clip("Press");
		gui.whiteSound = Clip("White");

		// The HUD's name matters: Build finds it by "HUD" to place the minimap.
		Transform hud = Obj("HUD", root.transform, 0f, 0f, typeof(RectTransform)).transform;
		gui.coinsCounter = Label("Coins", hud, "0/0");
		gui.gemsCounter = Label("Gems", hud, "0/0");
		gui.bulletsCounter = Label("Bullets", hud, "0/0");
		gui.playerIcon = Picture("PlayerIcon", hud);
		gui.completedIconsContainer = Obj("CompletedIcons", hud, 0f, 0f, typeof(RectTransform));
		gui.chestsIconsContainer = Obj("ChestIcons", hud, 0f, 0f, typeof(RectTransform));
		gui.shortcutsContainer = Obj("Shortcuts", hud, 0f, 0f, typeof(RectTransform));

		gui.guiDisplay = Obj("PauseDisplay", root.transform);
		gui.guiDisplay.AddComponent<SpriteRenderer>();
		GUIShadow shadow = Obj("PauseShadow", root.transform).AddComponent<GUIShadow>();
		shadow.gameObject.AddComponent<SpriteRenderer>();
		// The shadow is given the pause display it accompanies.
		shadow.guiDisplay = gui.guiDisplay;
		gui.guiCanvas = Obj("PauseCanvas", root.transform, 0f, 0f, typeof(RectTransform)).AddComponent<Canvas>();
		Transform canvas = gui.guiCanvas.transform;

		// Each menu is a child of the pause canvas and carries a title label named after the menu.
		GameObject Menu(string name, string title)
		{
			GameObject menu = Obj(name, canvas, 0f, 0f, typeof(RectTransform));
			Label(name + "Title", menu.transform, title);
			return menu;
		}
		gui.mainMenu = Menu("MainMenu", "PAUSE");
		// The buttons are bound to methods of the GUIManager already created above, so the gui
		// must exist before this point.
		gui.continueBtn = Button("Continue", gui.mainMenu.transform, "Continue", gui.ResumeGame);
		gui.optionsBtn = Button("Options", gui.mainMenu.transform, "Options", gui.ShowOptions);
		gui.restartBtn = Button("Restart", gui.mainMenu.transform, "Restart", gui.ShowRestartDialog);
		gui.exitBtn = Button("Exit", gui.mainMenu.transform, "Exit", gui.ShowExitDialog);
		// The main and options menus link their buttons vertically; the help menu at 425 links its
		// page buttons horizontally.
		Navigate(false, gui.continueBtn, gui.optionsBtn, gui.restartBtn, gui.exitBtn);

		gui.optionsMenu = Menu("OptionsMenu", "OPTIONS");
		gui.soundBtn = Button("Sound", gui.optionsMenu.transform, "Sound", gui.SoundVolumeUp);
		gui.musicBtn = Button("Music", gui.optionsMenu.transform, "Music", gui.MusicVolumeUp);
		gui.helpBtn = Button("Help", gui.optionsMenu.transform, "Help", gui.ShowHelp);
		// The options Back button is kept only as a local, used for navigation and not stored on
		// the GUIManager.
		CustomButton optionsBack = Button("OptionsBack", gui.optionsMenu.transform, "Back", gui.HideOptions);
		Navigate(false, gui.soundBtn, gui.musicBtn, gui.helpBtn, optionsBack);

		gui.helpMenu = Menu("HelpMenu", "HELP");
		gui.controls = Label("Controls", gui.helpMenu.transform, "Horizontal: walk | Jump: jump | Fire1: shoot | Pause: menu | ZoomIn/ZoomOut: screen size").gameObject;
		// The help stats page is the non-credits kind and starts hidden.
		gui.stats = Stats("StatsPage", gui.helpMenu.transform, false, false).gameObject;
		CustomButton controlsBtn = Button("ControlsPage", gui.helpMenu.transform, "Controls", gui.ShowControls);
		CustomButton statsBtn = Button("StatsPageButton", gui.helpMenu.transform, "Stats", gui.ShowStats);
		gui.helpBackBtn = Button("HelpBack", gui.helpMenu.transform, "Back", gui.HideHelp);
		Navigate(true, controlsBtn, statsBtn, gui.helpBackBtn);

		gui.restartDialog = Menu("RestartDialog", "Restart and lose all progress?");
		CustomButton restartYes = Button("RestartYes", gui.restartDialog.transform, "Yes", gui.RestartGame);
		gui.restartNoBtn = Button("RestartNo", gui.restartDialog.transform, "No", gui.HideRestartDialog);
		Navigate(false, restartYes, gui.restartNoBtn);

		gui.exitDialog = Menu("ExitDialog", "Back to the platform selection?");
		CustomButton exitYes = Button("ExitYes", gui.exitDialog.transform, "Yes", gui.ExitGame);
		gui.exitNoBtn = Button("ExitNo", gui.exitDialog.transform, "No", gui.HideExitDialog);
		Navigate(false, exitYes, gui.exitNoBtn);

		gui.whiteFade = Picture("WhiteFade", root.transform, false).gameObject;
		// The material is read from the fade's Image, and the outro later takes both the fade
		// object and this material from the GUI.
		gui.whiteFadeMat = gui.whiteFade.GetComponent<Image>().material;

		DemoMessage message = Obj("DemoMessage", root.transform, 0f, 0f, typeof(RectTransform)).AddComponent<DemoMessage>();
		Label("DemoMessageText", message.transform, "Enjoyed the demo? Get the full game!");
		message.upgradeArrows = Label("Upgrade", message.transform, "> Get it <").gameObject;
		message.closeArrows = Label("Close", message.transform, "> Close <").gameObject;
		// The demo message plays its sounds through the GUI root's AudioSource added above.
		message.audioSource = root.GetComponent<AudioSource>();
		message.moveSound = Clip("DemoMove");
		message.pressSound = Clip("DemoPress");
		// The message is built while active and switched off only after all its children exist.
		message.gameObject.SetActive(false);
		gui.demoMessage = message.gameObject;
		return gui;
	}

	/// <summary>
	/// The music manager with two songs, each with the loops of every tag the rooms and the outro ask for.
	/// </summary>
	static GameObject BuildMusic(Transform game, bool demo, AudioMixerGroup musicGroup)
	{
		GameObject root = Obj("MusicManager", game);
		AudioSource source = root.AddComponent<AudioSource>();
		source.loop = true;
		source.outputAudioMixerGroup = musicGroup;
		MusicManager music = root.AddComponent<MusicManager>();
		music.isDemo = demo;
		// The five tags cover those used by the rooms (Normal, Variation) and by the rest of the
		// game (Start, Outro, Credits).
		MusicManager.MusicTag[] tags = { MusicManager.MusicTag.Start, MusicManager.MusicTag.Normal, MusicManager.MusicTag.Variation,
			MusicManager.MusicTag.Outro, MusicManager.MusicTag.Credits };
		music.songs = new MusicManager.Song[2];
		for (int s = 0; s < music.songs.Length; s++)
		{
			// Each song lists five 8-second loops, and 5 × 8 = 40 seconds, which matches the
			// length given.
			music.songs[s] = new MusicManager.Song { length = 40f, loops = new MusicManager.Loop[tags.Length] };
			// Every loop gets its own clip named from the song index and tag, such as
			// "Song0Start", and plays once per pass.
			for (int l = 0; l < tags.Length; l++)
				music.songs[s].loops[l] = new MusicManager.Loop { tag = tags[l], clip = Clip("Song" + s + tags[l], 8f), loopRepeats = 1 };
		}
		return root;
	}

	/// <summary>
	/// The player with its control, body, animator (its controller's states as transitions), bullet icons, the
	/// points the camera follows and the Bullet prefab.
	/// </summary>
	static Player BuildPlayer(Transform game)
	{
		// The start position (-90, -57) matches the respawn point in Room1. With a 14-unit
		// collider, the player's feet sit at -64, the floor top.
		GameObject go = Obj("Player", game, -90f, -57f);
		go.tag = "Player";
		go.AddComponent<SpriteRenderer>();
		go.AddComponent<AudioSource>();
		go.AddComponent<Rigidbody2D>();
		go.AddComponent<BoxCollider2D>().size = new Vector2(8f, 14f);
		Animator animator = go.AddComponent<Animator>();
		animator.behaviours.Add(new PlayerAnimatorBehavior());
		// Each transition pairs a target state with a condition on the Animator. Land needs the
		// previous state to be Jump, and it is listed before Walk and Idle, whose conditions also
		// hold right after a jump ends.
		animator.transitions.Add(("Jump", a => a.GetBool("Jump")));
		animator.transitions.Add(("Land", a => !a.GetBool("Jump") && a.currentState == "Jump"));
		animator.transitions.Add(("Walk", a => a.GetBool("Moving") && !a.GetBool("Jump")));
		animator.transitions.Add(("Idle", a => !a.GetBool("Moving") && !a.GetBool("Jump")));
		Player player = go.AddComponent<Player>();
		player.deathSound = Clip("Death");
		// Icons whose names end in "1" sit 3 units left, and the others 3 units right, all 10
		// above the player's centre and hidden at first.
		GameObject Icon(string name) { GameObject icon = Obj(name, go.transform, name.EndsWith("1") ? -3f : 3f, 10f); icon.AddComponent<SpriteRenderer>(); icon.SetActive(false); return icon; }
		player.bulletEmpty1 = Icon("BulletEmpty1");
		player.bulletEmpty2 = Icon("BulletEmpty2");
		player.bulletIcon1 = Icon("BulletIcon1");
		player.bulletIcon2 = Icon("BulletIcon2");
		// The camera follow points are 8 units ahead of and behind the player's centre, looked up
		// by name in Build.
		Obj("FollowFront", go.transform, 8f, 0f);
		Obj("FollowBack", go.transform, -8f, 0f);
		PlayerControl control = go.AddComponent<PlayerControl>();
		control.landSound = Clip("Land");

		// The impact is made into a prefab and referenced by the bullet prefab, so every bullet
		// shares it.
		GameObject impact = Host.MakePrefab(new GameObject("Impact"));
		impact.AddComponent<SpriteRenderer>();
		GameObject bullet = new GameObject("Bullet");
		bullet.tag = "Bullet";
		bullet.AddComponent<SpriteRenderer>();
		bullet.AddComponent<AudioSource>().clip = Clip("BulletHit", 0.2f);
		// With gravity scale 0 the bullet is not pulled down by the world's -400 gravity. Its hit
		// clip is 0.2 seconds, which is 1600 samples.
		bullet.AddComponent<Rigidbody2D>().gravityScale = 0f;
		BoxCollider2D box = bullet.AddComponent<BoxCollider2D>();
		box.size = new Vector2(4f, 2f);
		box.isTrigger = true;
		bullet.AddComponent<Bullet>().impactPrefab = impact;
		// The bullet is fully configured, including its impact prefab, before it is turned into
		// the prefab the player control fires.
		control.bulletPrefab = Host.MakePrefab(bullet);
		return player;
	}

	/// <summary>
	/// A room (one screen) with its floor and walls, its minimap cell and its music tags.
	/// </summary>
	static LevelScreen Room(string name, Transform game, float x, Transform minimap, GameObject completedIcon, params MusicManager.MusicTag[] tags)
	{
		GameObject go = Obj(name, game, x, 0f);
		LevelScreen level = go.AddComponent<LevelScreen>();
		// levelId is the room's index in screens: x 0 gives 0, and x 240 gives 1.
		level.levelId = Mathf.RoundToInt(x / ScreenX);
		level.musicTags = tags;
		// An empty array, not null, so code that goes over the extra collectibles finds nothing to
		// do.
		level.extraCollectibles = new Collectible[0];
		level.completedIcon = completedIcon;
		level.minimapCellFog = Picture(name + "Fog", minimap).gameObject;
		// Minimap cells sit at x / 24, so Room1's fog cell is at 0 and Room2's at 10.
		level.minimapCellFog.transform.localPosition = new Vector3(x / 24f, 0f, 0f);
		// The floor spans -80 to -64 and the ceiling 80 to 88, so each room's inside runs from -64
		// to 80.
		Box("Floor", go.transform, 0f, -72f, ScreenX, 16f, false);
		Box("Ceiling", go.transform, 0f, 84f, ScreenX, 8f, false);
		// Only the room at x 0 gets a left wall; every other room gets a right wall. With these
		// two rooms, that closes both outer ends and leaves the border between them open.
		if (x == 0f)
			Box("LeftWall", go.transform, -ScreenX / 2f - 4f, 0f, 8f, ScreenY, false);
		else
			Box("RightWall", go.transform, ScreenX / 2f + 4f, 0f, 8f, ScreenY, false);
		return level;
	}

	/// <summary>
	/// The outro trigger with its canvas, texts, stats screen and buttons.
	/// </summary>
	static void BuildOutro(Transform room, CameraFollow follow, GUIManager gui)
	{
		// At local 90 in Room2 the trigger is at world x 330. It is 28 tall, centred at -50, so it
		// spans -64 to -36 and stands on the floor.
		Outro outro = Box("OutroTrigger", room, 90f, -50f, 8f, 28f, true).AddComponent<Outro>();
		outro.playerCamera = follow;
		outro.buttonSelectSound = Clip("OutroSelect");
		outro.buttonPressSound = Clip("OutroPress");
		outro.outroSound = Clip("OutroSound");
		outro.creditsSound = Clip("CreditsSound");
		outro.whiteSound = Clip("OutroWhite");
		// The outro reuses the GUI's white fade object and its material instead of making its own.
		outro.whiteFade = gui.whiteFade;
		outro.whiteFadeMat = gui.whiteFadeMat;
		// The outro canvas is a root object and starts inactive, with its texts hidden as well.
		outro.outroCanvas = new GameObject("OutroCanvas", typeof(RectTransform));
		outro.outroCanvas.AddComponent<Canvas>();
		outro.outroCanvas.SetActive(false);
		Transform canvas = outro.outroCanvas.transform;
		outro.outroText = Label("OutroText", canvas, "You found your way out. Thank you for playing!", false).gameObject;
		outro.creditsText = Label("CreditsText", canvas, "Credits: made by the Grimoire Glitch team.", false).gameObject;
		// The outro's stats page is the credits kind. Its two buttons are children of that page,
		// linked left to right.
		outro.statsScreen = Stats("OutroStats", canvas, true, false).gameObject;
		outro.restartButton = Button("OutroRestart", outro.statsScreen.transform, "Restart", () => { });
		outro.exitButton = Button("OutroExit", outro.statsScreen.transform, "Exit", () => { });
		Navigate(true, outro.restartButton, outro.exitButton);
	}
}
