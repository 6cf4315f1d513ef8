using UnityEngine;

/// <summary>
/// A gem lying in the world.
/// </summary>
public class Gem : Collectible
{
	/// <summary>
	/// Takes the gem out of play and hands it to the player.
	/// </summary>
	public override void DoCollect(Player player)
	{
		base.DoCollect(player);
		player.CollectGem(this);
	}
}
