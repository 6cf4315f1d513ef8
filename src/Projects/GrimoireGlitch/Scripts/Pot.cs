using UnityEngine;
using System.IO;

/// <summary>
/// A pot that breaks when taken, and may hold a coin.
/// </summary>
public class Pot : Collectible
{
	/// <summary>
	/// Unique id for serialization.
	/// </summary>
	public int potId;

	/// <summary>
	/// Whether it holds a coin.
	/// </summary>
	public bool holdsCoin;

	/// <summary>
	/// Register this pot in its level screen and in the game progress.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		GameProgress.Instance.RegisterPot(this);
	}

	/// <summary>
	/// Breaks the pot and counts its coin, if it holds one.
	/// </summary>
	public override void DoCollect(Player player)
	{
		base.DoCollect(player);
		GameProgress.Instance.CollectPot(this);
		if (holdsCoin)
			GameProgress.Instance.CollectCoin(null);
	}

	/// <summary>
	/// Data to be serialized.
	/// </summary>
	public void Save(BinaryWriter writer)
	{
		writer.Write(potId);
		writer.Write(collected);
	}

	/// <summary>
	/// Serialized data to be loaded: a broken pot is shown broken and its coin counted again.
	/// </summary>
	public void Load(BinaryReader reader)
	{
		collected = reader.ReadBoolean();
		if (collected)
		{
			GetComponent<Animator>().SetBool("CollectedOnLoad", true);
			GetComponent<Collider2D>().enabled = false;
			GameProgress.Instance.CollectPot(this, false);
			if (holdsCoin)
				GameProgress.Instance.CollectCoin(null, false);
		}
	}
}
