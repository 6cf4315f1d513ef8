/*
 * Animator state callbacks pass the player's animation state to the PlayerControl found on the
 * animator's object or a parent: entering Land calls its Land method, and walking is true only
 * while Walk is active.
 */
using UnityEngine;

/// <summary>
/// A base class for Player's behavior.
/// </summary>
public class PlayerAnimatorBehavior : StateMachineBehaviour
{
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (stateInfo.IsName("Land"))
			animator.GetComponentInParent<PlayerControl>().Land();
		else if (stateInfo.IsName("Walk"))
			animator.GetComponentInParent<PlayerControl>().walking = true;
	}



	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Cleared on leaving Walk itself, so a switch from Walk to any other state resets the
		// flag.
		if (stateInfo.IsName("Walk"))
			animator.GetComponentInParent<PlayerControl>().walking = false;
	}
}
