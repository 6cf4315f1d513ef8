using UnityEngine;
using System.Collections;

public class PlatformOnOff : Respawnable {
    public bool startOn = true;
	public float timeOn;
	public float timeOff;
	public float flickerTime = 0.1f;

	// Note: we need both sprites in this script, because we also disable the collider.
	// Different animations are required to flicker the platform's state before changing collider status.
	public Sprite onSprite;
	public Sprite offSprite;

	protected bool isOn = true;
	protected float currentTime;
	protected bool isFlickering;

	public float startTime;

	// Cache
	protected SpriteRenderer mySprite;
	protected Collider2D myCollider;

	protected override void Start() {
		myCollider = GetComponent<Collider2D> ();
		mySprite = GetComponent<SpriteRenderer> ();
        base.Start();
	}

	protected override void Update() {
		base.Update ();

		if (isMoving) {
			currentTime += Time.deltaTime;
			if (!isFlickering) {
				// 4 flickering fields to show full cycle (animation system)
				if (currentTime >= (isOn ? timeOn - (4 * flickerTime) : timeOff)) {
					if (isOn) {
						StartCoroutine (Flicker ());
					} else {
						// Off to on switches instantly; only on to off flickers.
						isOn = !isOn;
						ChangeState ();
					}
				}
			}
		}
	}

	public override void Respawn(bool forceRespawn = false) {
		base.Respawn (forceRespawn);

		// This cancels a running Flicker so that it cannot switch the state after a respawn.
		StopAllCoroutines ();
		isFlickering = false;
		isOn = startOn;
		ChangeState ();
		// ChangeState zeroes currentTime, so startTime must be set after it.
		currentTime = startTime;
	}

	protected void ChangeState() {
		currentTime = 0;
		myCollider.enabled = isOn;
		mySprite.sprite = isOn ? onSprite : offSprite;
	}

	protected IEnumerator Flicker() {
		isFlickering = true;
		for (int i = 0; i < 4; i++) {
			mySprite.sprite = i % 2 == 1 ? onSprite : offSprite;
			// Update keeps advancing currentTime during the flicker, so the last wait covers the
			// rest of timeOn.
			yield return new WaitForSeconds (i < 3 ? flickerTime : timeOn - currentTime);
		}
		isFlickering = false;
		isOn = false;
		ChangeState ();
	}
}
