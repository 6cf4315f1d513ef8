using UnityEngine;

/// <summary>
/// Modal dialog offering an upgrade or a close option. While it is open, time is paused and the
/// pause menu's input is blocked.
/// </summary>
public class DemoMessage : MonoBehaviour {

    /// <summary>
    /// Static flag to show the demo on exit when going back to the main menu.
    /// </summary>
    public static bool showOnExit = false;

    /// <summary>
    /// Arrows to select the upgrade option.
    /// </summary>
    public GameObject upgradeArrows;
    /// <summary>
    /// Arrows to select the close option.
    /// </summary>
    public GameObject closeArrows;
    /// <summary>
    /// Sound to play when changing the selected option.
    /// </summary>
    public AudioClip moveSound;
    /// <summary>
    /// Sound to play when confirming an option.
    /// </summary>
    public AudioClip pressSound;
    /// <summary>
    /// The audio source object to play sounds from.
    /// </summary>
    public AudioSource audioSource;

    /// <summary>
    /// Flag to check if upgrade optioh is currently selected.
    /// </summary>
    protected bool upgradeSelected = true;
    /// <summary>
    /// Flag meaning that this is the first time the dialog is opened.
    /// </summary>
    protected bool firstShow = true;

    /// <summary>
    /// At the beginning, check if the dialog has been seen before, and behave accordingly.
    /// </summary>
    private void OnEnable()
    {
        // Shown if it has never been seen, or once per instance when flagged by the exit path.
        // Otherwise it hides itself as soon as it is enabled.
        if (PlayerPrefs.GetInt("DemoDialogShown", 0) == 0 || (firstShow && showOnExit))
        {
            // On the exit path the dialog is not marked as seen.
            if (!showOnExit)
            {
                PlayerPrefs.SetInt("DemoDialogShown", 1);
            }
            firstShow = false;
            ShowDialog();
        } else
        {
            this.gameObject.SetActive(false);
        }
        // The exit flag is consumed on every enable, whether the dialog shows or not.
        showOnExit = false;
    }

    /// <summary>
    /// Show the dialog when this GameObject is enabled.
    /// </summary>
    public void ShowDialog()
    {
        upgradeArrows.SetActive(upgradeSelected);
        closeArrows.SetActive(!upgradeSelected);
        // A tiny scale rather than 0, as in PauseGame, because GUIManager.Update divides by
        // Time.timeScale.
        Time.timeScale = 0.00001f;
        GUIManager.Instance.blockGui = true;
        audioSource.PlayOneShot(pressSound);
    }
    /// <summary>
    /// Handle closing the dialog, or selecting the upgrade or close option.
    /// </summary>
    void Update ()
    {
        if (Input.GetButtonUp("Cancel"))
        {
            CloseDialog();
        }
        else if (Input.GetAxis("Horizontal") < -0.01f * Time.timeScale)
        {
            if (!upgradeSelected)
            {
                upgradeSelected = true;
                audioSource.PlayOneShot(moveSound);
                upgradeArrows.SetActive(upgradeSelected);
                closeArrows.SetActive(!upgradeSelected);
            }
        }
        else if (Input.GetAxis("Horizontal") > 0.01f * Time.timeScale)
        {
            if (upgradeSelected)
            {
                upgradeSelected = false;
                audioSource.PlayOneShot(moveSound);
                upgradeArrows.SetActive(upgradeSelected);
                closeArrows.SetActive(!upgradeSelected);
            }
        }
        else if (Input.GetButtonUp("Submit"))
        {
            if (upgradeSelected)
            {
                audioSource.PlayOneShot(pressSound);
                // Opens the store page externally, and the dialog stays open.
                Application.OpenURL("https://store.example/full-game");
            } else
            {
                CloseDialog();
            }
        }
    }

    /// <summary>
    /// Closes the dialog and resumes normal functioning of the game.
    /// </summary>
    protected void CloseDialog()
    {
        // Deactivating this object ends the wait loop in GUIManager.FadeAndExit.
        this.gameObject.SetActive(false);
        audioSource.PlayOneShot(pressSound);
        GUIManager.Instance.blockGui = false;
        // If the pause menu is open, the paused time scale is kept, and the menu's closing
        // transition restores it later.
        if (!GUIManager.guiShown)
        {
            Time.timeScale = 1f;
        }
    }
}
