using UnityEngine;
using System.IO;

/// <summary>
/// An amulet: a scroll, or the chalice (GameProgress.chalice), which isn't counted as a scroll.
/// </summary>
public class Amulet : Collectible
{
	/// <summary>
	/// Unique id for serialization.
	/// </summary>
	public int amuletId;

	/// <summary>
	/// Register this amulet in its level screen and in the game progress.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		GameProgress.Instance.RegisterAmulet(this);
	}

	/// <summary>
	/// Takes the amulet out of play and hands it to the player.
	/// </summary>
	public override void DoCollect(Player player)
	{
		base.DoCollect(player);
		player.CollectAmulet(this);
	}

	/// <summary>
	/// Data to be serialized.
	/// </summary>
	public void Save(BinaryWriter writer)
	{
		writer.Write(amuletId);
		writer.Write(collected);
	}

	/// <summary>
	/// Serialized data to be loaded: a taken amulet is shown taken and counted again.
	/// </summary>
	public void Load(BinaryReader reader)
	{
		collected = reader.ReadBoolean();
		if (collected)
		{
			ShowTaken(true);
			GameProgress.Instance.CollectAmulet(this, false);
		}
	}
}
