/*
 * Drives level mechanics through whole frames of the stub engine. Each test builds a small scene
 * through Scene, which sets up the GUI, floor, player, bullet prefab and GameProgress, then places
 * one mechanism with Box and Path. Tests call Enter where LevelScreen would, so the state before
 * and after entering a room can both be checked. Time passes only through Host.Frame, Host.Run,
 * Press and Axis. The assertions read positions, animator flags, audio and collider states after
 * set spans of time.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Level mechanics, each in a small scene: a floor (top at y=-64), the player, and a room (LevelScreen at the origin)
/// that holds the mechanics; the least GUIManager and GameProgress the scripts need.
/// </summary>
public class MechanicsTests : GameTest
{
	/// <summary>
	/// These are set inside the build delegate, so a reload of "Test" points them at the newly
	/// built objects; level stays null when the scene has no room.
	/// </summary>
	LevelScreen level;
	Player player;

	/// <summary>
	/// 16000 samples at 8000 Hz make a two-second mono clip.
	/// </summary>
	static AudioClip Clip() => AudioClip.Create("Sound", 16000, 1, 8000, false);

	/// <summary>An object in the room with a box collider, a sprite and a silent sound.</summary>
	GameObject Box(string name, float x, float y, float width, float height, bool trigger = false)
	{
		GameObject go = new GameObject(name);
		// The room is a new object at the origin, so local (x, y) is also the world position;
		// passing false keeps the local values as given. Without a room the object goes to the
		// scene root.
		go.transform.SetParent(level == null ? null : level.transform, false);
		go.transform.localPosition = new Vector3(x, y, 0f);
		BoxCollider2D box = go.AddComponent<BoxCollider2D>();
		box.size = new Vector2(width, height);
		box.isTrigger = trigger;
		go.AddComponent<SpriteRenderer>();
		AudioSource audio = go.AddComponent<AudioSource>();
		audio.clip = Clip();
		audio.playOnAwake = false;
		return go;
	}

	/// <summary>Loads the scene with the player at (x, y), in a room unless told otherwise, and lets it start.</summary>
	void Scene(float x, float y, Action build, bool room = true)
	{
		LoadScene(() =>
		{
			GUIManager gui = new GameObject("GUI", typeof(Camera), typeof(AudioSource)).AddComponent<GUIManager>();
			gui.guiDisplay = new GameObject("GuiDisplay");
			gui.guiCanvas = new GameObject("GuiCanvas").AddComponent<Canvas>();
			gui.audioMixer = new AudioMixer();
			gui.soundBtn = new GameObject("Sound").AddComponent<CustomButton>();
			gui.musicBtn = new GameObject("Music").AddComponent<CustomButton>();
			gui.soundBtn.text = gui.musicBtn.text = new GameObject("Label").AddComponent<Text>().gameObject;
			gui.bulletsCounter = gui.coinsCounter = gui.gemsCounter = new GameObject("Counter").AddComponent<Text>();
			// The room is created before any Box call, so the floor and the player become its
			// children.
			level = room ? new GameObject("Room").AddComponent<LevelScreen>() : null;
			if (room)
				level.hasCompletedIcon = false;
			// The floor is 240 wide and 16 high, centred at y=-72, so its top is at -64 and it
			// spans x=-120 to 120; the 14-high player rests on it with its centre at y=-57.
			Box("Floor", 0f, -72f, 240f, 16f);
			GameObject go = Box("Player", x, y, 8f, 14f);
			go.tag = "Player";
			go.AddComponent<Rigidbody2D>();
			go.AddComponent<Animator>();
			player = go.AddComponent<Player>();
			// One object stands in for all four bullet icons.
			player.bulletEmpty1 = player.bulletEmpty2 = player.bulletIcon1 = player.bulletIcon2 = new GameObject("BulletIcon");
			GameObject bullet = Box("Bullet", 0f, 0f, 4f, 2f, true);
			bullet.tag = "Bullet";
			// gravityScale 0 keeps shots flying level under the stub's gravity step.
			bullet.AddComponent<Rigidbody2D>().gravityScale = 0f;
			bullet.AddComponent<Bullet>().impactPrefab = Host.MakePrefab(new GameObject("Impact"));
			go.AddComponent<PlayerControl>().bulletPrefab = Host.MakePrefab(bullet);
			new GameObject("GameProgress").AddComponent<GameProgress>().player = player;
			build();
		});
		Host.Frame();
	}

	/// <summary>Tells the room's respawnables that the room is entered, as LevelScreen does.</summary>
	void Enter()
	{
		// Walks a copy, so a respawnable that changes respawnObjects during its call does not
		// break the loop.
		foreach (Respawnable respawnable in level.respawnObjects.ToArray())
			respawnable.OnLevelScreenEnter();
	}

	Moving Path(GameObject go, float beginX, float beginY, float endX, float endY, float time)
	{
		Moving moving = go.AddComponent<Moving>();
		moving.myLevel = level;
		moving.beginPos = new Vector3(beginX, beginY, 0f);
		moving.endPos = new Vector3(endX, endY, 0f);
		moving.pathTime = time;
		// Every path starts heading to endPos; a test that wants the other way sets
		// startTowardsEnd to false afterwards.
		moving.startTowardsEnd = true;
		return moving;
	}

	[Fact]
	public void MovingPlatformWaitsForTheRoomRunsItsPathFlipsAtTheEndAndCarriesThePlayerStandingOnIt()
	{
		Moving platform = null;
		// The player drops from y=-20 onto the platform, whose top is at -36 (centre -40, height
		// 8), and rests at y=-29, directly over the platform at x=-40.
		Scene(-40f, -20f, () =>
		{
			platform = Path(Box("Platform", -40f, -40f, 32f, 8f), -40f, -40f, 40f, -40f, 2f);
			platform.flip = platform.movePlayer = true;
		});
		// Before Enter the platform stays put, yet the player is already parented to it.
		Host.Run(0.5f);
		Assert.Equal(-40f, platform.transform.position.x);
		Assert.Same(platform.transform, player.transform.parent);
		Enter();
		Host.Run(1f);
		// The path covers 80 units in 2 s, so one second after Enter the platform should be near
		// its middle, x=0.
		Assert.InRange(platform.transform.position.x, -2f, 1f);
		Assert.Equal(platform.transform.position.x, player.transform.position.x, 0.5f);
		Assert.Equal(1f, platform.transform.localScale.x);
		// At 2.2 s the path has ended and turned: the flip sets scale x to -1, and the platform
		// lies between 30 and 39 on its way back.
		Host.Run(1.2f);
		Assert.Equal(-1f, platform.transform.localScale.x);
		Assert.InRange(platform.transform.position.x, 30f, 39f);
		Press("Jump");
		Host.Run(0.2f);
		Assert.Null(player.transform.parent);
	}

	[Fact]
	public void CallingPlateCallsThePlatformWhichThenMovesOnlyWhileThePlayerStandsOnIt()
	{
		Moving platform = null;
		CallingPlate plate = null;
		// The player falls from y=-50 onto the calling plate at x=40, whose top (centre -68,
		// height 8) is level with the floor at -64. The platform waits at x=-80.
		Scene(40f, -50f, () =>
		{
			platform = Path(Box("Platform", -80f, -68f, 24f, 8f), -80f, -68f, -20f, -68f, 1f);
			platform.startTowardsEnd = false;
			GameObject go = Box("CallingPlate", 40f, -68f, 12f, 8f);
			go.AddComponent<Animator>();
			plate = go.AddComponent<CallingPlate>();
			plate.target = platform.gameObject.AddComponent<PlatformPressure>();
			plate.target.myLevel = level;
		});
		Host.Run(0.5f);
		Assert.True(plate.GetComponent<Animator>().GetBool("Pressed"));
		Assert.True(plate.GetComponent<AudioSource>().isPlaying);
		Assert.Equal(-80f, platform.transform.position.x);
		Enter();
		// After Enter the call brings the platform to its end at x=-20 within its 1 s path time.
		Host.Run(1.2f);
		Assert.Equal(-20f, platform.transform.position.x);
		// Walking left for 0.3 s takes the player off the plate. The platform then stays at -20
		// for the next half-second while nobody stands on it.
		Axis("Horizontal", -1f, 0.3f);
		Assert.False(plate.GetComponent<Animator>().GetBool("Pressed"));
		Assert.True(plate.target.pressureForward && plate.target.pressureBackward);
		Host.Run(0.5f);
		Assert.Equal(-20f, platform.transform.position.x);
		// Walking on brings the player onto the platform, which spans x=-32 to -8, and it moves
		// back toward -80.
		Axis("Horizontal", -1f, 0.45f);
		Host.Run(0.5f);
		Assert.InRange(platform.transform.position.x, -40f, -21f);
	}

	[Fact]
	public void CrumblingPlatformCrumblesUnderThePlayerAndComesBackAfterItsRespawnTime()
	{
		PlatformCrumbling platform = null;
		// The player falls from y=-20 onto the crumbling platform, whose top is at -36.
		Scene(0f, -20f, () =>
		{
			GameObject go = Box("Crumbling", 0f, -40f, 24f, 8f);
			go.AddComponent<Animator>();
			platform = go.AddComponent<PlatformCrumbling>();
			platform.myLevel = level;
			platform.respawnTime = 1f;
		});
		Animator animator = platform.GetComponent<Animator>();
		Assert.False(animator.GetBool("Crumble"));
		Host.Run(0.5f);
		Assert.True(animator.GetBool("Crumble"));
		Assert.True(platform.GetComponent<AudioSource>().isPlaying);
		// With respawnTime 1, the platform is back a second after crumbling, so Crumble is cleared
		// and Respawn is set.
		Host.Run(1f);
		Assert.False(animator.GetBool("Crumble"));
		Assert.True(animator.GetBool("Respawn"));
		Press("Jump");
		Host.Run(1f);
		Assert.True(animator.GetBool("Crumble"));
	}

	[Fact]
	public void OnOffPlatformAndMovingSpikesSwitchWithTheirTimesOnceTheRoomIsEntered()
	{
		PlatformOnOff platform = null;
		MovingSpikes spikes = null;
		// The player stands on the floor at x=-100, away from the platform and the spikes, so only
		// their timers change them.
		Scene(-100f, -57f, () =>
		{
			platform = Box("OnOff", 0f, -40f, 24f, 8f).AddComponent<PlatformOnOff>();
			platform.myLevel = level;
			platform.timeOn = 1f;
			platform.timeOff = 0.5f;
			platform.onSprite = new Sprite();
			platform.offSprite = new Sprite();
			GameObject go = Box("Spikes", 40f, -60f, 16f, 8f, true);
			go.AddComponent<Animator>();
			spikes = go.AddComponent<MovingSpikes>();
			spikes.myLevel = level;
			spikes.timeOn = 1f;
			spikes.timeOff = 0.5f;
		});
		Collider2D collider = platform.GetComponent<Collider2D>();
		Animator animator = spikes.GetComponent<Animator>();
		// 1.2 s without Enter outlasts timeOn, yet both stay on: their timers start only with the
		// room.
		Host.Run(1.2f);
		Assert.True(collider.enabled);
		Assert.True(animator.GetBool("Active"));
		Enter();
		Host.Run(0.5f);
		Assert.True(collider.enabled);
		Assert.True(animator.GetBool("Active"));
		// 1.2 s after Enter the 1 s on-time has passed, so both are off. Half a second later, at
		// 1.7 s, the 0.5 s off-time has also passed, and both are on again.
		Host.Run(0.7f);
		Assert.False(collider.enabled);
		Assert.Same(platform.offSprite, platform.GetComponent<SpriteRenderer>().sprite);
		Assert.False(animator.GetBool("Active"));
		Host.Run(0.5f);
		Assert.True(collider.enabled);
		Assert.Same(platform.onSprite, platform.GetComponent<SpriteRenderer>().sprite);
		Assert.True(animator.GetBool("Active"));
	}

	[Fact]
	public void WallArrowFiresAfterItsDelayOnceTheRoomIsEnteredAndKillsThePlayer()
	{
		WallArrow wall = null;
		// The player's box spans x=-24 to -16 and y=-64 to -50, on the arrow's line at y=-57.
		Scene(-20f, -57f, () =>
		{
			wall = Box("WallArrow", 80f, -57f, 8f, 8f).AddComponent<WallArrow>();
			wall.myLevel = level;
			wall.fireDelay = 0.5f;
			GameObject go = Box("Arrow", 0f, 0f, 8f, 2f, true);
			go.transform.SetParent(wall.transform, false);
			wall.arrow = go.AddComponent<Arrow>();
			wall.arrow.speed = 100f;
			wall.arrow.hitEffect = Host.MakePrefab(new GameObject("Hit"));
		});
		Host.Run(1f);
		Assert.Equal(76f, wall.arrow.transform.position.x);
		Enter();
		// The arrow's front (half-length 4) has 88 units to travel from x=76 to the player's right
		// edge at -16. That is 0.88 s at speed 100, so with the 0.5 s delay the hit comes about
		// 1.4 s after Enter. The 180-frame cap turns a miss into a failed range check.
		int frames = 0;
		while (frames < 180 && GameProgress.Instance.currentDeaths == 0)
		{
			Host.Frame();
			frames++;
		}
		Assert.InRange(frames, 75, 95);
		Assert.Equal(1, GameProgress.Instance.currentDeaths);
		Assert.True(player.isDying);
		Assert.False(wall.arrow.GetComponent<SpriteRenderer>().enabled);
	}

	[Fact]
	public void PressurePlatesPressedByThePlayerOrABulletChangeTheirTargetsAndTheDeactivatingOneStopsTheRepositioner()
	{
		PressurePlate floorPlate = null, wallPlate = null;
		GameObject door = null, bridge = null, box = null;
		PressurePlate Plate(float x, float y, GameObject target)
		{
			GameObject go = Box("Plate", x, y, 12f, 2f);
			go.AddComponent<Animator>();
			PressurePlate plate = go.AddComponent<PressurePlate>();
			plate.target = target;
			plate.transitionTime = 0.5f;
			plate.pressSound = Clip();
			return plate;
		}
		// The player drops from y=-40 onto the floor plate at x=-20. The door beside it spans
		// y=-64 to -32, and its kinematic body keeps it free of gravity and push-out.
		Scene(-20f, -40f, () =>
		{
			door = Box("Door", 40f, -48f, 8f, 32f);
			door.AddComponent<Rigidbody2D>().isKinematic = true;
			floorPlate = Plate(-20f, -65f, door);
			floorPlate.newPos = new Vector3(40f, -100f, 0f);
			bridge = Box("Bridge", 100f, 0f, 8f, 4f);
			wallPlate = Plate(100f, -57f, bridge);
			wallPlate.ignorePosition = true;
			wallPlate.newSize = new Vector2(40f, 4f);
			box = Box("Box", -80f, 40f, 8f, 8f);
			box.AddComponent<Rigidbody2D>();
			Repositioner repositioner = box.AddComponent<Repositioner>();
			repositioner.myLevel = level;
			repositioner.respawnPos = new Vector3(-80f, 40f, 0f);
			repositioner.deactivatingPlate = wallPlate;
		});
		// The door has been sent to y=-100, below the floor. The box has fallen from y=40 to rest
		// at y=-60: the floor top at -64 plus half of its 8-unit height.
		Host.Run(1f);
		Assert.True(floorPlate.GetComponent<Animator>().GetBool("Pressed"));
		Assert.Equal(-100f, door.transform.position.y);
		Assert.InRange(box.transform.position.y, -61f, -59f);
		// While the deactivating plate is not activated, leaving the room returns the box to
		// respawnPos at y=40.
		box.GetComponent<Repositioner>().OnLevelScreenExit();
		Assert.Equal(40f, box.transform.position.y);
		Assert.False(wallPlate.activated);
		// With the door now below the floor, the shot from x=-20 can reach the wall plate at
		// x=100, whose target bridge then takes newSize.
		Press("Fire1");
		Host.Run(1.5f);
		Assert.True(wallPlate.GetComponent<Animator>().GetBool("Pressed"));
		Assert.Equal(new Vector2(40f, 4f), bridge.GetComponent<SpriteRenderer>().size);
		// Now that the deactivating plate is activated, leaving the room leaves the box where it
		// lies.
		box.GetComponent<Repositioner>().OnLevelScreenExit();
		Assert.InRange(box.transform.position.y, -61f, -59f);
	}

	[Fact]
	public void BulletKillsTheScorpionWhichStopsAndFlipsThenBreaksTheDestructibleWhichStaysBrokenOnLoad()
	{
		Scorpion scorpion = null;
		Destructible wall = null;
		// The scorpion is a trigger on the player's line at y=-57, moving between x=20 and 40. The
		// destructible at x=100 spans y=-64 to -36 in the same line of fire.
		Scene(-60f, -57f, () =>
		{
			GameObject go = Box("Scorpion", 20f, -57f, 8f, 8f, true);
			go.tag = "Enemy";
			go.AddComponent<Animator>();
			Path(go, 20f, -57f, 40f, -57f, 1f);
			scorpion = go.AddComponent<Scorpion>();
			scorpion.isVulnerable = true;
			scorpion.myLevel = level;
			scorpion.flipOnDeath = true;
			go = Box("Destructible", 100f, -50f, 8f, 28f);
			go.tag = "Destructible";
			go.AddComponent<Animator>();
			wall = go.AddComponent<Destructible>();
			wall.destructibleId = 3;
		});
		Enter();
		Press("Fire1");
		Host.Run(0.7f);
		Assert.True(scorpion.GetComponent<Animator>().GetBool("Die"));
		Assert.True(scorpion.GetComponent<SpriteRenderer>().flipY);
		Assert.False(wall.isBroken);
		// Its x is read after death; half a second later it must be unchanged, so the path no
		// longer moves it.
		float x = scorpion.transform.position.x;
		Host.Run(0.5f);
		Assert.Equal(x, scorpion.transform.position.x);
		Press("Fire1");
		Host.Run(1f);
		Assert.True(wall.GetComponent<Animator>().GetBool("Broken"));
		Assert.False(wall.GetComponent<Collider2D>().enabled);
		Host.Run(20f);
		// The build delegate assigns wall again on a reload, so the checks below read the
		// Destructible built by this reload, which must come up broken from destructibleId 3.
		Host.LoadScene("Test");
		Host.Run(0.1f);
		Assert.True(wall.isBroken);
		Assert.True(wall.GetComponent<Animator>().GetBool("BrokenOnLoad"));
		Assert.False(wall.GetComponent<Collider2D>().enabled);
	}

	[Fact]
	public void EnemyFallingIntoTheShakerShakesTheCamera()
	{
		Transform camera = null;
		Scene(-60f, -57f, () =>
		{
			CameraFollow follow = new GameObject("Camera", typeof(Camera)).AddComponent<CameraFollow>();
			follow.player = player;
			follow.playerFollowFront = follow.playerFollowBack = player.transform;
			camera = follow.transform;
			Box("Shaker", 40f, -56f, 32f, 16f, true).AddComponent<Shaker>();
			// Rock and shaker are both triggers, so the rock falls without landing. Under gravity
			// -400, its bottom at y=56 meets the shaker's top at -48 after 104 units, about 0.72 s
			// (sqrt(2·104/400)), inside the second half-second.
			GameObject rock = Box("Rock", 40f, 60f, 8f, 8f, true);
			rock.tag = "Enemy";
			rock.AddComponent<Rigidbody2D>();
			rock.AddComponent<Damager>();
		}, room: false);
		// lowest starts at 0, so it records only dips below the camera's rest height.
		float Lowest(float seconds)
		{
			float lowest = 0f;
			for (float t = 0f; t < seconds; t += 1f / 60f)
			{
				Host.Frame();
				lowest = Math.Min(lowest, camera.position.y);
			}
			return lowest;
		}
		Assert.Equal(0f, Lowest(0.5f));
		Assert.Equal(-1f, Lowest(0.5f));
		// Once the shake is over, the camera is back at y=0.
		Assert.Equal(0f, camera.position.y);
	}

	[Fact]
	public void OutroPlatformPlaysItsDustAndSoundWhileThePlayerStandsOnIt()
	{
		OutroPlatform platform = null;
		// The player falls from y=-40 onto the outro platform, which spans x=-8 to 8 with its top
		// at -64, level with the floor.
		Scene(0f, -40f, () =>
		{
			GameObject go = Box("OutroPlatform", 0f, -68f, 16f, 8f);
			platform = go.AddComponent<OutroPlatform>();
			// One emitter is on the platform itself and one on a separate object; the test checks
			// both.
			platform.dustEmitters = new[] { go.AddComponent<ParticleSystem>(), new GameObject("Dust").AddComponent<ParticleSystem>() };
		});
		AudioSource audio = platform.GetComponent<AudioSource>();
		Assert.False(platform.dustEmitters[1].isPlaying);
		Host.Run(0.5f);
		Assert.True(platform.dustEmitters[0].isPlaying && platform.dustEmitters[1].isPlaying);
		Assert.True(audio.isPlaying);
		// Walking right for 0.4 s takes the player off the platform, after which both emitters and
		// the sound must have stopped.
		Axis("Horizontal", 1f, 0.4f);
		Assert.False(platform.dustEmitters[0].isPlaying || platform.dustEmitters[1].isPlaying);
		Assert.False(audio.isPlaying);
	}
}
