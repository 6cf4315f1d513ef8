/*
 * Fires its Arrow periodically: after an optional fireDelay it releases the arrow every
 * fireInterval seconds. Half a second before each later shot, a coroutine resets the arrow and
 * slides it out of the wall. Update's currentTime drives both the firing and the slide, which
 * reads it every frame.
 */
using System.Collections;
using UnityEngine;

public class WallArrow : Respawnable {
    // Firing control
	public float fireDelay;
	public float fireInterval = 4f;
	protected float currentTime = 0f;
	protected bool waitingDelay = true;

	public Arrow arrow;

	// Repositioning control
	protected bool repositionArrow = true;
	protected float repositionTime = 0.5f;

	// Overriden to add bullet reference for "independent" arrows
	protected override void Start () {
		base.Start ();
		if (arrow.independent) {
			// Independent arrows get an empty transform under the level, rotated like the wall, as
			// their shooting reference.
			arrow.shootTransform = new GameObject ().transform;
			arrow.shootTransform.parent = myLevel.transform;
			arrow.shootTransform.rotation = transform.rotation;
		}
	}

	protected override void Update() {
		base.Update ();

		if (isMoving) {
			currentTime += Time.deltaTime;

			// Manage transition between initial and subsequent firings
			if (waitingDelay) {
				waitingDelay = currentTime < fireDelay;
				// Once the delay passes, currentTime jumps to fireInterval so the first shot fires
				// in that same frame. With fireDelay 1.5 the first shot comes at 1.5 seconds, not
				// 5.5.
				currentTime = waitingDelay ? currentTime : fireInterval;
			}

			if (!waitingDelay) {
				// Start animation for repositioning arrow
				if (repositionArrow && currentTime >= fireInterval - repositionTime) {
					StartCoroutine (AnimateRepositionArrow ());
					repositionArrow = false;
				}

				// Firing arrow
				if (currentTime >= fireInterval) {
					// Resume firing arrow
					arrow.isMoving = true;
					if (arrow.independent) {
						arrow.currentDetachTime = arrow.detachTime;
					}
					currentTime = 0f;
					repositionArrow = true;
				}
			}
		}
	}

	// Animate repositioning of the arrow
	protected IEnumerator AnimateRepositionArrow() {
		ResetArrow ();

		// Turn off colliders while it's inside
		arrow.gameObject.GetComponent<Collider2D> ().enabled = false;
		// Stop arrow's update
		arrow.isMoving = false;

		Vector3 newPos = new Vector3 (-1f, 0f, 5f);
		arrow.transform.localPosition = newPos;
		// With fireInterval 4 and repositionTime 0.5, the slide runs from 3.5 to 3.65 seconds and
		// takes x from -1 to -4.
		float totalTime = fireInterval - repositionTime * 0.7f;
		float startTime = fireInterval - repositionTime;

		// Slide arrow out of its hole
		while (currentTime < totalTime) {
			newPos.x = Mathf.Lerp (-1f, -4f, (currentTime - startTime) / (totalTime - startTime));
			arrow.transform.localPosition = newPos;
			yield return null;
		}
		arrow.transform.localPosition = new Vector3 (-4f, 0f, 5f);
		arrow.gameObject.GetComponent<Collider2D> ().enabled = true;
	}

	public override void Respawn(bool forceRespawn = false) {
		base.Respawn (forceRespawn);

		arrow.isMoving = false;
		waitingDelay = fireDelay > 0f;
		// No reposition runs before the first shot; it is armed again after each shot.
		repositionArrow = false;
		// Without a delay, currentTime starts at fireInterval so the first update fires.
		currentTime = waitingDelay ? 0f : fireInterval;
		StopAllCoroutines ();
		ResetArrow ();
	}

	protected void ResetArrow() {
		arrow.transform.localPosition = new Vector3 (-4f, 0f, 5f);
		arrow.gameObject.GetComponent<Collider2D> ().enabled = true;
		arrow.gameObject.GetComponent<SpriteRenderer> ().enabled = true;
		arrow.hit = false;

		if (arrow.independent) {
			arrow.transform.parent = this.transform;
			arrow.currentDetachTime = 0f;
		}
	}
}
