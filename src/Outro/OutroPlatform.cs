/*
 * Reacts to the player landing on this platform by starting its dust emitters and sound. While the
 * player stays on it, each contact frame adds a light vibration and a vertical camera shake; when
 * the player leaves, the dust and sound stop.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class OutroPlatform : MonoBehaviour {
	public ParticleSystem[] dustEmitters;
	
	protected bool isPressed;
	
	void OnCollisionEnter2D (Collision2D collision) {
		if (collision.enabled) {
			if (collision.gameObject.CompareTag ("Player")) {
				// Only a first contact whose normal has y exactly -1 starts the effect; angled
				// contacts are ignored.
				if (collision.contacts[0].normal.y == -1f) {
					isPressed = true;
					foreach (ParticleSystem emitter in dustEmitters) {
						emitter.Play ();
					}
					GetComponent<AudioSource> ().Play ();
				}
			}
		}
	}

	void OnCollisionStay2D (Collision2D collision) {
		if (isPressed) {
			if (collision.gameObject.CompareTag ("Player")) {
				VibrationManager.VibrateSuperLow (0.03f);
				CameraFollow.Shake (CameraFollow.ScreenShake.Vertical, 0.05f);
			}
		}
	}

	void OnCollisionExit2D (Collision2D collision) {
		if (isPressed) {
			if (collision.gameObject.CompareTag ("Player")) {
				isPressed = false;
				foreach (ParticleSystem emitter in dustEmitters) {
					emitter.Stop (true, ParticleSystemStopBehavior.StopEmitting);
				}
				GetComponent<AudioSource> ().Stop ();
			}
		}
	}
}
