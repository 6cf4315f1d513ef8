using UnityEngine;
using System.Collections;

/// <summary>
/// Handles the pause menu navigation, submenus, dialogs and transitions.
/// </summary>
public partial class GUIManager : MonoBehaviour
{
    /// <summary>
    /// Changes the internal state of selectedButton, as well as calling the corresponding function.
    /// </summary>
    /// <param name="newButton">The selected button.</param>
    /// <param name="playSound">Flag to see if a sound should be played.</param>
    protected void ChangeSelectedButton(CustomButton newButton, bool playSound = true)
    {
        // The previous button returns to normal before the new one is highlighted. newButton must
        // not be null.
        if (this.selectedButton != null)
        {
            this.selectedButton.SetNormalState();
        }
        this.selectedButton = newButton;
        this.selectedButton.SetHighlightedState();
        // Restarts the navigation delay that Update counts.
        this.lastButtonChangeTime = 0;
        if (playSound)
        {
            this.GetComponent<AudioSource>().PlayOneShot(this.buttonSelectSound);
        }
    }

    /// <summary>
    /// Coroutine to call the action of the selected button.
    /// </summary>
    /// <returns>A new yield return type.</returns>
    protected IEnumerator CallSelectedButton()
    {
        // Waiting one frame lets the Submit release be handled before the action changes menus.
        // selectedButton is read after the wait, so the action is that of whichever button is
        // selected then.
        yield return null;
        if (this.selectedButton.action != null)
        {
            this.selectedButton.action.Invoke();
        }
    }

    /// <summary>
    /// Calls the function to hide the options and go back to the main menu.
    /// </summary>
    public void HideOptions()
    {
        this.mainMenu.SetActive(true);
        this.optionsMenu.SetActive(false);
        this.ChangeSelectedButton(this.optionsBtn, false);
    }

    /// <summary>
    /// Pauses the game, showing the pause menu on the screen.
    /// </summary>
    public void PauseGame()
    {
        GUIManager.guiShown = true;
        this.guiCamera.enabled = GUIManager.guiShown;
        this.guiCanvas.gameObject.SetActive(true);
        this.guiDisplay.SetActive(true);
        // Saved so the closing transition can restore the time scale in use before pausing.
        this.oldTimeScale = Time.timeScale;
        // Near zero rather than 0, because Update divides by Time.timeScale and the scaled waits
        // in TransitionGUI must still finish.
        Time.timeScale = 0.00001f;
        // Order matters: HideHelp turns the options menu on, and HideOptions turns it off again.
        // After the four calls, only the main menu is active.
        this.HideHelp();
        this.HideOptions();
        this.HideRestartDialog();
        this.HideExitDialog();
        // Each Hide call above selected its own button, so continueBtn is selected last to end up
        // highlighted.
        this.ChangeSelectedButton(this.continueBtn, false);
        // Allows navigation as soon as the opening transition ends, without waiting
        // buttonChangeDelay.
        this.lastButtonChangeTime = this.buttonChangeDelay;
        StartCoroutine(this.TransitionGUI(true));
    }

    /// <summary>
    /// Resumes the game, removing the pause menu from the screen.
    /// </summary>
    public void ResumeGame()
    {
        // A second transition started during one in progress would capture the half-scaled display
        // as its original size.
        if (this.isTransitioning)
        {
            return;
        }
        // guiShown stays true until the closing transition finishes.
        this.guiCamera.enabled = false;
        this.guiCanvas.gameObject.SetActive(false);
        StartCoroutine(this.TransitionGUI(false));
    }

    /// <summary>
    /// Restart the current scene without destroying the Progress instance.
    /// </summary>
    public void RestartGame()
    {
        // Very important to make a soft reset of the game progress to avoid duplicated collectible items
        GameProgress.Instance.ResetProgress();
        // Blocks menu input until the scene reloads.
        this.blockGui = true;
        StartCoroutine(this.DoRestart());
    }

    /// <summary>
    /// Coroutine to actually load the scene and resume the game.
    /// </summary>
    /// <returns>The restart function, just needed for coroutine execution.</returns>
    protected IEnumerator DoRestart()
    {
        yield return null;
        yield return null;
        UnityEngine.SceneManagement.SceneManager.LoadScene("Game", UnityEngine.SceneManagement.LoadSceneMode.Single);
        // timeScale is global and guiShown is static, so both survive the load and are reset here
        // from their paused values.
        Time.timeScale = 1f;
        GUIManager.guiShown = false;
    }

    /// <summary>
    /// Starts the fade and the exit, by calling the action.
    /// </summary>
    public void ExitGame()
    {
        this.blockGui = true;
        StartCoroutine(this.FadeAndExit());
    }

    /// <summary>
    /// Coroutine to fade out and load the scene back at the main menu.
    /// </summary>
    /// <returns>The exit function, just needed for coroutine execution.</returns>
    protected IEnumerator FadeAndExit()
    {
        if (GameProgress.isDemo)
        {
            // Remembers whether the dialog had been seen, so showing it on exit does not count as
            // its first showing.
            bool alreadyShown = PlayerPrefs.GetInt("DemoDialogShown", 0) != 0;
            DemoMessage.showOnExit = true;
            this.demoMessage.SetActive(true);
            while (this.demoMessage.activeSelf)
            {
                yield return null;
            }
            // CloseDialog clears blockGui, so input is blocked again for the fade.
            this.blockGui = true;
            if (!alreadyShown)
            {
                PlayerPrefs.SetInt("DemoDialogShown", 0);
            }
        }
        audioMixer.SetFloat("SfxPitch", 1f);
        this.GetComponent<AudioSource>().PlayOneShot(this.whiteSound);
        MusicManager.Instance.FadeOutMusic();
        this.whiteFade.SetActive(true);
        // The scene loads only after the screen is fully white.
        yield return StartCoroutine(this.FadeWhite());
        Time.timeScale = 1f;
        GUIManager.guiShown = false;
        PlatformSelection.showSelection = true;
        PlatformSelection.straightToSelection = true;
        UnityEngine.SceneManagement.SceneManager.LoadScene("Game", UnityEngine.SceneManagement.LoadSceneMode.Single);        
    }

    /// <summary>
    /// Coroutine to fade a white square that will eventually cover all screen up until main menu.
    /// </summary>
    /// <returns>The white fades everything.</returns>
    protected IEnumerator FadeWhite()
    {
        float currentWhiteAlpha = 0f;
        while (currentWhiteAlpha < 1f)
        {
            // Uses unscaled time because timeScale may be near zero here. Alpha rises by 1 per
            // real second, so the fade takes about one second.
            currentWhiteAlpha = Mathf.Clamp(currentWhiteAlpha + Time.unscaledDeltaTime * 1, 0f, 1f);
            this.whiteFadeMat.SetColor("_Color", new Color(1f, 1f, 1f, currentWhiteAlpha));
            yield return null;
        }
    }

    /// <summary>
    /// Calls the function to show the options from main menu.
    /// </summary>
    public void ShowOptions()
    {
        this.mainMenu.SetActive(false);
        this.optionsMenu.SetActive(true);
        this.ChangeSelectedButton(this.soundBtn, false);
	}

	/// <summary>
    /// Calls the function to hide the help submenu and return to the options menu.
    /// </summary>
    public void HideHelp()
    {
        this.helpMenu.SetActive(false);
        this.optionsMenu.SetActive(true);
        this.ChangeSelectedButton(this.helpBtn, false);
    }

    /// <summary>
    /// Calls the function to show the help submenu from other submenu, hiding it.
    /// </summary>
    public void ShowHelp()
    {
        this.optionsMenu.SetActive(false);
        this.helpMenu.SetActive(true);
        this.ChangeSelectedButton(this.helpBackBtn, false);
    }

    /// <summary>
    /// Changes help displayed text to controls.
    /// </summary>
    public void ShowControls()
    {
        this.stats.SetActive(false);
        this.controls.SetActive(true);
    }

    /// <summary>
    /// Changes help displayed text to stats.
    /// </summary>
    public void ShowStats()
    {
        this.stats.SetActive(true);
        this.controls.SetActive(false);
    }
   
    /// <summary>
    /// Shows the restart dialog from the main menu.
    /// </summary>
    public void ShowRestartDialog()
    {
        this.mainMenu.SetActive(false);
        this.restartDialog.SetActive(true);
        this.ChangeSelectedButton(this.restartNoBtn, false);
    }

    /// <summary>
    /// Hides the restart dialog and returns to the main menu.
    /// </summary>
    public void HideRestartDialog()
    {
        this.restartDialog.SetActive(false);
        this.mainMenu.SetActive(true);
        this.ChangeSelectedButton(this.restartBtn, false);
    }

    /// <summary>
    /// Shows the exit dialog from main menu.
    /// </summary>
    public void ShowExitDialog()
    {
        // Progress and settings are saved when the dialog opens, before the player confirms.
        GameProgress.Instance.SaveProgress(true);
        PlatformSelection.SaveSettings(true);
        this.mainMenu.SetActive(false);
        this.exitDialog.SetActive(true);
        this.ChangeSelectedButton(this.exitNoBtn, false);
    }

    /// <summary>
    /// Hides the exit dialog and returns to main menu.
    /// </summary>
    public void HideExitDialog()
    {
        this.exitDialog.SetActive(false);
        this.mainMenu.SetActive(true);
        this.ChangeSelectedButton(this.exitBtn, false);
    }

    /// <summary>
    /// Starts the transition effect of the gui.
    /// </summary>
    /// <returns>The GUI function needed by Coroutines.</returns>
    /// <param name="show">If show is true, performs a scaling effect, otherwise revert the process.</param>
    protected IEnumerator TransitionGUI(bool show)
    {
        Vector3 originalScale = this.guiDisplay.transform.localScale;
        Vector3 originalPos = this.guiDisplay.transform.localPosition;
        Material guiMaterial = this.guiDisplay.GetComponent<Renderer>().material;
        // Update and ResumeGame do nothing while this flag is set.
        this.isTransitioning = true;
        for (int i = 1; i <= this.transitionSlices; i++)
        {
            // Showing uses index 1..slices and hiding uses slices-1..0. With 5 slices the height
            // goes 0.2, 0.4 … 1.0 of full when showing, or 0.8 … 0 when hiding.
            int index = show ? i : this.transitionSlices - i;
            this.guiDisplay.transform.localScale = new Vector3(
                originalScale.x,
                originalScale.y / this.transitionSlices * index,
                originalScale.z
            );
            // Shifting by half the missing height keeps one edge fixed. A full height of 10 at
            // index 2 gives a height of 4 and a shift of 3, upward when showing and downward when
            // hiding.
            this.guiDisplay.transform.localPosition = new Vector3(
                originalPos.x,
                originalPos.y + (show ? 1f : -1f) * (originalScale.y - this.guiDisplay.transform.localScale.y) / 2f,
                originalPos.z
            );
            // Texture tiling matches the visible fraction, so the image is cropped rather than
            // squashed.
            guiMaterial.mainTextureScale = new Vector2(
                guiMaterial.mainTextureScale.x,
                1f / this.transitionSlices * index
            );
            // When showing, the offset 1 − scale shows the upper part of the texture (v from 0.6
            // to 1 at scale 0.4). When hiding, offset 0 shows the lower part.
            guiMaterial.mainTextureOffset = new Vector2(
                guiMaterial.mainTextureOffset.x,
                show ? (1f - guiMaterial.mainTextureScale.y) : 0f
            );
            // WaitForSeconds uses scaled time, so multiplying by timeScale gives about
            // transitionTimeStep of real time: 0.1 × 0.00001 scaled seconds at timeScale 0.00001.
            // Five slices take about 0.5 s.
            yield return new WaitForSeconds(this.transitionTimeStep * Time.timeScale);
        }
        this.isTransitioning = false;
        if (!show)
        {
            // guiShown is cleared only now, after the display has shrunk.
            GUIManager.guiShown = false;
            this.guiDisplay.SetActive(false);
            // Restores the time scale saved in PauseGame.
            Time.timeScale = this.oldTimeScale;
            // The last slice left the display at zero height. Restoring the size lets the next
            // TransitionGUI capture the full size as its original.
            this.guiDisplay.transform.localScale = originalScale;
            this.guiDisplay.transform.localPosition = originalPos;
            if (this.selectedButton != null)
            {
                this.selectedButton.SetNormalState();
            }
        }
    }
}
