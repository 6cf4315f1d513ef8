/*
 * Decides each physics step whether the attached Moving platform runs and in which direction. The
 * decision depends on whether the player stands on it and on two pressure flags that CallingPlate
 * can change.
 */
using UnityEngine;

[RequireComponent(typeof(Moving))]
public class PlatformPressure : Respawnable {
	public bool pressureForward = true;
	public bool pressureBackward = true;
	protected Moving movingComponent;

	protected bool isPressed = false;

	protected override void Start () {
		base.Start ();
		movingComponent = gameObject.GetComponent<Moving> ();
	}

	void OnCollisionEnter2D(Collision2D collision) {
		// Collision no longer enabled if Player disables them (wall-jumping)
		if (!isPressed && collision.enabled && collision.gameObject.CompareTag ("Player")) {
			if (collision.contacts [0].normal.y == -1f) {
				isPressed = true;
			}
		}
	}

	void OnCollisionExit2D(Collision2D collision) {
		if (isPressed && collision.gameObject.CompareTag ("Player")) {
			isPressed = false;
		}
	}

	protected override void FixedUpdate() {
		base.FixedUpdate ();

		if (isMoving) {
			// A dying player no longer counts as pressing. With exactly one flag set, an unpressed
			// platform heads toward the end only if backward is set, and a pressed one only if
			// forward is set. With both flags set it runs only while pressed; with neither set it
			// always runs.
			isPressed &= !(GameProgress.Instance.player.isDying);

			// Only one of the pressure plates is true, rest on weigh
			if (pressureBackward != pressureForward) {
				movingComponent.isMoving = true;
				if (!isPressed) {
					movingComponent.moveTowardsEnd = pressureBackward;
				} else {
					movingComponent.moveTowardsEnd = pressureForward;
				}
			} else {
				// No constraints
				if (pressureForward) {
					movingComponent.isMoving = isPressed;
				} else {
					movingComponent.isMoving = true;
				}
			}
		} else {
			movingComponent.isMoving = false;
		}
	}
}
