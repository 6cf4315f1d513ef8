using UnityEngine;

/// <summary>
/// A point the player respawns at after touching it. Its level screen switches it on and off as the player enters
/// and leaves the room.
/// </summary>
public class RespawnPoint : MonoBehaviour
{
	/// <summary>
	/// The level screen this respawn point stands in.
	/// </summary>
	public LevelScreen myLevel;

	/// <summary>
	/// Register this respawn point in its level screen.
	/// </summary>
	void Start()
	{
		myLevel.RegisterRespawn(this);
	}

	/// <summary>
	/// A player touching it respawns here from now on.
	/// </summary>
	void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.gameObject.CompareTag("Player"))
			collision.GetComponent<Player>().SetRespawnPoint(transform.position);
	}
}
