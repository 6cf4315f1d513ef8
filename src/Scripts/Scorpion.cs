/*
 * A Damager that, on death, halts every Moving component on its object, optionally flips its
 * sprite upside down and slides by dieOffsetY over dieOffsetTime. Respawn unflips the sprite.
 */
using UnityEngine;
using System.Collections;

public class Scorpion : Damager {
	public float dieOffsetY;
	public float dieOffsetTime;
	public bool flipOnDeath;

    public bool useCustomAnimSpeed;
    public float customAnimSpeed = 0.5f;

	protected override void Start () {
		base.Start ();

        if (useCustomAnimSpeed) {
            GetComponent<Animator>().SetFloat("AnimSpeed", customAnimSpeed);
        }
	}

	public override void Die() {
		base.Die ();

		// Stop moving when dead
		Moving[] movings = GetComponents<Moving> ();
		foreach (Moving moving in movings) {
			moving.isMoving = false;
		}

		if (flipOnDeath) {
			GetComponent<SpriteRenderer> ().flipY = true;
		}
		if (dieOffsetY != 0f) {
			StartCoroutine (OffsetOnDeath ());
		}
	}

	public override void Respawn() {
		base.Respawn ();
		if (flipOnDeath) {
			GetComponent<SpriteRenderer> ().flipY = false;
		}
	}

	protected IEnumerator OffsetOnDeath() {
		Vector3 startPos = transform.localPosition;
		Vector3 endPos = startPos + new Vector3 (0, dieOffsetY, 0);
		float currentTime = 0;
		while (currentTime <= dieOffsetTime) {
			yield return null;
			currentTime += Time.deltaTime;
			// Clamping the fraction stops the last frame, which can overshoot dieOffsetTime, from
			// moving the object past endPos.
			transform.localPosition = Vector3.Lerp (startPos, endPos, Mathf.Clamp01 (currentTime / dieOffsetTime));
		}
	}
}
