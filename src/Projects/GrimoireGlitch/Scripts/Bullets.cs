using UnityEngine;

/// <summary>
/// The ammunition pickup: refills the player's clip, and is put back in play when the player leaves the room.
/// </summary>
public class Bullets : Collectible
{
	/// <summary>
	/// Register this pickup in its level screen, also as bullets.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		myLevel.RegisterBulletsCollectible(this);
	}

	/// <summary>
	/// Takes the pickup out of play and hands it to the player.
	/// </summary>
	public override void DoCollect(Player player)
	{
		base.DoCollect(player);
		player.CollectBullets(this);
	}

	/// <summary>
	/// Puts the pickup back in play, not collected. Called by the level screen when the player leaves the room.
	/// </summary>
	public void Respawn()
	{
		collected = false;
		ShowTaken(false);
	}
}
