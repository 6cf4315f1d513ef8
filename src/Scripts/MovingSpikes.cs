/*
 * Toggles spikes on and off in a timeOn/timeOff cycle while isMoving is set. Each toggle drives
 * the animator's Active flag and, when the source is audible, replays a sound from a fixed offset.
 */
using UnityEngine;

public class MovingSpikes : Respawnable {
	// Control for when spikes are on or off
	public bool startOn = true;
	public float timeOn = 3f;
	public float timeOff = 3f;

	public float startTime;

	protected bool isOn;
	protected float currentTime;

	// Cache
	protected Animator myAnim;
	protected AudioSource myAudio;

	// Use this for initialization
	protected override void Start () {
		myAnim = GetComponent<Animator> ();
		myAudio = GetComponent<AudioSource> ();
		base.Start ();
	}

	protected override void Update () {
		base.Update ();

		if (isMoving) {
			currentTime += Time.deltaTime;
			if (currentTime >= (isOn ? timeOn : timeOff)) {
				// Subtracting the period keeps the overshoot: with timeOn 3, a time of 3.02
				// switches the spikes off and carries 0.02 into the off phase.
				currentTime = currentTime - (isOn ? timeOn : timeOff);
				isOn = !isOn;

				myAnim.SetBool ("Active", isOn);
				if (myAudio.volume > 0f) {
					myAudio.time = isOn ? 0.9f : 0.8f;
					myAudio.Play ();
				}
			}
		}
	}

	public override void Respawn(bool forceRespawn = false) {
		base.Respawn (forceRespawn);

		currentTime = startTime;
		isOn = startOn;
		myAnim.SetBool ("Active", isOn);
		myAnim.SetTrigger (startOn ? "StartOn" : "StartOff");
		// Advancing the animator by half a second shows the start state at once.
		myAnim.Update (0.5f);

		if (!isOn) {
			GetComponent<SpriteRenderer> ().sprite = null;
		}
	}
}
