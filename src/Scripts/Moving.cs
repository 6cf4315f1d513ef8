/*
 * Moves an object back and forth between beginPos and endPos, both given relative to the parent,
 * and only advances while the Respawnable isMoving flag is set. FixedUpdate steps currentTime
 * toward or away from pathTime, reverses at either end and translates the object to a floored
 * point on the path. Components such as PlatformPressure set isMoving and moveTowardsEnd from
 * outside. It can also carry a grounded player by parenting it, animate a rail sprite and play a
 * loop sound that fades with distance.
 */
using UnityEngine;

public class Moving : Respawnable {

    public bool respawn = true;

	// Moving control
	public Vector3 beginPos;
	public Vector3 endPos;
	[HideInInspector]
	public bool moveTowardsEnd;
	public bool startTowardsEnd;
	public float pathTime;

	public float startTime;

	protected float currentTime;

	public bool movePlayer;
	protected bool playerAttached;
	protected Player player;

	public bool flip;

	// Rail (moving platform)
	public SpriteRenderer railRenderer;
	public Sprite[] railSprites;
	protected int railFrame;
	protected bool railFollowX;
	protected Vector2 previousPos;

	public bool ignoreX;
	public bool ignoreY;
	public bool ignoreZ;

	// Cache
	protected float originalScaleX;
	protected Vector3 translateAmount;

	// Moving sound
	public bool loopSound;
	public float loopSoundVolume = 0.3f;
	public float minSoundDistance = 10f;
	public float maxSoundDistance = 40f;
	protected AudioSource myAudio;
	protected bool audioStarted;

	// Use this for initialization
	protected override void Start () {
		if (flip) {
			originalScaleX = transform.localScale.x;
		}
		beginPos = beginPos + transform.parent.position;
		endPos = endPos + transform.parent.position;
		if (railRenderer != null) {
			railFollowX = railRenderer.size.x > railRenderer.size.y;
		}

		if (loopSound) {
			myAudio = GetComponent<AudioSource> ();
		}

		base.Start ();
	}

	private void OnCollisionEnter2D(Collision2D collision) {
		// Entering contact reuses the grounded check, so a landing player is attached on the first
		// frame of contact.
		OnCollisionStay2D (collision);
	}

	private void OnCollisionStay2D(Collision2D collision) {
        if (movePlayer && !playerAttached && collision.gameObject.CompareTag("Player") &&
            collision.gameObject.GetComponent<PlayerControl>().CheckGroundedOn(GetComponent<Collider2D>())) {
            collision.transform.SetParent (this.transform, true);
			playerAttached = true;
			player = collision.gameObject.GetComponent<Player> ();
		}
	}

	private void OnCollisionExit2D(Collision2D collision) {
		if (movePlayer && playerAttached && collision.gameObject.CompareTag("Player")) {
			collision.transform.SetParent (null, true);
			playerAttached = false;
		}
	}

	protected override void Update() {
		base.Update ();

		// A dying player is unparented so the platform stops carrying it.
		if (playerAttached && player.isDying) {
			player.transform.SetParent (null, true);
			playerAttached = false;
		}

		if (loopSound) {
			if (isMoving && !audioStarted) {
				audioStarted = true;
				myAudio.Play ();
			}
			if (!isMoving && audioStarted) {
				audioStarted = false;
				myAudio.Stop ();
			}

			if (audioStarted) {
				if (Time.timeScale < 0.1f) {
					myAudio.volume = 0f;
				} else {
					// Volume falls linearly from loopSoundVolume at minSoundDistance to zero at
					// maxSoundDistance. With the defaults, a player 25 units away hears 0.3 × 15 /
					// 30 = 0.15.
					myAudio.volume = loopSoundVolume * (
						maxSoundDistance - Mathf.Clamp (
							Vector2.Distance (GameProgress.Instance.player.transform.position, transform.position), 
							minSoundDistance, maxSoundDistance
						)
					) / (maxSoundDistance - minSoundDistance);
				}
			}
		}
	}

	// To make our pixel art look unblurried, we need the pixels to be integers.

	protected Vector3 Integerize(Vector3 pos) {
		pos.x = Mathf.Floor (pos.x);
		pos.y = Mathf.Floor (pos.y);
		return pos;
	}

	protected void UpdateTranslateAmount() {
		// The offset runs from the current position to the floored point on the path. Begin (0,0),
		// end (10,0) and a third of pathTime give (3.33,0), which floors to (3,0).
		translateAmount = Integerize (beginPos + (endPos - beginPos) * (currentTime / pathTime)) - transform.position;

		if (ignoreX) {
			translateAmount.x = 0f;
		}
		if (ignoreY) {
			translateAmount.y = 0f;
		}
		if (ignoreZ) {
			translateAmount.z = 0f;
		}
	}

	protected override void FixedUpdate() {
		base.FixedUpdate ();

		if (isMoving) {
			if (ignoreX && ignoreY && ignoreZ) {
				return;
			}

			currentTime += Time.fixedDeltaTime * (moveTowardsEnd ? 1f : -1f);
			// With pathTime 2, currentTime 1.99 and a 0.02 step, the time reaches 2.01, the
			// direction flips and the time is clamped back to 2.
			if (currentTime <= 0f || currentTime >= pathTime) {
				moveTowardsEnd = !moveTowardsEnd;
				currentTime = Mathf.Clamp (currentTime, 0f, pathTime);
				if (flip) {
					transform.localScale = new Vector3 (
						transform.localScale.x * -1f, transform.localScale.y, transform.localScale.z);
				}
			}

			previousPos = Integerize (transform.position);
			UpdateTranslateAmount ();
			transform.Translate (translateAmount);

			if (railRenderer != null) {
				if (railFollowX) {
					// Adding ten times the sprite count keeps the modulo non-negative for moves of
					// up to that many pixels. With 4 sprites, frame 1 and a 2-pixel move, the
					// result is (1 - 2 + 40) % 4 = 3.
					railFrame = (railFrame 
						- (int)(((Vector2)Integerize (transform.position) - previousPos).x) 
						+ railSprites.Length * 10) % railSprites.Length;
				} else {
					railFrame = (railFrame 
						- (int)(((Vector2)Integerize (transform.position) - previousPos).y) 
						+ railSprites.Length * 10) % railSprites.Length;
				}
				railRenderer.sprite = railSprites [railFrame];
			}
		}
	}

	public override void Respawn(bool forceRespawn = false) {
		base.Respawn (forceRespawn);

		// With respawn off, only a forced respawn snaps the object back to its start time and
		// direction.
		if (respawn || forceRespawn) {
			moveTowardsEnd = startTowardsEnd;
			currentTime = startTime;
			UpdateTranslateAmount ();
			transform.Translate (translateAmount);

			if (flip) {
				transform.localScale = new Vector3 (originalScaleX, transform.localScale.y, transform.localScale.z);
			}
		}
	}
}
