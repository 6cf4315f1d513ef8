using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This component contains references for the enemies, respawns, collectibles and bullets in each level screen.
/// It also processes the information of availability and respawning when exiting and entering the screens.
/// </summary>
public class LevelScreen : MonoBehaviour 
{
	/// <summary>
	/// Tightly stored references to the items in each screen.
	/// </summary>
	public List<Damager> enemies;
	/// <summary>
	/// These lists are created in Awake so that objects registering from their own Start always
	/// find them.
	/// </summary>
	public List<Bullets> bullets;
	public List<Respawnable> respawnObjects;
	public List<Collectible> collectibles;
	public Collectible[] extraCollectibles;
	public List<RespawnPoint> respawns;

	/// <summary>
	/// Position of the player icon in the minimap
	/// </summary>
	public Vector3 playerIconOffset = Vector3.zero;

	/// <summary>
	/// For the minimap.
	/// </summary>
	public GameObject minimapCellFog;
	/// <summary>
	/// visited is the only state this screen writes to the save file.
	/// </summary>
	public bool visited;
	public Chest chest; //for icon control
	public GameObject chestIcon;
	public GameObject completedIcon;
	public bool hasCompletedIcon = true;

	/// <summary>
	/// When entering this level screen, the music tags are changed accordingly.
	/// </summary>
	public MusicManager.MusicTag[] musicTags;

	/// <summary>
	/// Additionally, you can fade out the music as the level starts.
	/// </summary>
	public bool forceFadeOutMusic;

	/// <summary>
	/// In case two or more level screens share the same position but have different multi-collectible groups,
	/// lock the id of one of them to avoid problems with serialization.
	/// </summary>
	public bool lockedId;

	/// <summary>
	/// Unique id for serialization.
	/// </summary>
	public int levelId = -1;

	/// <summary>
	/// Set this as completed.
	/// </summary>
	public bool completed;

	/// <summary>
	/// Cached map position used to check for level exit/enter status change.
	/// </summary>
	protected Vector2 myPos;

	/// <summary>
	/// Register events and lists.
	/// </summary>
	void Awake() 
	{
		//make this component respond to camera screen change events
		CameraFollow.ScreenChange += OnScreenChange;
		// The position is cached once, so moving the screen after Awake does not change which
		// camera positions match it.
		myPos = new Vector2(transform.position.x, transform.position.y);

		//instantiate lists
		enemies = new List<Damager>();
		bullets = new List<Bullets>();
		respawnObjects = new List<Respawnable>();
		collectibles = new List<Collectible>();
		respawns = new List<RespawnPoint>();
	}

	/// <summary>
	/// Start minimap tasks on next update.
	/// </summary>
	void Start() 
	{
		//set up the completed icon
		if (completedIcon != null)
		{
			// This has to run before the registration below: GameProgress puts the screen on its
			// unchecked list only while the copied icon is inactive.
			if (hasCompletedIcon) //as opposed to a dot on the map, with no check
			{
				// The field now points at the copy, so everything after this works on the instance
				// under the GUI container, not the prefab.
				completedIcon = Instantiate(completedIcon);
				completedIcon.transform.SetParent(GUIManager.Instance.completedIconsContainer.transform);
				completedIcon.GetComponent<Image>().rectTransform.position = 
					minimapCellFog.GetComponent<Image>().rectTransform.position + new Vector3(4, -3, 0);
				completedIcon.SetActive(false);
			}
			StartCoroutine(DelayedUpdateGUIIcons());
		}
		else
			Debug.LogWarning("Missing completed icon from level screen: " + gameObject.name);

		//register this level screen
		GameProgress.Instance.RegisterLevelScreen(this);
	}

	/// <summary>
	/// Registers an enemy in the list in this level screen (called by the enemy on its Start).
	/// </summary>
	public void RegisterEnemy(Damager enemy)
	{
		if (!enemies.Contains(enemy))
			enemies.Add(enemy);
	}

	/// <summary>
	/// Registers a bullet collectible in the list in this level screen (called by the collectible on its Start).
	/// </summary>
	public void RegisterBulletsCollectible(Bullets bulletsCollectible)
	{
		if (!bullets.Contains(bulletsCollectible))
			bullets.Add(bulletsCollectible);
	}

	/// <summary>
	/// Registers a respawnable in the list in this level screen (called by the object on its Start).
	/// </summary>
	public void RegisterRespawnable(Respawnable respawnableObj)
	{
		if (!respawnObjects.Contains(respawnableObj))
			respawnObjects.Add(respawnableObj);
	}

	/// <summary>
	/// Registers a collectible in the list in this level screen (called by the collectible on its Start).
	/// </summary>
	public void RegisterCollectible(Collectible collectible)
	{
		if (!collectibles.Contains(collectible))
			collectibles.Add(collectible);
	}

	/// <summary>
	/// Registers a respawn point in the list in this level screen (called by the respawn point on its Start).
	/// </summary>
	public void RegisterRespawn(RespawnPoint respawn)
	{
		if (!respawns.Contains(respawn))
			respawns.Add(respawn);
	}

	/// <summary>
	/// When the screen changes, check if the old or new position matches this level and process the leave or
	/// enter event accordingly.
	/// </summary>
	protected void OnScreenChange(Vector2 oldPos, Vector2 newPos)
	{
		// Squared distance under 0.1 means the positions are within about 0.32 units. If old and
		// new positions both match, leave runs before enter.
		if ((myPos - oldPos).SqrMagnitude() < 0.1f)
			OnLeaveScreen(oldPos);
		if ((myPos - newPos).SqrMagnitude() < 0.1f)
			OnEnterScreen();
	}

	/// <summary>
	/// First action when entering a screen: unveil the minimap, notify respawnables, update icons and music.
	/// </summary>
	private void OnEnterScreen()
	{
		//fog of war unveil
		visited = true;
		// Passing false means a visit does not request a save by itself; visited is written with
		// the next save that something else triggers.
		GameProgress.Instance.VisitLevelScreen(this, false);
		if (minimapCellFog != null)
			minimapCellFog.SetActive(false);

		//call respawnable object interactive checks
		foreach (Respawnable respawnableObj in respawnObjects)
			respawnableObj.OnLevelScreenEnter();

		//room icons status and player icon position
		UpdateGUIIcons(true);

		//change music tags
		MusicManager.Instance.currentTags = musicTags;
		if (forceFadeOutMusic)
			MusicManager.Instance.ForceFadeOutSong();

		//enable this room's respawn points
		ActivateRespawns(true);
	}
	
	/// <summary>
	/// Update GUI icons depending on status, can be called from external states like entering or leaving the map screen
	/// and from entering or leaving the room. Also handles the relocation of the player icon when asked.
	/// </summary>
	public void UpdateGUIIcons(bool updatePlayerIcon = false)
	{
		//update player icon
		if (updatePlayerIcon)
			GUIManager.Instance.playerIcon.rectTransform.position = 
				minimapCellFog.GetComponent<Image>().rectTransform.position + playerIconOffset;

		//turning chest icon off
		if (chest != null && chestIcon != null)
		{
			chestIcon.SetActive(!chest.collected);
			if (updatePlayerIcon && !chest.collected && chestIcon.transform.parent.gameObject.activeSelf)
				GUIManager.Instance.playerIcon.rectTransform.position += new Vector3(-3, 0, 0);
		}

		//was not completed, lets check if it's completed
		if (!completed)
		{
			//was visited (fog off) and all the collectibles in the screen are "collected" (include all extras)
			bool check = !minimapCellFog.activeSelf;
			// Bullets respawn when the player leaves the screen, so they never block completion.
			foreach (Collectible coll in collectibles)
			{
				//bullets are an exception here
				if (!coll.collected && coll.GetType() != typeof(Bullets))
				{
					check = false;
					break;
				}
			}
			foreach (Collectible xCollect in extraCollectibles)
			{
				if (!xCollect.collected)
				{
					check = false;
					break;
				}
			}

			//if completed, check=true
			if (hasCompletedIcon) //only some icons matter
				completedIcon.SetActive(check);
			if (check) //room is completed, can increment stat
			{
				//set as complete and increment stat
				if (!completed)
				{
					completed = true;
					// completed is not saved here; after a load it is set again by the delayed
					// icon update, and each room counts once per session.
					GameProgress.Instance.currentRooms++;
				}
				
				//check if all rooms are completed
				GameProgress.Instance.CheckAllMapChecked();
			}
		}
	}
	
	/// <summary>
	/// This coroutine makes sure the icons are updated a few frames after the start of the game, once the
	/// collectibles in the screen have registered.
	/// </summary>
	private IEnumerator DelayedUpdateGUIIcons()
	{
		// Four frames is longer than the two frames GameProgress waits before loading, so the
		// icons reflect the loaded state.
		for (int i = 0; i < 4; i++)
			yield return null;
		UpdateGUIIcons();
	}

	/// <summary>
	/// Called on leaving the level: all enemies and bullet collectibles respawn, respawnables are notified and
	/// the respawn points of this room are disabled.
	/// </summary>
	private void OnLeaveScreen(Vector2 oldPos)
	{
		foreach (Damager enemy in enemies)
			enemy.Respawn();
		foreach (Bullets bulletCollectible in bullets)
			bulletCollectible.Respawn();

		//call respawnable object interactive checks
		foreach (Respawnable respawnableObj in respawnObjects)
			respawnableObj.OnLevelScreenExit();

		//disable this room's respawn points
		ActivateRespawns(false);
	}

	/// <summary>
	/// Activates (or deactivates) respawn points as you enter and leave the room, to avoid respawning somewhere else
	/// than the main entrance of the room, case the player gets killed on an area in which both entrances are visible.
	/// </summary>
	public void ActivateRespawns(bool activate)
	{
		foreach (RespawnPoint respawn in respawns)
			respawn.gameObject.SetActive(activate);
	}

	/// <summary>
	/// Unregister room change event.
	/// </summary>
	void OnDestroy()
	{
		CameraFollow.ScreenChange -= OnScreenChange;
	}

	/// <summary>
	/// Generates a unique id when the level components are edited in the unity editor.
	/// </summary>
	private void OnValidate()
	{
		GenerateId();
	}

	/// <summary>
	/// Generates a unique id when a level is first created in the unity editor.
	/// </summary>
	void Reset()
	{
		GenerateId();
	}

	/// <summary>
	/// Assure each screen has a unique id, unless its id is locked. The id search is unsorted for simplicity.
	/// </summary>
	private void GenerateId()
	{
		//locked ids
		if (lockedId)
			return;
			
		//look for first unused id
		levelId = -1;
		// levelId is cleared to -1 first, so this screen's own old id counts as free. With ids 0,
		// 1 and 3 taken by other screens, it gets 2.
		LevelScreen[] levels = (LevelScreen[])GameObject.FindObjectsOfType(typeof(LevelScreen));
		int trial = 0;
		while (levelId == -1)
		{
			bool busyId = false;
			foreach (LevelScreen level in levels)
			{
				if (trial == level.levelId)
				{
					busyId = true;
					break;
				}
			}
			if (!busyId)
			{
				levelId = trial;
				break;
			}
			trial++;
		}
	}

	/// <summary>
	/// Data to be serialized.
	/// </summary>
	public void Save(BinaryWriter writer)
	{
		// GameProgress reads the id itself to find the matching screen, so Load reads only the
		// bool.
		writer.Write(levelId);
		writer.Write(visited);
	}

	/// <summary>
	/// Serialized data to be loaded.
	/// </summary>
	public void Load (BinaryReader reader)
	{
		visited = reader.ReadBoolean();
		if (visited)
		{
			if (minimapCellFog != null)
				minimapCellFog.SetActive(false);
			GameProgress.Instance.VisitLevelScreen(this, false);
		}
	}
}
