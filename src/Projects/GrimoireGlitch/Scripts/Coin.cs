using UnityEngine;
using System.IO;

/// <summary>
/// A coin: counted, registered and saved by the game progress. Coins held by chests and pots have id -1.
/// </summary>
public class Coin : Collectible
{
	/// <summary>
	/// Unique id for serialization, -1 for the coins that chests and pots hold.
	/// </summary>
	public int coinId;

	/// <summary>
	/// Register this coin in its level screen and in the game progress.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		GameProgress.Instance.RegisterCoin(this);
	}

	/// <summary>
	/// Takes the coin out of play and hands it to the player.
	/// </summary>
	public override void DoCollect(Player player)
	{
		base.DoCollect(player);
		player.CollectCoin(this);
	}

	/// <summary>
	/// Data to be serialized.
	/// </summary>
	public void Save(BinaryWriter writer)
	{
		writer.Write(coinId);
		writer.Write(collected);
	}

	/// <summary>
	/// Serialized data to be loaded: a taken coin is shown taken and counted again.
	/// </summary>
	public void Load(BinaryReader reader)
	{
		collected = reader.ReadBoolean();
		if (collected)
		{
			ShowTaken(true);
			GameProgress.Instance.CollectCoin(this, false);
		}
	}
}
