using UnityEngine;

/// <summary>
/// The base of every item the player can take. It registers itself in the level screen it stands in, and a
/// player touching it while it isn't collected takes it.
/// </summary>
public class Collectible : MonoBehaviour
{
	/// <summary>
	/// Whether it has been taken. Read by the level screens, the triggers and the save routines.
	/// </summary>
	public bool collected;

	/// <summary>
	/// The level screen this collectible stands in, if any.
	/// </summary>
	public LevelScreen myLevel;

	/// <summary>
	/// Register this collectible in its level screen.
	/// </summary>
	protected virtual void Start()
	{
		if (myLevel != null)
			myLevel.RegisterCollectible(this);
	}

	/// <summary>
	/// A player touching it takes it.
	/// </summary>
	protected void OnTriggerEnter2D(Collider2D collision)
	{
		if (!collected && collision.gameObject.CompareTag("Player"))
			DoCollect(collision.GetComponent<Player>());
	}

	/// <summary>
	/// Takes it out of play and plays its sound. Subclasses hand it to the player or to the game progress.
	/// </summary>
	public virtual void DoCollect(Player player)
	{
		collected = true;
		ShowTaken(true);
		AudioSource audioSource = GetComponent<AudioSource>();
		if (audioSource != null)
			audioSource.Play();
	}

	/// <summary>
	/// Shows it taken (collider off, Animator bool "Collected" on, or its renderer off when it has no Animator), or
	/// back in play.
	/// </summary>
	protected void ShowTaken(bool taken)
	{
		GetComponent<Collider2D>().enabled = !taken;
		Animator anim = GetComponent<Animator>();
		if (anim != null)
			anim.SetBool("Collected", taken);
		else
			GetComponent<Renderer>().enabled = !taken;
	}
}
