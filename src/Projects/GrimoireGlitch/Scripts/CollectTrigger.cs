using UnityEngine;

/// <summary>
/// Triggers the function of a collectible, via its trigger collider.
/// 
/// This is used, among other things, to allow collectible checks for players and collection of
/// special items via NPCs.
/// </summary>
public class CollectTrigger : MonoBehaviour
{
	public Collectible collectible;
	// If true, disable the collectible's sound and freeze it in place when triggered by this script.
	public bool noSound = true;



	/// <summary>
	/// The collected check keeps a collectible from firing twice.
	/// </summary>
	void OnTriggerEnter2D(Collider2D collision)
	{
		if (collision.gameObject.CompareTag("Player") && collectible != null && !collectible.collected)
		{
			// Set the collectible's sound, and the collectible itself, to no sound and inert, respectively, if noSound is true.
			// This is used because for triggers caused by a TalkTrigger, the animation needs to play for the visual effect,
			// but the sound and function should not happen until after the dialog.
			if (noSound)
			{
				// The volume is set to zero and not restored in this class.
				collectible.GetComponent<AudioSource>().volume = 0;

				// The types are compared exactly, so subclasses of Pot or Chest fall through to
				// DoCollect.
				if (collectible.GetType() == typeof(Pot))
				{
					Pot pot = (Pot)collectible;
					pot.collected = true;
					pot.gameObject.GetComponent<Animator>().SetBool("CollectedOnLoad", true);
					pot.gameObject.GetComponent<Collider2D>().enabled = false;
					// Increment the coin count without committing it to memory; that happens after the dialog finishes.
					if (pot.holdsCoin)
						GameProgress.Instance.CollectCoin(null, false);
				}
				else if (collectible.GetType() == typeof(Chest))
				{
					// Unlike the pot's coin, the chest's gem or coin is saved immediately.
					Chest chest = (Chest)collectible;
					chest.collected = true;
					chest.gameObject.GetComponent<Animator>().SetBool("CollectedOnLoad", true);
					chest.gameObject.GetComponent<Collider2D>().enabled = false;
					// Increment and save the gem or coin count.
					if (chest.holdsGem)
						GameProgress.Instance.CollectGem(null, true);
					else
						GameProgress.Instance.CollectCoin(null, true);
				}
				else
					collectible.DoCollect(collision.GetComponent<Player>());
			}
			// If there's no preexisting animation for the object, just call its collect function like with any typical collectible.
			else
				collectible.DoCollect(collision.GetComponent<Player>());
		}
	}
}
