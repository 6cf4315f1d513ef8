/*
 * Drives the start-up screen where the player picks one of several simulated platforms, then hands
 * control to the game. Awake and Start prepare a white fade overlay, two music sources and the
 * carousel layout. Update reads input only while no animation, intro or exit dialog blocks it, and
 * coroutines run the fades, the carousel motion, the crossfading music chain and the two
 * press-to-continue intro screens. The flags updatingSelection, playingIntro, goingToGame and
 * exitDialogShown gate input between these coroutines. Settings live in PlayerPrefs and are
 * mirrored to a binary settings.dat, written in a fixed field order that the loader reads back in
 * the same order.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using System.IO;
using Random = UnityEngine.Random;
using UnityEngine.Rendering;
using UnityEngine.Audio;

public class PlatformSelection : MonoBehaviour
{
	/// <summary>
	/// Set in Awake to the most recently awakened component; nothing here clears it.
	/// </summary>
	public static PlatformSelection instance;

	/// <summary>
	/// When false, Start skips the carousel and goes straight to the game intros. It is set false
	/// once a platform is confirmed, and it is static, so it keeps its value for the next instance
	/// that starts.
	/// </summary>
	public static bool showSelection = true;

	/// <summary>
	/// When true, Start shows the carousel at once without the intro text or the splash wait. Start
	/// resets it to false after use, so it applies to one start only.
	/// </summary>
	public static bool straightToSelection;

	public AnimationCurve movementCurve;

	public Text titleText;

	public Image logoImage;

	public Text description;

	public Text introText;

	/// <summary>
	/// Carousel tween rate: one animation lasts 1/speed seconds of scaled time, so 2 gives half a
	/// second.
	/// </summary>
	public float speed = 1.0f;

	/// <summary>
	/// Index shared by selectionImages, selectionBorders, descriptionTexts and platforms, so it
	/// must be valid in all four.
	/// </summary>
	public int selectedIndex = 0;

	public GameObject[] selectionImages;

	public SpriteRenderer[] selectionBorders;

	public GameObject platformsContainer;

	public GameObject gameContainer;

	public SimulatedPlatform simulationMgr;

	public SimulatedPlatform.VirtualPlatform[] platforms;

	public Image whiteFade;

	/// <summary>
	/// Alpha and volume change per second for FadeWhite and FadeMusic; it must be positive for
	/// those loops to end.
	/// </summary>
	public float fadeSpeed;

	public Camera selectionCamera;

	public AudioSource selectionMusic;

	public AudioClip[] selectionMusicClips;

	/// <summary>
	/// Indices into selectionMusicClips, played in this order and wrapping round; it needs at least
	/// one entry.
	/// </summary>
	public int[] selectionMusicOrder;

	public AudioSource changeSelectionSound;

	public AudioSource playSelectionSound;

	public AudioClip[] changeSelectionClips;

	public string[] descriptionTexts;

	public GameObject playContainer;

	public bool isDemo;

	public Text notAvailableText;

	public GameObject[] demoObjects;

	/// <summary>
	/// In a demo build, only platforms in this list can be started; the others show
	/// notAvailableText instead of the play prompt.
	/// </summary>
	public List<SimulatedPlatform.VirtualPlatform> demoPlatforms;

	public int demoStartIndex;

	public AudioMixer audioMixer;

	[Header("Intros")]
	public GameObject introCanvas;

	public GameObject introLogo;

	public GameObject introGameText;

	public GameObject continueText;

	public GameObject gameCamera;

	public GameObject musicManager;

	public AudioClip logoSoundLight;

	public AudioClip logoSoundHeavy;

	public AudioClip introTextSound;

	public AudioClip continueTextSound;

	[Header("Exit Game")]
	public GameObject exitDialog;

	public GameObject exitYesArrows;

	public GameObject exitNoArrows;

	public AudioClip exitDialogMoveSound;

	public AudioClip exitDialogPressSound;

	/// <summary>
	/// Two sources that take turns so one track can crossfade into the next; activeMusicAudioSource
	/// (0 or 1) marks the one currently leading.
	/// </summary>
	protected AudioSource[] musicAudioSources;

	protected bool selectionMusicPlaying = true;

	protected int currentMusicIndex;

	protected int activeMusicAudioSource;

	protected bool playingIntro = true;

	/// <summary>
	/// True while a carousel animation or the move to the game runs; Update ignores carousel input
	/// while it is set.
	/// </summary>
	protected bool updatingSelection;

	/// <summary>
	/// Per-image start and target values for the carousel tween, filled by UpdateSelection and read
	/// by AnimateSelection; Start sizes all six arrays to selectionImages.
	/// </summary>
	protected float[] finalPos;

	protected float[] startPos;

	protected Vector2[] finalBorderSize;

	protected Vector2[] startBorderSize;

	protected Vector3[] finalImageScale;

	protected Vector3[] startImageScale;

	protected Material whiteFadeMat;

	protected float currentWhiteAlpha;

	protected bool skipIntro;

	protected bool canSkipIntro;

	protected bool exitDialogShown;

	protected bool goingToGame;

	protected bool exitYesSelected;

	/// <summary>
	/// Save throttle: SaveSettings marks settings dirty, CheckDelayedSettingsSave writes once
	/// saveSettingsWaitTime has counted down, and each write restarts the wait at
	/// timeBetweenSettingsSaves seconds.
	/// </summary>
	public static bool saveSettingsDirty;

	public static float saveSettingsWaitTime;

	public const float timeBetweenSettingsSaves = 30f;

	/// <summary>
	/// Height used for the last scale pass; Update compares it with Screen.height to detect a
	/// resolution change.
	/// </summary>
	protected int lastScreenHeight;

	protected Vector3 titleOriginalPos;

	private void Awake()
	{
		instance = this;
		Application.targetFrameRate = 60;
		GameProgress.isDemo = isDemo;
		gameContainer.SetActive(false);
		whiteFade.gameObject.SetActive(true);
		whiteFadeMat = whiteFade.material;
		// Starts fully opaque white, so the first frames stay hidden until Start fades the overlay
		// out.
		whiteFadeMat.SetColor("_Color", new Color(1f, 1f, 1f, 1f));
		playingIntro = true;
		playContainer.GetComponent<Animator>().SetBool("Show", false);
		// The demo notice is active but fully transparent; AnimateSelection raises its alpha only
		// when the chosen platform is not in demoPlatforms.
		notAvailableText.gameObject.SetActive(isDemo);
		Color color = notAvailableText.color;
		color.a = 0f;
		notAvailableText.color = color;
		foreach (GameObject demoObject in demoObjects)
		{
			demoObject.SetActive(isDemo);
		}
		musicAudioSources = new AudioSource[2];
		musicAudioSources[0] = selectionMusic;
		// The second music source is added at runtime on the same object and routed to the same
		// mixer group, so both tracks pass through the same volume control.
		musicAudioSources[1] = selectionMusic.gameObject.AddComponent<AudioSource>();
		musicAudioSources[1].playOnAwake = false;
		musicAudioSources[1].loop = true;
		musicAudioSources[1].outputAudioMixerGroup = musicAudioSources[0].outputAudioMixerGroup;
	}

	private IEnumerator Start()
	{
		// Loading first lets the SelectedPlatform read below come from settings.dat.
		LoadSettings();
		StartCoroutine(CheckDelayedSettingsSave());
		Cursor.visible = false;
		GameProgress.isDemo = isDemo;
		// A demo opened fresh starts on demoStartIndex; every other case restores the last saved
		// choice.
		if (isDemo && !straightToSelection && showSelection)
		{
			selectedIndex = demoStartIndex;
		}
		else
		{
			selectedIndex = PlayerPrefs.GetInt("SelectedPlatform", 0);
		}
		// Coming back after a platform was chosen: skip the carousel and go straight to the
		// intros. updatingSelection stays true, so Update ignores carousel input.
		if (!showSelection)
		{
			updatingSelection = true;
			HideSelectionShowGame();
			whiteFade.gameObject.SetActive(false);
			yield return new WaitForSecondsRealtime(1f);
			yield return StartCoroutine(ShowGameIntros());
			yield break;
		}
		titleOriginalPos = titleText.rectTransform.position;
		// Runs after titleOriginalPos is captured, because it offsets the title from that
		// position.
		UpdateScaleOnResolutionChange();
		finalPos = new float[selectionImages.Length];
		startPos = new float[selectionImages.Length];
		finalBorderSize = new Vector2[selectionImages.Length];
		startBorderSize = new Vector2[selectionImages.Length];
		finalImageScale = new Vector3[selectionImages.Length];
		startImageScale = new Vector3[selectionImages.Length];
		UpdateSelection(animate: false);
		introText.gameObject.SetActive(!straightToSelection);
		titleText.gameObject.SetActive(straightToSelection);
		logoImage.gameObject.SetActive(straightToSelection);
		description.gameObject.SetActive(straightToSelection);
		platformsContainer.SetActive(straightToSelection);
		currentMusicIndex = 0;
		activeMusicAudioSource = 0;
		musicAudioSources[activeMusicAudioSource].clip = selectionMusicClips[selectionMusicOrder[currentMusicIndex]];
		musicAudioSources[activeMusicAudioSource].Play();
		// Both sources start silent; FadeMusic raises only the active one.
		musicAudioSources[0].volume = 0f;
		musicAudioSources[1].volume = 0f;
		StartCoroutine(FadeMusic());
		StartCoroutine(UpdateSelectionMusic());
		yield return new WaitForSecondsRealtime(0.05f);
		yield return StartCoroutine(FadeWhite(0f));
		if (straightToSelection)
		{
			playingIntro = false;
			playContainer.GetComponent<Animator>().SetBool("Show", true);
			straightToSelection = false;
			yield break;
		}
		// splashTime measures how long the engine splash stayed up, so that together with the 0.2
		// s below the intro lasts about 5.9 s in total, whatever the splash took.
		float splashTime = 0f;
		while (!SplashScreen.isFinished)
		{
			splashTime += Time.deltaTime;
			yield return null;
		}
		yield return new WaitForSeconds(0.2f);
		// Skipping is allowed only from here on; Update then runs FadeToSelection and sets
		// skipIntro, so this timer does not start a second run.
		canSkipIntro = true;
		yield return new WaitForSeconds(5.9f - splashTime - 0.2f);
		if (!skipIntro)
		{
			yield return StartCoroutine(FadeToSelection());
		}
	}

	/// <summary>
	/// Integer UI scale from the screen height: any height under 540 gives 1, and 1080 gives
	/// (1080-140)/400+1 = 3. The title moves up 5 units per extra step, and the description anchors
	/// narrow to 0.9/scale of the width, so after scaling it covers about 90% again.
	/// </summary>
	protected void UpdateScaleOnResolutionChange()
	{
		lastScreenHeight = Screen.height;
		int scale = (Screen.height - 140) / 400 + 1;
		Vector3 localScale = new Vector3(scale, scale, 1f);
		titleText.rectTransform.localScale = localScale;
		logoImage.rectTransform.localScale = localScale;
		description.rectTransform.localScale = localScale;
		introText.rectTransform.localScale = localScale;
		titleText.rectTransform.position = titleOriginalPos + new Vector3(0f, 5f * (scale - 1), 0f);
		description.rectTransform.anchorMin = new Vector2(0.5f - 0.45f / scale, description.rectTransform.anchorMin.y);
		description.rectTransform.anchorMax = new Vector2(0.5f + 0.45f / scale, description.rectTransform.anchorMin.y);
	}

	/// <summary>
	/// Swaps the intro text for the carousel behind a full white fade, then fades back and enables
	/// input by clearing playingIntro.
	/// </summary>
	protected IEnumerator FadeToSelection()
	{
		// Cleared first, so a second Submit during the fade cannot start another run.
		canSkipIntro = false;
		yield return StartCoroutine(FadeWhite(1f));
		introText.gameObject.SetActive(false);
		titleText.gameObject.SetActive(true);
		logoImage.gameObject.SetActive(true);
		description.gameObject.SetActive(true);
		platformsContainer.SetActive(true);
		yield return new WaitForSeconds(0.1f);
		yield return StartCoroutine(FadeWhite(0f));
		playingIntro = false;
		playContainer.GetComponent<Animator>().SetBool("Show", true);
	}

	private void Update()
	{
		if (lastScreenHeight != Screen.height)
		{
			UpdateScaleOnResolutionChange();
		}
		if (playingIntro && canSkipIntro && Input.GetButtonUp("Submit") && SplashScreen.isFinished)
		{
			skipIntro = true;
			StartCoroutine(FadeToSelection());
		}
		// Carousel input works only when no animation runs, the intro is over and the exit dialog
		// is closed. Because UpdateSelection sets updatingSelection, a held direction steps once
		// per finished animation.
		if (!updatingSelection && !playingIntro && !exitDialogShown)
		{
			if (Input.GetAxis("Horizontal") < -0.01f)
			{
				// Adding Length before the modulo keeps the index non-negative: with 5 images, 0
				// steps to (0-1+5)%5 = 4.
				selectedIndex = (selectedIndex - 1 + selectionImages.Length) % selectionImages.Length;
				PlayChangeSelectionSound();
				UpdateSelection(animate: true);
			}
			else if (Input.GetAxis("Horizontal") > 0.01f)
			{
				selectedIndex = (selectedIndex + 1) % selectionImages.Length;
				PlayChangeSelectionSound();
				UpdateSelection(animate: true);
			}
			else if (Input.GetButtonUp("Submit"))
			{
				// The choice is stored and a save is queued even when a demo blocks starting that
				// platform.
				PlayerPrefs.SetInt("SelectedPlatform", selectedIndex);
				SaveSettings();
				if (!isDemo || demoPlatforms.Contains(platforms[selectedIndex]))
				{
					playSelectionSound.Play();
					StartCoroutine(AnimatePlaySelection());
					// From now on, a new start of this component goes directly to the game intros.
					showSelection = false;
				}
			}
		}
		// The exit dialog is ignored during the intro and while the move to the game runs.
		if (playingIntro || goingToGame)
		{
			return;
		}
		if (Input.GetButtonUp("Cancel"))
		{
			// Cancel toggles the dialog, and each opening starts with No highlighted.
			exitDialogShown = !exitDialogShown;
			exitDialog.SetActive(exitDialogShown);
			changeSelectionSound.PlayOneShot(exitDialogPressSound);
			if (exitDialogShown)
			{
				exitYesSelected = false;
				exitYesArrows.SetActive(exitYesSelected);
				exitNoArrows.SetActive(!exitYesSelected);
			}
		}
		else if (exitDialogShown)
		{
			// Left selects Yes and right selects No; the sound plays only when the highlight
			// actually moves.
			if (Input.GetAxis("Horizontal") < -0.01f)
			{
				if (!exitYesSelected)
				{
					exitYesSelected = true;
					changeSelectionSound.PlayOneShot(exitDialogMoveSound);
					exitYesArrows.SetActive(exitYesSelected);
					exitNoArrows.SetActive(!exitYesSelected);
				}
			}
			else if (Input.GetAxis("Horizontal") > 0.01f)
			{
				if (exitYesSelected)
				{
					exitYesSelected = false;
					changeSelectionSound.PlayOneShot(exitDialogMoveSound);
					exitYesArrows.SetActive(exitYesSelected);
					exitNoArrows.SetActive(!exitYesSelected);
				}
			}
			else if (Input.GetButtonUp("Submit"))
			{
				if (exitYesSelected)
				{
					Application.Quit();
				}
				else
				{
					exitDialogShown = false;
					exitDialog.SetActive(exitDialogShown);
					changeSelectionSound.PlayOneShot(exitDialogPressSound);
				}
			}
		}
	}

	/// <summary>
	/// Picks a random clip when any exist; with none, the source replays whatever clip it already
	/// has.
	/// </summary>
	protected void PlayChangeSelectionSound()
	{
		if (changeSelectionClips.Length > 0)
		{
			changeSelectionSound.clip = changeSelectionClips[Random.Range(0, changeSelectionClips.Length)];
		}
		changeSelectionSound.Play();
	}

	/// <summary>
	/// Lays out the carousel around selectedIndex: the selected image sits at x 0 with full scale
	/// and a 660x440 border, the others at 0.67 scale with a 450x300 border. With animate false it
	/// applies this at once; with true it only records start and target values and starts
	/// AnimateSelection.
	/// </summary>
	protected void UpdateSelection(bool animate)
	{
		updatingSelection = true;
		for (int i = 0; i < selectionImages.Length; i++)
		{
			if (selectedIndex == i)
			{
				if (!animate)
				{
					selectionImages[i].transform.localScale = new Vector3(1f, 1f, 1f);
					selectionBorders[i].size = new Vector2(660f, 440f);
					selectionImages[i].transform.parent.localPosition = new Vector3(0f, 0f, 9f);
					continue;
				}
				finalPos[i] = 0f;
				startPos[i] = selectionImages[i].transform.parent.localPosition.x;
				finalBorderSize[i] = new Vector2(660f, 440f);
				startBorderSize[i] = selectionBorders[i].size;
				finalImageScale[i] = new Vector3(1f, 1f, 1f);
				startImageScale[i] = selectionImages[i].transform.localScale;
				continue;
			}
			// Signed distance from the selection, wrapped to about -Length/2..Length/2 so the ring
			// stays centred. With 5 images and selection 0, image 4 gives (4+2+5)%5-2 = -1 and
			// image 2 gives (2+2+5)%5-2 = 2.
			int offset = (i - selectedIndex + selectionImages.Length / 2 + selectionImages.Length) % selectionImages.Length - selectionImages.Length / 2;
			if (!animate)
			{
				selectionImages[i].transform.localScale = new Vector3(0.67f, 0.67f, 1f);
				selectionBorders[i].size = new Vector2(450f, 300f);
				// x = 105*sign + 463*offset, so offset 1 lands at 568 and offset -2 at -1031; z 10
				// against the selected image's 9 keeps them at separate depths.
				selectionImages[i].transform.parent.localPosition = new Vector3(105f * Mathf.Sign(offset) + 463f * offset, 0f, 10f);
				continue;
			}
			finalPos[i] = 105f * Mathf.Sign(offset) + 463f * offset;
			startPos[i] = selectionImages[i].transform.parent.localPosition.x;
			finalBorderSize[i] = new Vector2(450f, 300f);
			startBorderSize[i] = selectionBorders[i].size;
			finalImageScale[i] = new Vector3(0.67f, 0.67f, 1f);
			startImageScale[i] = selectionImages[i].transform.localScale;
			// A target on the opposite side from the current position means the image crosses the
			// wrap point, so it starts at its target and jumps there instead of sliding across the
			// centre. An image sitting at 0, the old selection, is exempt.
			if (Mathf.Sign(finalPos[i]) != Mathf.Sign(startPos[i]) && startPos[i] != 0f)
			{
				startPos[i] = finalPos[i];
			}
		}
		if (!animate)
		{
			description.text = descriptionTexts[selectedIndex];
			updatingSelection = false;
		}
		else
		{
			StartCoroutine(AnimateSelection());
		}
	}

	/// <summary>
	/// Tweens every image from its recorded start to its target along movementCurve; currentTime
	/// runs from 0 to 1 at speed per second.
	/// </summary>
	protected IEnumerator AnimateSelection()
	{
		updatingSelection = true;
		float currentTime = 0f;
		float originalHeight = description.rectTransform.rect.height;
		Vector2 descriptionSize = description.rectTransform.sizeDelta;
		bool changedText = false;
		// The play prompt is hidden during the move and shown again at the end only for a platform
		// that can be started.
		playContainer.GetComponent<Animator>().SetBool("Show", false);
		if (isDemo)
		{
			Color color = notAvailableText.color;
			color.a = 0f;
			notAvailableText.color = color;
		}
		while (currentTime < 1f)
		{
			currentTime = Mathf.Clamp01(currentTime + Time.deltaTime * speed);
			float t = movementCurve.Evaluate(currentTime);
			for (int i = 0; i < selectionImages.Length; i++)
			{
				selectionImages[i].transform.localScale = Vector3.Lerp(startImageScale[i], finalImageScale[i], t);
				selectionBorders[i].size = Vector2.Lerp(startBorderSize[i], finalBorderSize[i], t);
				selectionImages[i].transform.parent.localPosition = new Vector3(Mathf.Lerp(startPos[i], finalPos[i], t), 0f, (i != selectedIndex) ? 10 : 9);
			}
			// The description shrinks to nothing over the first 40% of the tween, stays collapsed
			// at -10 while the text is swapped between 40% and 60%, then regrows over the last
			// 40%. At 0.2 and at 0.8 the height is half of originalHeight.
			if (currentTime > 0.4f && currentTime < 0.6f)
			{
				descriptionSize.y = -10f;
				if (!changedText)
				{
					description.text = descriptionTexts[selectedIndex];
					changedText = true;
				}
			}
			else if (currentTime <= 0.5f)
			{
				descriptionSize.y = originalHeight * (0.4f - currentTime) / 0.4f;
			}
			else
			{
				descriptionSize.y = originalHeight * (currentTime - 0.6f) / 0.4f;
			}
			description.rectTransform.sizeDelta = descriptionSize;
			yield return null;
		}
		descriptionSize.y = originalHeight;
		description.rectTransform.sizeDelta = descriptionSize;
		updatingSelection = false;
		// In a demo, a platform outside demoPlatforms gets the notice made opaque instead of the
		// play prompt.
		if (!isDemo || demoPlatforms.Contains(platforms[selectedIndex]))
		{
			playContainer.GetComponent<Animator>().SetBool("Show", true);
			yield break;
		}
		Color color2 = notAvailableText.color;
		color2.a = 1f;
		notAvailableText.color = color2;
	}

	/// <summary>
	/// Moves the overlay alpha toward targetAlpha by fadeSpeed per real second, so it still runs
	/// while timeScale is nearly zero; clamping to the target makes the loop end exactly on it.
	/// </summary>
	protected IEnumerator FadeWhite(float targetAlpha)
	{
		currentWhiteAlpha = whiteFadeMat.GetColor("_Color").a;
		while (currentWhiteAlpha != targetAlpha)
		{
			if (currentWhiteAlpha < targetAlpha)
			{
				currentWhiteAlpha = Mathf.Clamp(currentWhiteAlpha + Time.unscaledDeltaTime * fadeSpeed, 0f, targetAlpha);
			}
			else
			{
				currentWhiteAlpha = Mathf.Clamp(currentWhiteAlpha - Time.unscaledDeltaTime * fadeSpeed, targetAlpha, 1f);
			}
			whiteFadeMat.SetColor("_Color", new Color(1f, 1f, 1f, currentWhiteAlpha));
			yield return null;
		}
	}

	/// <summary>
	/// Fades the music and the screen to white, swaps in the game while the screen is white, fades
	/// back and runs the intros. goingToGame keeps Update away from the exit dialog until the
	/// intros finish.
	/// </summary>
	protected IEnumerator AnimatePlaySelection()
	{
		updatingSelection = true;
		goingToGame = true;
		// Not awaited, so the music fade runs alongside the white fade; clearing
		// selectionMusicPlaying also ends UpdateSelectionMusic.
		StartCoroutine(FadeMusic(fadeIn: false));
		yield return StartCoroutine(FadeWhite(1f));
		yield return new WaitForSeconds(0.1f);
		HideSelectionShowGame();
		yield return StartCoroutine(FadeWhite(0f));
		yield return StartCoroutine(ShowGameIntros());
	}

	/// <summary>
	/// Two screens, each accepting Submit, Cancel or Fire1 only after one real-time second: the
	/// platform logo, then a new-game or continue text chosen by whether any coins were collected.
	/// Real-time waits are needed because HideSelectionShowGame nearly stops timeScale.
	/// </summary>
	protected IEnumerator ShowGameIntros()
	{
		introLogo.SetActive(true);
		// Three platforms get the light logo sound, and all others the heavy one.
		if (platforms[selectedIndex] == SimulatedPlatform.VirtualPlatform.ColorNSBOS || platforms[selectedIndex] == SimulatedPlatform.VirtualPlatform.SomeToyAdvanced || platforms[selectedIndex] == SimulatedPlatform.VirtualPlatform.Emulator)
		{
			changeSelectionSound.PlayOneShot(logoSoundLight);
		}
		else
		{
			changeSelectionSound.PlayOneShot(logoSoundHeavy);
		}
		yield return new WaitForSecondsRealtime(1f);
		while (!(Input.GetButtonUp("Submit") || Input.GetButtonUp("Cancel") || Input.GetButtonUp("Fire1")))
		{
			yield return null;
		}
		introLogo.SetActive(false);
		if (GameProgress.Instance.CoinsCollected <= 0)
		{
			introGameText.SetActive(true);
			changeSelectionSound.PlayOneShot(introTextSound);
		}
		else
		{
			continueText.SetActive(true);
			changeSelectionSound.PlayOneShot(continueTextSound);
		}
		yield return new WaitForSecondsRealtime(1f);
		while (!(Input.GetButtonUp("Submit") || Input.GetButtonUp("Cancel") || Input.GetButtonUp("Fire1")))
		{
			yield return null;
		}
		// Restores normal time, music and GUI, then deactivates this object, which stops its
		// coroutines, including the delayed settings save loop.
		Time.timeScale = 1f;
		musicManager.SetActive(true);
		GUIManager.Instance.blockGui = false;
		GUIManager.guiShown = false;
		introGameText.SetActive(false);
		continueText.SetActive(false);
		introCanvas.SetActive(false);
		gameObject.SetActive(false);
		updatingSelection = false;
		goingToGame = false;
	}

	/// <summary>
	/// Starts the game almost frozen (timeScale 0.00001) behind the intro canvas, passes the chosen
	/// platform to simulationMgr and blocks the game GUI. The selection camera then draws only the
	/// UI layer without clearing colour, over the game view.
	/// </summary>
	private void HideSelectionShowGame()
	{
		Time.timeScale = 0.00001f;
		simulationMgr.selectedPlatform = platforms[selectedIndex];
		gameContainer.SetActive(true);
		titleText.gameObject.SetActive(false);
		logoImage.gameObject.SetActive(false);
		description.gameObject.SetActive(false);
		musicManager.SetActive(false);
		gameCamera.transform.localPosition = new Vector3(0f, 1440f, -10f);
		introCanvas.SetActive(true);
		introLogo.SetActive(false);
		introGameText.SetActive(false);
		GUIManager.Instance.blockGui = true;
		GUIManager.guiShown = true;
		selectionCamera.cullingMask = LayerMask.GetMask("UI");
		selectionCamera.clearFlags = CameraClearFlags.Depth;
	}

	/// <summary>
	/// Fading in raises only the active source until it reaches 1; fading out lowers both sources
	/// to 0. The flag set here tells UpdateSelectionMusic whether to keep chaining tracks.
	/// </summary>
	protected IEnumerator FadeMusic(bool fadeIn = true)
	{
		selectionMusicPlaying = fadeIn;
		while ((fadeIn && musicAudioSources[activeMusicAudioSource].volume < 1f) || (!fadeIn && (musicAudioSources[0].volume > 0f || musicAudioSources[1].volume > 0f)))
		{
			if (fadeIn)
			{
				musicAudioSources[activeMusicAudioSource].volume += Time.deltaTime * fadeSpeed;
			}
			else
			{
				musicAudioSources[0].volume = Mathf.Clamp(musicAudioSources[0].volume - Time.deltaTime * fadeSpeed, 0f, 1f);
				musicAudioSources[1].volume = Mathf.Clamp(musicAudioSources[1].volume - Time.deltaTime * fadeSpeed, 0f, 1f);
			}
			yield return null;
		}
	}

	/// <summary>
	/// When the active clip passes 90% of its length, the other source starts the next clip in
	/// selectionMusicOrder at the same playback time. With a 100 s clip the switch happens at 90 s,
	/// and at 99.95 s both volumes are 0.5. When the new clip's time drops below 90%, as when it
	/// loops back to the start, the volumes settle at 0 and 1.
	/// </summary>
	protected IEnumerator UpdateSelectionMusic()
	{
		while (selectionMusicPlaying)
		{
			if (musicAudioSources[activeMusicAudioSource].time < musicAudioSources[activeMusicAudioSource].clip.length * 0.9f)
			{
				yield return null;
				continue;
			}
			activeMusicAudioSource = (activeMusicAudioSource + 1) % 2;
			currentMusicIndex = (currentMusicIndex + 1) % selectionMusicOrder.Length;
			musicAudioSources[activeMusicAudioSource].clip = selectionMusicClips[selectionMusicOrder[currentMusicIndex]];
			musicAudioSources[activeMusicAudioSource].Play();
			musicAudioSources[activeMusicAudioSource].time = musicAudioSources[(activeMusicAudioSource + 1) % 2].time;
			while (selectionMusicPlaying && musicAudioSources[activeMusicAudioSource].time >= musicAudioSources[activeMusicAudioSource].clip.length * 0.9f)
			{
				musicAudioSources[(activeMusicAudioSource + 1) % 2].volume = (musicAudioSources[activeMusicAudioSource].clip.length - musicAudioSources[activeMusicAudioSource].time) * 10f;
				musicAudioSources[activeMusicAudioSource].volume = 1f - musicAudioSources[(activeMusicAudioSource + 1) % 2].volume;
				yield return null;
			}
			if (selectionMusicPlaying)
			{
				musicAudioSources[(activeMusicAudioSource + 1) % 2].volume = 0f;
				musicAudioSources[activeMusicAudioSource].volume = 1f;
			}
		}
	}

	/// <summary>
	/// Checks once per frame in real time. When the wait has run out and settings are dirty, it
	/// shows the save icon, lets one frame draw it, writes, hides the icon and skips one more
	/// frame. Because the wait starts at 0, the first change is written almost at once, and later
	/// ones at most every 30 s.
	/// </summary>
	protected IEnumerator CheckDelayedSettingsSave()
	{
		bool saveSettingsNow = false;
		while (true)
		{
			if (saveSettingsWaitTime > 0f)
			{
				saveSettingsWaitTime -= Time.unscaledDeltaTime;
			}
			else if (saveSettingsDirty)
			{
				saveSettingsNow = true;
				SaveIcon.Show(true);
			}
			yield return null;
			if (saveSettingsNow)
			{
				saveSettingsNow = false;
				SaveSettingsToDisk();
				SaveIcon.Show(false);
				yield return null;
			}
		}
	}

	/// <summary>
	/// Without the flag it only marks settings dirty. With forceNowIfDirty it never marks anything;
	/// it zeroes the wait so pending changes are written on the next check.
	/// </summary>
	public static void SaveSettings(bool forceNowIfDirty = false)
	{
		if (forceNowIfDirty)
		{
			if (saveSettingsDirty)
			{
				saveSettingsWaitTime = 0f;
			}
		}
		else
		{
			saveSettingsDirty = true;
		}
	}

	/// <summary>
	/// Writes into a subfolder named after the social id when one is set, otherwise straight into
	/// persistentDataPath.
	/// </summary>
	public static void SaveSettingsToDisk()
	{
		saveSettingsDirty = false;
		saveSettingsWaitTime = timeBetweenSettingsSaves;
		string userPath = (!SocialPlatformManager.ActivePlatform.CurrentUserSocialId.Equals(string.Empty)) ? ("/" + SocialPlatformManager.ActivePlatform.CurrentUserSocialId) : string.Empty;
		if (!Directory.Exists(Application.persistentDataPath + userPath))
		{
			Directory.CreateDirectory(Application.persistentDataPath + userPath);
		}
		FileStream fileStream = File.OpenWrite(Application.persistentDataPath + userPath + "/settings.dat");
		BinaryWriter binaryWriter = new BinaryWriter(fileStream);
		BinaryWriterPushData(binaryWriter);
		binaryWriter.Close();
		fileStream.Close();
	}

	/// <summary>
	/// The field order here is the file format: four PlayerPrefs ints, seven best-run stats, then
	/// four more values. BinaryReaderPullData reads the same order with matching types, and it can
	/// load files that stop after either block.
	/// </summary>
	protected static void BinaryWriterPushData(BinaryWriter writer)
	{
		writer.Write(PlayerPrefs.GetInt("SoundVol", 5));
		writer.Write(PlayerPrefs.GetInt("MusicVol", 4));
		writer.Write(PlayerPrefs.GetInt("SelectedPlatform", 0));
		writer.Write(PlayerPrefs.GetInt("RandomizeSeed", GameProgress.randomizeSeed));
		writer.Write(GameProgress.bestTime);
		writer.Write(GameProgress.bestDeaths);
		writer.Write(GameProgress.bestCoins);
		writer.Write(GameProgress.bestScrolls);
		writer.Write(GameProgress.bestRooms);
		writer.Write(GameProgress.bestShots);
		writer.Write(GameProgress.bestEnemies);
		writer.Write(ZoomMessage.timesShown);
		writer.Write(SimulatedPlatform.lastPlayedPlatform);
		writer.Write(SimulatedPlatform.lastOrtho);
		writer.Write(SimulatedPlatform.lastScreenHeight);
	}

	public enum SaveLoad
	{
		Settings,
		Progress
	}

	public void NintendoSave(SaveLoad operationType)
	{
	}

	/// <summary>
	/// Reads from the same per-user path that SaveSettingsToDisk writes; with no file, PlayerPrefs
	/// and the statics keep their current values.
	/// </summary>
	protected void LoadSettings()
	{
		string userPath = (!SocialPlatformManager.ActivePlatform.CurrentUserSocialId.Equals(string.Empty)) ? ("/" + SocialPlatformManager.ActivePlatform.CurrentUserSocialId) : string.Empty;
		Debug.Log(Application.persistentDataPath + userPath + "/settings.dat");
		if (File.Exists(Application.persistentDataPath + userPath + "/settings.dat"))
		{
			FileStream fileStream = File.OpenRead(Application.persistentDataPath + userPath + "/settings.dat");
			BinaryReader binaryReader = new BinaryReader(fileStream);
			try
			{
				BinaryReaderPullData(binaryReader);
			}
			catch (EndOfStreamException)
			{
				// A file that ends early keeps what was read.
			}
			Debug.Log("Loaded settings: soundVol=" + PlayerPrefs.GetInt("SoundVol", -1) + " musicVol=" + PlayerPrefs.GetInt("MusicVol", -1) + " platform=" + PlayerPrefs.GetInt("SelectedPlatform", -1) + " seed=" + PlayerPrefs.GetInt("RandomizeSeed", -1));
			binaryReader.Close();
			fileStream.Close();
		}
	}

	protected void BinaryReaderPullData(BinaryReader reader)
	{
		int soundVolume = reader.ReadInt32();
		PlayerPrefs.SetInt("SoundVol", soundVolume);
		// Volume level maps to decibels: 0 mutes at -80, any other level gives -5*(5-level), so
		// level 5 is 0 dB and level 3 is -10 dB.
		audioMixer.SetFloat("SoundVol", (soundVolume != 0) ? (-5 * (5 - soundVolume)) : (-80f));
		int musicVolume = reader.ReadInt32();
		PlayerPrefs.SetInt("MusicVol", musicVolume);
		audioMixer.SetFloat("MusicVol", (musicVolume != 0) ? (-5 * (5 - musicVolume)) : (-80f));
		PlayerPrefs.SetInt("SelectedPlatform", reader.ReadInt32());
		int seed = reader.ReadInt32();
		PlayerPrefs.SetInt("RandomizeSeed", seed);
		GameProgress.randomizeSeed = seed;
		// Each later block is read only if bytes remain, so a file holding just the first four
		// ints, or those plus the stats, still loads.
		if (reader.BaseStream.Position != reader.BaseStream.Length)
		{
			GameProgress.bestTime = reader.ReadSingle();
			GameProgress.bestDeaths = reader.ReadInt32();
			GameProgress.bestCoins = reader.ReadInt32();
			GameProgress.bestScrolls = reader.ReadInt32();
			GameProgress.bestRooms = reader.ReadInt32();
			GameProgress.bestShots = reader.ReadInt32();
			GameProgress.bestEnemies = reader.ReadInt32();
			if (reader.BaseStream.Position != reader.BaseStream.Length)
			{
				ZoomMessage.timesShown = reader.ReadInt32();
				SimulatedPlatform.lastPlayedPlatform = reader.ReadInt32();
				SimulatedPlatform.lastOrtho = reader.ReadSingle();
				SimulatedPlatform.lastScreenHeight = reader.ReadInt32();
				Debug.Log("LAST PL: " + SimulatedPlatform.lastPlayedPlatform + " ortho: " + SimulatedPlatform.lastOrtho + " height: " + SimulatedPlatform.lastScreenHeight);
			}
		}
	}

	public void NintendoLoad(SaveLoad operationType)
	{
	}

	public void NintendoResetProgress()
	{
	}

	private void OnDestroy()
	{
	}
}
