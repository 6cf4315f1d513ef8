/*
 * Steers a PlatformPressure platform from a separate plate: while the player stands on it, one of
 * the target's two pressure flags is cleared, the other is forced true, and the target's Moving
 * component is pointed one way. Leaving the plate restores the flags. The forced flag's old value
 * is kept in previousOtherPressure between the two calls, so activation and deactivation must
 * alternate.
 */
using UnityEngine;

public class CallingPlate : MonoBehaviour {
	public PlatformPressure target;
	public bool callForward = true;
	protected bool activated = false;
	protected bool previousOtherPressure;

	protected Animator myAnim;
	protected AudioSource myAudio;

	// Use this for initialization
	void Start () {
		myAnim = GetComponent<Animator> ();
		myAudio = GetComponent<AudioSource> ();
	}

	void OnCollisionEnter2D(Collision2D collision) {
		if (!activated && collision.enabled && collision.gameObject.CompareTag ("Player")) {
			ActivatePlate ();
		}
	}

	void OnCollisionExit2D(Collision2D collision) {
		if (activated && collision.gameObject.CompareTag ("Player")) {
			DeactivatePlate ();
		}
	}

	protected void ActivatePlate() {
		activated = true;
		myAnim.SetBool ("Pressed", true);
		myAudio.Play ();
		// A forward call leaves the target with forward false and backward true, so the target's
		// FixedUpdate moves it toward the end while nobody stands on it.
		if (callForward) {
			target.pressureForward = false;
			target.gameObject.GetComponent<Moving>().moveTowardsEnd = true;

			previousOtherPressure = target.pressureBackward;
			target.pressureBackward = true;
		} else {
			target.pressureBackward = false;
			target.gameObject.GetComponent<Moving>().moveTowardsEnd = false;

			previousOtherPressure = target.pressureForward;
			target.pressureForward = true;
		}
	}

	protected void DeactivatePlate() {
		activated = false;
		myAnim.SetBool ("Pressed", false);
		if (callForward) {
			target.pressureForward = true;
			target.pressureBackward = previousOtherPressure;
		} else {
			target.pressureBackward = true;
			target.pressureForward = previousOtherPressure;
		}
	}
}
