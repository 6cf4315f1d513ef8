using UnityEngine;

/// <summary>
/// Public partial class GUIManager, it takes care of handling the audioMixer and the corresponding menu, among other slider options.
/// </summary>
public partial class GUIManager : MonoBehaviour {

    #region members

    #region Public

    #region audioMixer

    /// <summary>
    /// Reference to the audiomixer group.
    /// </summary>
    public UnityEngine.Audio.AudioMixer audioMixer;
    
    /// <summary>
    /// Change sound volume to value newVolume.
    /// </summary>
    /// <param name="newVolume">The new volume value.</param>
    /// <param name="playSound">Whether to play the selection sound.</param>
    public void ChangeSoundVolume(int newVolume, bool playSound = true)
    {
        // Clamping keeps any stored or passed-in level within 0..maxVolume before it reaches the
        // mixer, PlayerPrefs and the label.
        soundVolume = Mathf.Clamp(newVolume, 0, maxVolume);
        // Level 0 maps to -80 dB to mute the group. Otherwise each step is 5 dB: level 5 plays at
        // 0 dB, 4 at -5 dB and 1 at -20 dB. The 5 in the formula is fixed and does not follow
        // maxVolume.
        audioMixer.SetFloat("SoundVol", soundVolume == 0 ? -80 : -5 * (5 - soundVolume));
        // The clamped level goes back under the same key that Start reads, so it is the value
        // restored next session.
        PlayerPrefs.SetInt("SoundVol",soundVolume);
        PlatformSelection.SaveSettings(false);
        this.soundBtn.text.GetComponent<UnityEngine.UI.Text>().text = "Sound: " + soundVolume + "/" + maxVolume;
        // Restarting the counter makes Update wait buttonChangeDelay before the next horizontal
        // step, so a held direction steps the level at that rate rather than every frame.
        this.lastButtonChangeTime = 0;
        // Zeroes input axes and buttons for the rest of this frame, so the same press is not read
        // again.
        Input.ResetInputAxes();
        if (playSound)
        {
            this.GetComponent<AudioSource>().PlayOneShot(this.buttonSelectSound);
        }
    }

    /// <summary>
    /// Change music volume to value newVolume.
    /// </summary>
    /// <param name="newVolume">The new volume.</param>
    /// <param name="playSound">Whether to play the selection sound.</param>
    public void ChangeMusicVolume(int newVolume, bool playSound = true)
    {
        // The same rules as ChangeSoundVolume, applied to the music group and its key.
        musicVolume = Mathf.Clamp(newVolume, 0, maxVolume);
        audioMixer.SetFloat("MusicVol", musicVolume == 0 ? -80 : -5 * (5 - musicVolume));
        PlayerPrefs.SetInt("MusicVol",musicVolume);
        PlatformSelection.SaveSettings(false);
        this.musicBtn.text.GetComponent<UnityEngine.UI.Text>().text = "Music: " + musicVolume + "/" + maxVolume;
        this.lastButtonChangeTime = 0;
        Input.ResetInputAxes();
        if (playSound)
        {
            this.GetComponent<AudioSource>().PlayOneShot(this.buttonSelectSound);
        }
    }

    /// <summary>
    /// Calls ChangeSoundVolume() with newVolume = soundVolume + 1, wrapping around to 0 after maxVolume.
    /// </summary>
    public void SoundVolumeUp()
    {
        // Wraps past the top: with maxVolume 5, level 5 becomes (5 + 1) % 6 = 0. No selection
        // sound is played.
        ChangeSoundVolume((this.soundVolume + 1) % (maxVolume + 1), false);   
    }

    /// <summary>
    /// Calls ChangeMusicVolume() with newVolume = musicVolume + 1, wrapping around to 0 after maxVolume.
    /// </summary>
    public void MusicVolumeUp()
    {
        ChangeMusicVolume((this.musicVolume + 1) % (maxVolume + 1), false);
    }
    /// <summary>
    /// The sound volume level
    /// </summary>
    [HideInInspector]
    public int soundVolume = 5;
    /// <summary>
    /// The music volume level
    /// </summary>
    public int musicVolume = 4;
    /// <summary>
    /// The maximum volume level.
    /// </summary>
    protected int maxVolume = 5;
    #endregion audioMixer

    #region PauseMenu

    /// <summary>
    /// Flag to check if GUI is shown (or being shown) or not.
    /// </summary>
    public static bool guiShown;
    /// <summary>
    /// Reference to GameObject guiDisplay.
    /// </summary>
    public GameObject guiDisplay;
    /// <summary>
    /// Reference to Canvas component guiCanvas.
    /// </summary>
    public Canvas guiCanvas;

    /// <summary>
    /// All kind of reference variables to HUD GUI, like the number of gems collected, or a bullet counter
    /// </summary>
    public UnityEngine.UI.Text bulletsCounter, gemsCounter, coinsCounter;
    /// <summary>
    /// Reference to the player icon to be shown in the top left corner of GUI.
    /// </summary>
    public UnityEngine.UI.Image playerIcon;

    /// <summary>
    /// Sound clip to be played when a button is selected.
    /// </summary>
    public AudioClip buttonSelectSound;
    /// <summary>
    /// Sound clip to be played when a button is pressed.
    /// </summary>
    public AudioClip buttonPressSound;
    /// <summary>
    /// Reference to the mainGUI and its references.
    /// </summary>
    public GameObject mainMenu;
    /// <summary>
    /// Reference to the button corresponding to "Continue" option.
    /// </summary>
    public CustomButton continueBtn;
    /// <summary>
    /// Reference to the optionsMenu and its references.
    /// </summary>
    public GameObject optionsMenu;
    /// <summary>
    /// Reference to the button corresponding to sound option.
    /// </summary>
    public CustomButton soundBtn;
    /// <summary>
    /// Reference to the button corresponding to music option.
    /// </summary>
    public CustomButton musicBtn;
    /// <summary>
    /// Reference to the button corresponding to options option.
    /// </summary>
    public CustomButton optionsBtn;
    /// <summary>
    /// Reference to the helpMenu and its references.
    /// </summary>
    public GameObject helpMenu;
    /// <summary>
    /// Reference to the button corresponding to help submenu "go back" option.
    /// </summary>
    public CustomButton helpBackBtn;
    /// <summary>
    /// Reference to the button corresponding to help option.
    /// </summary>
    public CustomButton helpBtn;
    /// <summary>
    /// Reference to controls and stats objects.
    /// </summary>
    public GameObject controls, stats;
    /// <summary>
    /// Reference to the restartDialog and its references.
    /// </summary>
    public GameObject restartDialog;
    /// <summary>
    /// Reference to the button corresponding to no option in restartDialog.
    /// </summary>
    public CustomButton restartNoBtn;
    /// <summary>
    /// Reference to the button corresponding to restart option in pauseMenu.
    /// </summary>
    public CustomButton restartBtn;
    /// <summary>
    /// Reference to the exitDialog and its references.
    /// </summary>
    public GameObject exitDialog;
    /// <summary>
    /// Reference to the button corresponding to no option in exitDialog.
    /// </summary>
    public CustomButton exitNoBtn;
    /// <summary>
    /// Reference to the button corresponding to exit option in pauseMenu.
    /// </summary>
    public CustomButton exitBtn;

    /// <summary>
    /// Reference to the completed icons container and the chests icons container.
    /// </summary>
    public GameObject completedIconsContainer, chestsIconsContainer;
    /// <summary>
    /// Reference to the shortcuts container.
    /// </summary>
    public GameObject shortcutsContainer;

    /// <summary>
    /// References to white fading object.
    /// </summary>
    public GameObject whiteFade;
    /// <summary>
    /// and its material
    /// </summary>
    public Material whiteFadeMat;

    /// <summary>
    /// Sound clip to be played before the exit fading begins.
    /// </summary>
    public AudioClip whiteSound;

    /// <summary>
    /// The demo message to show on demo exit.
    /// </summary>
    public GameObject demoMessage;

    /// <summary>
    /// Flag to block the handling of GUI input.
    /// </summary>
    [HideInInspector]
    public bool blockGui = false;
    #endregion PauseMenu

    #endregion Public

    #region Protected

    /// <summary>
    /// Parget and store the Camera component.
    /// </summary>
    protected Camera guiCamera;
    /// <summary>
    /// Variable to store the time scale before making it minimum.
    /// </summary>
    protected float oldTimeScale;
    /// <summary>
    /// The currently selected button.
    /// </summary>
    protected CustomButton selectedButton;
    /// <summary>
    /// Flag telling us if we are transitioning GUI.
    /// </summary>
    protected bool isTransitioning = false;
    /// <summary>
    /// Variable for tracking the time when last button was changed or selected.
    /// </summary>
    protected float lastButtonChangeTime = 0;
    /// <summary>
    /// Variable holding the time delay for GUI transitioning.
    /// </summary>
    public float transitionTimeStep = 0.1f;
    /// <summary>
    /// Variable holding the number of slices of the transition effect.
    /// </summary>
    public int transitionSlices = 5;
    /// <summary>
    /// Variable holding the time delay for showing changing the position of the selection next buttons.
    /// </summary>
    public float buttonChangeDelay = 0.3f;
    #endregion Protected

    #endregion members

    /// <summary>
    /// Instance of this class.
    /// </summary>
    private static GUIManager instance = null;

    /// <summary>
    /// Returns the single instance of this class.
    /// </summary>
    /// <value>The instance.</value>
    public static GUIManager Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// At the beginning, store the instance and hide the GUI.
    /// </summary>
    void Awake()
    {
        // The most recent Awake wins, and Instance stays null until a GUIManager has woken.
        instance = this;
        this.guiCamera = this.GetComponent<Camera>();
        // guiShown is static and survives scene loads, so it is reset here along with hiding the
        // camera and the display.
        this.guiCamera.enabled = false;
        this.guiDisplay.SetActive(false);
        guiShown = false;
    }

    /// <summary>
    /// Use this for initialization
    /// </summary>
    void Start () {
        // Only PauseGame switches the canvas back on.
        this.guiCanvas.gameObject.SetActive(false);
        // The defaults 5 and 4 match the field initializers. Routing through the Change methods
        // pushes the saved levels to the mixer and the labels, and saves them again.
        ChangeSoundVolume(PlayerPrefs.GetInt("SoundVol", 5), false);
        ChangeMusicVolume(PlayerPrefs.GetInt("MusicVol", 4), false);
	}

    void Update()
    {
        // While blocked or transitioning, no input is read and lastButtonChangeTime does not
        // advance.
        if (this.blockGui || this.isTransitioning)
        {
            return;
        }
        if (guiShown)
        {
            // While paused, timeScale is 0.00001, so dividing deltaTime by it recovers real
            // elapsed time (1.6e-7 / 0.00001 = 0.016 s). The cap of buttonChangeDelay + 0.1 keeps
            // the counter from growing without bound.
            this.lastButtonChangeTime = Mathf.Clamp(this.lastButtonChangeTime + (Time.deltaTime / Time.timeScale), 0, this.buttonChangeDelay + 0.1f);
        }
        if (guiShown && Input.GetButtonUp("Cancel"))
        {
            // Cancel is ignored while the selected button is held down, so it cannot race the
            // pending Submit action.
            if (this.selectedButton == null || this.selectedButton.buttonState != CustomButton.State.Pressed)
            {
                this.GetComponent<AudioSource>().PlayOneShot(this.buttonPressSound);
                // The first active panel found is closed. From the main menu Cancel resumes the
                // game; from a submenu or dialog it goes back one level.
                if (this.mainMenu.activeSelf)
                {
                    this.ResumeGame();
                }
                else if (this.helpMenu.activeSelf)
                {
                    this.HideHelp();
                }
                else if (this.optionsMenu.activeSelf)
                {
                    this.HideOptions();
                }
                else if (this.restartDialog.activeSelf)
                {
                    this.HideRestartDialog();
                }
                else if (this.exitDialog.activeSelf)
                {
                    this.HideExitDialog();
                }
            }
        }
        else if (Input.GetButtonUp("Pause"))
        {
            if (guiShown)
            {
                // The same held-button rule as Cancel applies here.
                if (this.selectedButton == null || this.selectedButton.buttonState != CustomButton.State.Pressed)
                {
                    this.GetComponent<AudioSource>().PlayOneShot(this.buttonPressSound);
                    this.ResumeGame();
                }
            } else
            {
                // Opening the menu does not check any button state.
                this.GetComponent<AudioSource>().PlayOneShot(this.buttonPressSound);
                this.PauseGame();
            }
        } else if (guiShown && this.selectedButton != null)
        {
            if (Input.GetButtonDown("Submit"))
            {
                // Pressing Submit only shows the pressed state; the action runs on release.
                this.selectedButton.SetPressedState();
                this.GetComponent<AudioSource>().PlayOneShot(this.buttonPressSound);
            }

            if (Input.GetButtonUp("Submit"))
            {
                this.selectedButton.SetHighlightedState();
                // The action runs in a coroutine that waits one frame before invoking it.
                StartCoroutine(this.CallSelectedButton());
            }

            // Navigation waits buttonChangeDelay after the last change and is frozen while the
            // button is held pressed.
            if (this.lastButtonChangeTime >= this.buttonChangeDelay && this.selectedButton.buttonState != CustomButton.State.Pressed)
            {
                // The threshold scales with timeScale. While paused it becomes 1e-7, so almost any
                // axis deflection counts.
                if (Input.GetAxis("Vertical") > 0.01f * Time.timeScale)
                {
                    if (this.selectedButton.navigation.selectOnUp != null)
                    {
                        Input.ResetInputAxes();
                        this.ChangeSelectedButton(this.selectedButton.navigation.selectOnUp.gameObject.GetComponent<CustomButton>());
                    }
                }
                else if (Input.GetAxis("Vertical") < -0.01f * Time.timeScale)
                {
                    if (this.selectedButton.navigation.selectOnDown != null)
                    {
                        Input.ResetInputAxes();
                        this.ChangeSelectedButton(this.selectedButton.navigation.selectOnDown.gameObject.GetComponent<CustomButton>());
                    }
                }
                else
                {
                    // Horizontal input applies only to the sound and music buttons, where it
                    // changes the level, and to the help menu, where it moves between buttons.
                    if ((this.selectedButton == this.soundBtn || this.selectedButton == this.musicBtn ||
                        this.helpMenu.activeSelf) && Input.GetAxis("Horizontal") > 0.01f * Time.timeScale)
                    {
                        if (this.selectedButton == this.soundBtn)
                        {
                            // Unlike SoundVolumeUp, this plays the selection sound. Level 5 wraps
                            // to 0.
                            this.ChangeSoundVolume((this.soundVolume + 1) % (maxVolume + 1));
                        }
                        else if (this.selectedButton == this.musicBtn)
                        {
                            this.ChangeMusicVolume((this.musicVolume + 1) % (maxVolume + 1));
                        }

                        else if (this.helpMenu.activeSelf && this.selectedButton.navigation.selectOnRight != null)
                        {
                            Input.ResetInputAxes();
                            this.ChangeSelectedButton(this.selectedButton.navigation.selectOnRight.gameObject.GetComponent<CustomButton>());
                        }
                    }
                    else if ((this.selectedButton == this.soundBtn || this.selectedButton == this.musicBtn ||
                        this.helpMenu.activeSelf) && Input.GetAxis("Horizontal") < -0.01f * Time.timeScale)
                    {
                        if (this.selectedButton == this.soundBtn)
                        {
                            // Adding maxVolume and then taking the modulus steps down with
                            // wraparound: with maxVolume 5, level 3 becomes 8 % 6 = 2 and level 0
                            // becomes 5.
                            this.ChangeSoundVolume((this.soundVolume + maxVolume) % (maxVolume + 1));
                        }
                        else if (this.selectedButton == this.musicBtn)
                        {
                            this.ChangeMusicVolume((this.musicVolume + maxVolume) % (maxVolume + 1));
                        }

                        else if (this.helpMenu.activeSelf && this.selectedButton.navigation.selectOnLeft != null)
                        {
                            Input.ResetInputAxes();
                            this.ChangeSelectedButton(this.selectedButton.navigation.selectOnLeft.gameObject.GetComponent<CustomButton>());
                        }
                    }
                }
            }
        }
    }
}
