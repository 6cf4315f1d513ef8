using UnityEngine;
using System.IO;

/// <summary>
/// A guardian that asks for coins and gems. It shows whether the player has them (Animator bool "Ready"), and a
/// player touching it while it is ready unlocks it.
/// </summary>
public class Guardian : Collectible
{
	/// <summary>
	/// Unique id for serialization.
	/// </summary>
	public int guardianId;

	/// <summary>
	/// Coins and gems the guardian asks for.
	/// </summary>
	public int coinsNeeded, gemsNeeded;

	/// <summary>
	/// Whether the player has collected the coins and gems asked for.
	/// </summary>
	protected bool Ready
	{
		get
		{
			return GameProgress.Instance.CoinsCollected >= coinsNeeded && GameProgress.Instance.Gems >= gemsNeeded;
		}
	}

	/// <summary>
	/// Register this guardian in its level screen and in the game progress.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		GameProgress.Instance.RegisterGuardian(this);
	}

	/// <summary>
	/// Shows whether the guardian is ready. Called by the game progress after every coin and gem.
	/// </summary>
	public void UpdateStatus()
	{
		GetComponent<Animator>().SetBool("Ready", Ready);
	}

	/// <summary>
	/// Unlocks the guardian if it is ready.
	/// </summary>
	public override void DoCollect(Player player)
	{
		if (!Ready)
			return;
		base.DoCollect(player);
		player.CollectGuardian(this);
	}

	/// <summary>
	/// Data to be serialized.
	/// </summary>
	public void Save(BinaryWriter writer)
	{
		writer.Write(guardianId);
		writer.Write(collected);
	}

	/// <summary>
	/// Serialized data to be loaded: an unlocked guardian is shown unlocked.
	/// </summary>
	public void Load(BinaryReader reader)
	{
		collected = reader.ReadBoolean();
		if (collected)
		{
			ShowTaken(true);
			GameProgress.Instance.CollectGuardian(this, false);
		}
	}
}
