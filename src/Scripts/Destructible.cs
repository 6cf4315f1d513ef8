/*
 * Breakable scenery. Break plays the break animation, sound and shake, disables the collider and
 * reports to GameProgress. Load reapplies a saved broken state through a separate animator flag
 * and without these effects. Both register the break with GameProgress, passing true from Break
 * and false from Load.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class Destructible : MonoBehaviour {
	public bool isBroken;

	// eg. coconut tree. breaking it will hide the map shortcuts
	public GameObject mapShortcutHide;

	public bool lockedId = false;
	public int destructibleId = -1;

	// cache
	private Animator anim;

	private void Awake() {
		anim = GetComponent<Animator> ();
	}

	private void Start() {
		GameProgress.Instance.RegisterDestructible (this);
	}

	public void Break() {
		anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		// Culling stays off for 2.5 seconds, so the break animation keeps playing even if the
		// object is culled.
		StartCoroutine (ResetCullingModeBreak ());
		anim.SetBool ("Broken", true);
		StartCoroutine (DoVibrate ());
		GetComponent<Collider2D> ().enabled = false;
		GetComponent<AudioSource> ().Play ();

		if (mapShortcutHide != null) {
			mapShortcutHide.SetActive (false);
		}

		GameProgress.Instance.BreakDestructible (this, true);
	}

	protected IEnumerator DoVibrate() {
		yield return new WaitForSeconds (0.12f);
		CameraFollow.Shake (CameraFollow.ScreenShake.Horizontal, 0.8f);
		VibrationManager.Vibrate (true, 0.8f);
	}

	protected IEnumerator ResetCullingModeBreak() {
		yield return new WaitForSeconds (2.5f); 
		anim.cullingMode = AnimatorCullingMode.CullCompletely;
	}

	protected IEnumerator ResetCullingMode() {
		yield return null;
		anim.cullingMode = AnimatorCullingMode.CullCompletely;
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
		// Resetting to -1 first keeps the object's own id from blocking itself. The loop then
		// takes the smallest non-negative id no other loaded Destructible holds, for example 1
		// when 0 and 2 are taken.
		destructibleId = -1;
		Destructible[] destructibles = GameObject.FindObjectsOfType<Destructible> ();

		int id = 0;
		while (destructibleId == -1) {
			bool viableId = true;
			foreach (Destructible destructible in destructibles) {
				if (id == destructible.destructibleId) {
					viableId = false;
					break;
				}
			}
			if (viableId) {
				destructibleId = id;
				break;
			}
			id++;
		}
	}

	#endregion

	#region Serialization

	public void Save(BinaryWriter writer) {
		writer.Write (destructibleId);
		// Load reads only the flag, so the caller must read the id first.
		writer.Write (isBroken);
	}

	public void Load(BinaryReader reader) {
		isBroken = reader.ReadBoolean ();
		if (isBroken) {
			anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
			StartCoroutine (ResetCullingMode ());
			anim.SetBool ("BrokenOnLoad", true);
			GetComponent<Collider2D> ().enabled = false;

			if (mapShortcutHide != null) {
				mapShortcutHide.SetActive (false);
			}

			GameProgress.Instance.BreakDestructible (this, false);
		}
	}
		
	#endregion
}
