/*
 * Makes a platform crumble when the player lands on it and restores it through Respawn, either
 * from the Respawnable base or after respawnTime seconds. The collision handler starts the
 * animation and a delayed, fading sound. If respawnTime is positive it also starts a timed respawn
 * and keeps that coroutine's handle, so Respawn can cancel it.
 */
using UnityEngine;
using System.Collections;

public class PlatformCrumbling : Respawnable {
	// Crumble
	public float respawnTime = -1f;

	// Cache
	protected Animator anim;
	protected bool isCrumbling;
	protected Coroutine lastAutoRespawn;

	protected override void Start () {
		anim = gameObject.GetComponent<Animator> ();

		isCrumbling = false;
		base.Start ();
	}

	void OnCollisionEnter2D(Collision2D collision) {
		if (!isCrumbling && collision.enabled && collision.gameObject.CompareTag ("Player")) {
			// Only a first contact whose normal has a y of exactly -1 counts; other touches leave
			// the platform intact.
			if (collision.contacts [0].normal.y == -1f) {
				isCrumbling = true;
				anim.SetTrigger ("Crumble");
				StartCoroutine (PlaySound());
				if (respawnTime > 0f) {
					lastAutoRespawn = StartCoroutine (AutoRespawn ());
				}
			}
		}
	}

	protected IEnumerator DoVibrate() {
		yield return new WaitForSeconds (0.05f);
		VibrationManager.Vibrate (true, 0.02f);
	}

	protected IEnumerator PlaySound() {
		yield return new WaitForSeconds (0.15f);
		AudioSource audio = GetComponent<AudioSource> ();
		audio.volume = 0.4f;
		audio.Play ();
		StartCoroutine (DoVibrate ());

		while (audio.volume > 0f) {
			yield return null;
			// The volume fades at 0.5 per second, so starting from 0.4 the sound lasts 0.8
			// seconds.
			audio.volume -= Time.deltaTime * 0.5f;
		}
	}

	protected IEnumerator AutoRespawn() {
		yield return new WaitForSeconds (respawnTime);
		Respawn ();
	}

	// respawnTime, if exists, will automatically queue a future respawn.
	// Manually resetting the platform will stop the queued respawn before restarting the animation.
	public override void Respawn(bool forceRespawn = false) {
		base.Respawn (forceRespawn);

		if (lastAutoRespawn != null) {
			StopCoroutine (lastAutoRespawn);
			lastAutoRespawn = null;
		}

		isCrumbling = false;
		anim.ResetTrigger ("Crumble");
		anim.ResetTrigger ("Respawn");
		anim.SetTrigger ("Respawn");
	}
}
