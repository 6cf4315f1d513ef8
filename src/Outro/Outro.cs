/*
 * Runs the end sequence when the player enters this trigger. It freezes game time, saves progress
 * to both save slots and hides the level. It then switches the music to the forced Outro and
 * Credits tags and steps through outro text, credits and a stats screen on button releases. On the
 * stats screen the player chooses exit or restart with horizontal input, after which the time
 * scale is restored and the Game scene reloads.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class Outro : MonoBehaviour {
	public CameraFollow playerCamera;
	public GameObject outroCanvas;
	public GameObject outroText;
	public GameObject creditsText;
	public GameObject statsScreen;
	public CustomButton restartButton;
	public CustomButton exitButton;

	public AudioClip buttonSelectSound;
	public AudioClip buttonPressSound;

	public AudioClip outroSound;
	public AudioClip creditsSound;
	public AudioClip whiteSound;

	public GameObject whiteFade;
	public Material whiteFadeMat;

	protected bool showingOutro;
	protected CustomButton selectedButton;

	protected float lastButtonChangeTime;
	public float buttonChangeDelay = 0.3f;

	void OnTriggerEnter2D (Collider2D collision) {
		if (collision.enabled) {
			if (collision.CompareTag ("Player")) {
				showingOutro = true;

				// A tiny non-zero scale rather than zero, because the button loop divides
				// Time.deltaTime by Time.timeScale to get unscaled time.
				Time.timeScale = 0.00001f;
				GUIManager.Instance.blockGui = true;
				GUIManager.guiShown = true;
				GameProgress.Instance.player.GetComponent<Collider2D> ().enabled = false;

				Achievements.Instance.UnlockAchievement (Achievements.AchievementID.FreshAir);

				StartCoroutine (ShowGameOutros ());
			}
		}
	}

	protected IEnumerator ShowGameOutros () {
		// Save progress one more time
		GameProgress.Instance.UpdateBestStats ();
		GameProgress.Instance.SaveProgress (false);
		PlatformSelection.SaveSettings (false);
		// Do it again on a different save slot
		GameProgress.Instance.SaveProgress (true);
		PlatformSelection.SaveSettings (true);

		// Disable the player
		GameProgress.Instance.player.isDying = true;

		// Hide the camera on the level (the outro section is still on frame though)
		playerCamera.transitionStarted = true;
		playerCamera.transform.position = new Vector3 (0f, 1500f, 0f);

		// Enable the black bars and Demo end image
		outroCanvas.SetActive (true);
		outroText.SetActive (true);
		statsScreen.SetActive (false);

		if (GameProgress.Instance.player.GetComponent<PlayerControl> ().UpdateGrounded ()) {
			// The outro sound plays only if the player is on the ground when the sequence starts.
			GetComponent<AudioSource> ().PlayOneShot (outroSound);
		}

		// Setting currentTags before ForceFadeOutSong makes the music restart on the Outro loop.
		MusicManager.Instance.currentTags = new MusicManager.MusicTag[] { MusicManager.MusicTag.Outro };
		MusicManager.Instance.ForceFadeOutSong ();

		// Waits one real-time second before reading input; after that, only a release of Submit,
		// Cancel or Fire1 advances.
		yield return new WaitForSecondsRealtime (1);

		while (!Input.GetButtonUp ("Submit") && !Input.GetButtonUp ("Cancel") && !Input.GetButtonUp ("Fire1")) {
			yield return null;
		}

		GetComponent<AudioSource> ().PlayOneShot (creditsSound);
		MusicManager.Instance.currentTags = new MusicManager.MusicTag[] { MusicManager.MusicTag.Credits };
		MusicManager.Instance.ForceFadeOutSong ();

		outroText.SetActive (false);
		creditsText.SetActive (true);

		yield return new WaitForSecondsRealtime (1);

		while (!Input.GetButtonUp ("Submit") && !Input.GetButtonUp ("Cancel") && !Input.GetButtonUp ("Fire1")) {
			yield return null;
		}

		statsScreen.SetActive (true);
		// Exit starts highlighted, without the selection sound.
		ChangeSelectedButton (exitButton, false);

		creditsText.SetActive (false);

		bool exitPressed = false;
		bool restartPressed = false;

		// Skip until next frame to avoid mashing buttons
		yield return null;

		// A Submit press shows the pressed state, and the release chooses exit or restart from
		// whichever button is selected.
		while (!exitPressed && !restartPressed) {
			if (Input.GetButtonDown ("Submit")) {
				// Pressed
				selectedButton.SetPressedState ();
				GetComponent<AudioSource> ().PlayOneShot (buttonPressSound);
			}
			if (Input.GetButtonUp ("Submit")) {
				// Restore to default
				selectedButton.SetHighlightedState ();
				exitPressed = selectedButton == exitButton;
				restartPressed = selectedButton == restartButton;
			}

			// Dividing by the near-zero timeScale gives roughly unscaled seconds, and the clamp at
			// buttonChangeDelay + 0.1 (0.4 s by default) stops the timer from growing.
			lastButtonChangeTime = Mathf.Clamp (lastButtonChangeTime + Time.deltaTime / Time.timeScale, 0f, buttonChangeDelay + 0.1f);
			// Only allow new changes after no input for x unscaled seconds (button is not pressed)
			if (lastButtonChangeTime >= buttonChangeDelay && selectedButton.buttonState != CustomButton.State.Pressed) {


				// The dead zone is scaled by timeScale, so at 0.00001 nearly any tilt counts.
				if (Input.GetAxis ("Horizontal") > 0.01f * Time.timeScale) {
					if (selectedButton.navigation.selectOnRight != null) {
						// Zeroing the axes and restarting the timer limits a held direction to one
						// move per buttonChangeDelay.
						Input.ResetInputAxes ();

						selectedButton.SetNormalState ();
						selectedButton = selectedButton.navigation.selectOnRight.gameObject.GetComponent<CustomButton> ();
						selectedButton.SetHighlightedState ();
						GetComponent<AudioSource> ().PlayOneShot (buttonSelectSound);
						lastButtonChangeTime = 0f;
					}
				}
				else if (Input.GetAxis ("Horizontal") < -0.01f * Time.timeScale) {
					if (selectedButton.navigation.selectOnLeft != null) {
						Input.ResetInputAxes ();

						selectedButton.SetNormalState ();
						selectedButton = selectedButton.navigation.selectOnLeft.gameObject.GetComponent<CustomButton> ();
						selectedButton.SetHighlightedState ();
						GetComponent<AudioSource> ().PlayOneShot (buttonSelectSound);
						lastButtonChangeTime = 0f;
					}
				}
			}
			yield return null;
		}

		if (exitPressed) {
			// Resets the mixer's SfxPitch parameter to 1 before the white-out sound plays.
			GUIManager.Instance.audioMixer.SetFloat ("SfxPitch", 1.0f);
			GetComponent<AudioSource> ().PlayOneShot (whiteSound);
			MusicManager.Instance.FadeOutMusic ();

			PlatformSelection.showSelection = true;
			PlatformSelection.straightToSelection = true;
			whiteFade.SetActive (true);
			// Waits until the white fade is fully opaque before the scene reloads.
			yield return StartCoroutine (FadeWhite ());
		}
		else {
			// We have pressed restart
			GameProgress.Instance.ResetProgress ();
			yield return null;
		}

		// Restored on both exit and restart, before the Game scene loads.
		Time.timeScale = 1f;
		GUIManager.guiShown = false;
		SceneManager.LoadScene ("Game", LoadSceneMode.Single);
	}

	protected IEnumerator CallSelectedButton () {
		// Wait a frame so the visuals change before processing the request
		yield return null;
		if (selectedButton.action != null) {
			selectedButton.action ();
		}
	}

	/// <summary>
	/// Raises the fade material's alpha from 0 to 1 in unscaled time; with fadeSpeed 1 this takes
	/// one second.
	/// </summary>
	protected IEnumerator FadeWhite () {
		float fadeSpeed = 1;
		float currentWhiteAlpha = 0f;
		while (currentWhiteAlpha < 1f) {
			currentWhiteAlpha = Mathf.Clamp (currentWhiteAlpha + Time.unscaledDeltaTime * fadeSpeed, 0f, 1f);
			whiteFadeMat.SetColor ("_Color", new Color (1f, 1f, 1f, currentWhiteAlpha));

			yield return null;
		}
	}

	/// <summary>
	/// Returns the previous button to normal, highlights the new one and restarts the navigation
	/// delay.
	/// </summary>
	protected void ChangeSelectedButton (CustomButton newButton, bool playSound = true) {
		if (selectedButton != null) {
			selectedButton.SetNormalState ();
		}
		selectedButton = newButton;
		selectedButton.SetHighlightedState ();
		lastButtonChangeTime = 0f;

		if (playSound) {
			GetComponent<AudioSource> ().PlayOneShot (buttonSelectSound);
		}
	}
}
