/*
 * Moves and resizes a target object when the player touches the plate or a bullet enters its
 * trigger, and records the pressed state through GameProgress so it can be saved and restored.
 * ActivatePlate plays feedback, shrinks the plate's own box collider and starts TransitionTarget.
 * TransitionTarget interpolates the target's sprite size and position over transitionTime, after
 * waiting initialWaitTime. ResetPlate returns only the plate to unpressed and leaves the target
 * where it is. Load applies the final state directly, without the transition.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class PressurePlate : MonoBehaviour {
	// Target control
	public GameObject target;
	public Vector2 newSize;
	public Vector3 newPos;
	public bool useLocalPosition;

	// Whether to handle collider activation on transition, and whether it should activate or deactivate
	public bool handleCollider;
	public bool colliderMustBeEnabled = false;
	public bool activateCollider = true;

	// How the target changes when plate is pressed
	public bool ignorePosition;
	public float transitionTime;

	// For pressurePlates that appear only after an event
	public bool dynamicStart;

	// Player / serialization control
	[HideInInspector]
	public bool activated;
	public bool serialize = true;
	public int plateId = -1;
	public bool lockedId = false;

	// Pressure plates can be triggered at the start (eg. forest boss controlling boss bridge)
	public float initialWaitTime = 0.2f;

	public GameObject mapShortcutHide;

	// Sounds
	public AudioClip pressSound;
	public AudioSource wallMoveSoundSource;

	// Animations
	public bool triggerPressAnimation = true;
	protected Animator anim;

	// Original state
	protected Vector2 originalSize;
	protected Vector3 originalPos;

	// Starting activation
	void Start() {
		if (!useLocalPosition) {
			// newPos is authored relative to the target's parent; in world mode it becomes an
			// absolute position here, once.
			newPos += target.transform.parent.position;
		}
		SetOriginalPos ();

		anim = GetComponent<Animator> ();
		if (wallMoveSoundSource == null) {
			wallMoveSoundSource = GetComponent<AudioSource> ();
		}

		if (serialize) {
			GameProgress.Instance.RegisterPressurePlate (this);
		}
	}

	void OnCollisionEnter2D(Collision2D collision) {
		// Collision no longer enabled if Player disables them (wall-jumping)
		if (!activated && collision.enabled && collision.gameObject.CompareTag ("Player")) {
			ActivatePlate ();
		}
	}

	void OnTriggerEnter2D(Collider2D collision) {
		if (!activated && collision.gameObject.CompareTag ("Bullet")) {
			// With colliderMustBeEnabled set, a bullet presses the plate only while this object's
			// own Collider2D is enabled.
			if (!colliderMustBeEnabled || GetComponent<Collider2D> ().enabled) {
				ActivatePlate ();
			}
		}
	}

	protected void ActivatePlate() {
		activated = true;
		if (dynamicStart) {
			// The target's start size and position are captured at press time here, replacing the
			// values taken in Start.
			SetOriginalPos ();
		}
		if (triggerPressAnimation) {
			// AlwaysAnimate for one frame lets the Pressed trigger be processed even while the
			// plate is culled; ResetCullingMode switches back to culling on the next frame.
			anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
			StartCoroutine (ResetCullingMode ());
			anim.ResetTrigger ("Reset");
			anim.SetTrigger ("Pressed");
			float originalVol = GetComponent<AudioSource> ().volume;
			// PlayOneShot's scale multiplies the source volume, so 1/volume plays the press at
			// full level: a source at 0.5 gets a scale of 2. A zero volume falls back to a scale
			// of 1.
			GetComponent<AudioSource> ().PlayOneShot (pressSound, originalVol > 0 ? 1 / originalVol : 1);
		}

		if (mapShortcutHide != null) {
			mapShortcutHide.SetActive (false);
		}
		if (GetComponent<BoxCollider2D> () != null) {
			// The pressed plate gets a smaller, lower collider. ResetPlate restores the 12 by 2
			// box, and Load repeats these pressed values.
			GetComponent<BoxCollider2D> ().size = new Vector2 (10, 1);
			GetComponent<BoxCollider2D> ().offset = new Vector2 (0, 0.5f);
		}
		GameProgress.Instance.ActivatePressurePlate (this, serialize);

		StartCoroutine (DoVibrate());
		StartCoroutine (TransitionTarget ());
	}

	protected IEnumerator DoVibrate() {
		yield return new WaitForSeconds (initialWaitTime);
		if (!ignorePosition && originalPos.x != newPos.x || originalSize.x != newSize.x) {
			CameraFollow.Shake (CameraFollow.ScreenShake.Horizontal, transitionTime);
		} else {
			CameraFollow.Shake (CameraFollow.ScreenShake.Vertical, transitionTime);
		}
		VibrationManager.Vibrate (true, transitionTime);
	}

	protected IEnumerator ResetCullingMode() {
		yield return null;
		anim.cullingMode = AnimatorCullingMode.CullCompletely;
	}

	protected IEnumerator TransitionTarget() {
		float remainingTime = transitionTime;
		SpriteRenderer sprite = target.GetComponent<SpriteRenderer> ();

		if (initialWaitTime > 0) {
			yield return new WaitForSeconds (initialWaitTime);
		}

		if (remainingTime > 0) {
			wallMoveSoundSource.Play ();
		}

		if (handleCollider && target.GetComponent<Collider2D>() != null) {
			target.GetComponent<Collider2D> ().enabled = activateCollider;
		}

		while (remainingTime > 0) {
			remainingTime -= Time.deltaTime;
			// The fraction done is 1 - remaining/transitionTime. With transitionTime 2 and 1.5
			// seconds left, the size is a quarter of the way to newSize.
			sprite.size = originalSize + (newSize - originalSize) * (1f - remainingTime / transitionTime);
			if (!ignorePosition) {
				if (useLocalPosition) {
					// Local mode moves by this frame's share of the total offset, while world mode
					// sets an absolute position through the Rigidbody2D each frame.
					target.transform.Translate((newPos - originalPos) * (Time.deltaTime / transitionTime));
				} else {
					target.GetComponent<Rigidbody2D>().MovePosition(originalPos + (newPos - originalPos) * (1f - remainingTime / transitionTime));
				}
			}
			yield return null;
		}
		// Time.deltaTime steps can overshoot the end, so the final size and position are set
		// exactly here. With transitionTime 0 the loop and the move sound are skipped, and only
		// these assignments run.
		sprite.size = newSize;

		if (!ignorePosition) {
			if (useLocalPosition) { 
				target.transform.localPosition = newPos;
			} else {
				target.transform.position = newPos;
			}
		}

		// Sound fadeout.
		float originalVol = wallMoveSoundSource.volume;
		wallMoveSoundSource.volume = originalVol / 1.5f;
		yield return new WaitForSeconds (0.15f);
		wallMoveSoundSource.volume = originalVol / 3f;
		yield return new WaitForSeconds (0.15f);
		wallMoveSoundSource.Stop ();
		wallMoveSoundSource.volume = originalVol;
	}

	private void SetOriginalPos() {
		originalSize = target.GetComponent<SpriteRenderer> ().size;
		if (useLocalPosition) { 
			originalPos = target.transform.localPosition;
		} else {
			originalPos = target.transform.position;
		}
	}

	public void ResetPlate() {
		activated = false;
		if (triggerPressAnimation && anim != null) {
			anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
			StartCoroutine (ResetCullingMode ());
			anim.ResetTrigger ("Pressed");
			anim.SetTrigger ("Reset");
		}

		if (GetComponent<BoxCollider2D> () != null) {
			GetComponent<BoxCollider2D> ().size = new Vector2 (12, 2);
			GetComponent<BoxCollider2D> ().offset = new Vector2 (0, 1f);
		}
	}

	#region Editor Helpers

	private void OnValidate() {
		GenerateId ();
	}

	private void Reset() {
		GenerateId ();
	}

	private void GenerateId() {
		if (lockedId) {
			return;
		}
		// Clearing its own id first keeps it from blocking itself. The search then takes the
		// smallest non-negative id that no other loaded plate uses: with 0, 1 and 3 taken it
		// assigns 2. lockedId keeps a chosen id from being regenerated on each validation.
		plateId = -1;
		PressurePlate[] plates = GameObject.FindObjectsOfType<PressurePlate> ();

		int id = 0;
		while (plateId == -1) {
			bool viableId = true;
			foreach (PressurePlate plate in plates) {
				if (id == plate.plateId) {
					viableId = false;
					break;
				}
			}
			if (viableId) {
				plateId = id;
				break;
			}
			id++;
		}
	}

	#endregion

	#region Serialization

	public void Save(BinaryWriter writer) {
		writer.Write (plateId);
		// The id is written before the flag, but Load reads only the flag, so the caller must read
		// the id first.
		writer.Write (activated);
	}

	public void Load(BinaryReader reader) {
		activated = reader.ReadBoolean ();
		if (activated) {
			if (triggerPressAnimation) {
				anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
				StartCoroutine (ResetCullingMode ());
				anim.SetTrigger ("Pressed");
			}

			if (GetComponent<BoxCollider2D> () != null) {
				GetComponent<BoxCollider2D> ().size = new Vector2 (10, 1);
				GetComponent<BoxCollider2D> ().offset = new Vector2 (0, 0.5f);
			}

			if (mapShortcutHide != null) {
				mapShortcutHide.SetActive (false);
			}
			SpriteRenderer sprite = target.GetComponent<SpriteRenderer> ();
			sprite.size = newSize;
			if (!ignorePosition) {
				if (useLocalPosition) { 
					target.transform.localPosition = newPos;
				} else {
					target.transform.position = newPos;
				}
			}

			GameProgress.Instance.ActivatePressurePlate (this, false);
		}
	}

	#endregion
}
