using UnityEngine;
using System.Collections;
using System.IO;

/// <summary>
/// A chest that holds a gem or a coin. Its Animator opens it, and its contents are counted when they show.
/// </summary>
public class Chest : Collectible
{
	/// <summary>
	/// Unique id for serialization.
	/// </summary>
	public int chestId;

	/// <summary>
	/// Whether it holds a gem; otherwise it holds a coin.
	/// </summary>
	public bool holdsGem;

	/// <summary>
	/// Register this chest in its level screen and in the game progress.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		GameProgress.Instance.RegisterChest(this);
	}

	/// <summary>
	/// Opens the chest and counts its contents once they show.
	/// </summary>
	public override void DoCollect(Player player)
	{
		base.DoCollect(player);
		GameProgress.Instance.CollectChest(this);
		StartCoroutine(ShowContents());
	}

	/// <summary>
	/// Waits for the opening animation to show the contents (in place of an animation event), then counts them.
	/// </summary>
	protected IEnumerator ShowContents()
	{
		yield return new WaitForSeconds(0.5f);
		if (holdsGem)
			GameProgress.Instance.CollectGem(null);
		else
			GameProgress.Instance.CollectCoin(null);
	}

	/// <summary>
	/// Data to be serialized.
	/// </summary>
	public void Save(BinaryWriter writer)
	{
		writer.Write(chestId);
		writer.Write(collected);
	}

	/// <summary>
	/// Serialized data to be loaded: an opened chest is shown open and its contents counted again.
	/// </summary>
	public void Load(BinaryReader reader)
	{
		collected = reader.ReadBoolean();
		if (collected)
		{
			GetComponent<Animator>().SetBool("CollectedOnLoad", true);
			GetComponent<Collider2D>().enabled = false;
			GameProgress.Instance.CollectChest(this, false);
			if (holdsGem)
				GameProgress.Instance.CollectGem(null, false);
			else
				GameProgress.Instance.CollectCoin(null, false);
		}
	}
}
