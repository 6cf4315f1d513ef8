/*
 * Sets the scene up to imitate one of several virtual display platforms and lets the player zoom
 * its view. Start uses the selected platform's index to pick the background colour, display
 * materials, interlace sprite and the one camera rig that stays active. It also sets mixer pitch
 * and post-processing for particular platforms. Zoom is the active camera's orthographic size,
 * clamped by platform and screen aspect, and every change is stored in static fields and saved so
 * the same zoom returns for the same platform and screen height.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class SimulatedPlatform : MonoBehaviour
{
    /// <summary>
    /// These statics outlive scene loads and are compared in UpdateOnScreenResolutionChange to
    /// decide whether the previous zoom can be restored.
    /// </summary>
    public static float lastOrtho = 0;
    public static int lastScreenHeight = 0;
    public static int lastPlayedPlatform = 0;

    /// <summary>
    /// The enum value indexes every per-platform array below, so those arrays must follow the
    /// enum's order and hold an entry for each platform used.
    /// </summary>
    public enum VirtualPlatform { SomeToy, SomeToyAdvanced, Maple, BlackWhiteTV, InvertedGreenPC, ColorNSBOS, Emulator }
    public VirtualPlatform selectedPlatform;
    public Color[] bgColors;
    public Material[] materials;
    public Material[] guiMaterials;
    public Sprite[] interlaceSprites;

    //these references are needed for material adjustments
    public GameObject display;
    public GameObject shadowDisplay;
    public GameObject interlaceCamera;
    public GameObject interlace;
    public GameObject guiDisplay;
    public GameObject guiShadowDisplay;
    public GameObject guiDisplayBg;
    public GameObject guiScreenCamera;

    //list of platform cameras attached to the canvas
    public Camera[] platformCameras;
    //list of platform zoom limits
    public int[] minOrthos;
    /// <summary>
    /// minimestOrthos sets the zoom-in limit, scaled up on narrow screens, while minOrthos only
    /// floors the default size chosen when no stored zoom applies.
    /// </summary>
    public int[] minimestOrthos; //because of the zoom option
    public float[] minYPos;
    public float[] referenceAspectRatios;

    protected int lastHeight;
    protected Vector3 originalCameraPos;
    protected float currentZoomSpeed;
    protected float aspectRatio;
    protected float minOrtho;

    //base zoom speed
    public float zoomSpeed = 10.0f;

    //maximum zoom per resolution
    protected float maxOrtho = 540.0f;

    public AudioMixer masterAudio;

    void Start()
    {
        int p = (int)selectedPlatform;
        
        currentZoomSpeed = zoomSpeed;
        shadowDisplay.SetActive(selectedPlatform == VirtualPlatform.SomeToyAdvanced);
        guiShadowDisplay.SetActive(selectedPlatform == VirtualPlatform.SomeToyAdvanced);
        // A platform with no interlace sprite gets no interlace camera.
        interlaceCamera.SetActive(interlaceSprites[p] != null);
        if (interlaceCamera.activeSelf)
        {
            interlace.GetComponent<SpriteRenderer>().sprite = interlaceSprites[p];
        }
        GetComponent<Camera>().backgroundColor = bgColors[p];
        guiDisplayBg.GetComponent<Renderer>().material.color = bgColors[p];
        display.GetComponent<Renderer>().material = materials[p];
        guiDisplay.GetComponent<Renderer>().material = guiMaterials[p];
        
        // Only the selected platform's camera parent stays active. Its local position is recorded
        // first because every later camera offset is computed from it.
        for (int i = 0; i < platformCameras.Length; i++)
        {
            if (i == p)
            {
                platformCameras[i].transform.parent.gameObject.SetActive(true);
                originalCameraPos = platformCameras[i].transform.localPosition;
                //set up zoom options and sizes
                UpdateOnScreenResolutionChange();
            } else
            {
                platformCameras[i].transform.parent.gameObject.SetActive(false);
            }
        }

        // SfxPitch must be an exposed parameter on the mixer; BlackWhiteTV lowers effect pitch to
        // 0.8.
        masterAudio.SetFloat("SfxPitch", selectedPlatform == VirtualPlatform.BlackWhiteTV ? 0.8f : 1.0f);

        GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().enabled = selectedPlatform == VirtualPlatform.InvertedGreenPC;
        guiScreenCamera.GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().enabled = selectedPlatform == VirtualPlatform.InvertedGreenPC;
    }

    private void Update()
    {
        if (Screen.height != lastHeight)
        {
            UpdateOnScreenResolutionChange();
        }

        int p = (int)selectedPlatform;

        // While a zoom input is held, speed grows by about a factor of 1 + 2·dt each frame, capped
        // at five times the base. With the default 10 and dt 0.02 it goes 10.4, 10.816 and so on
        // up to 50. Releasing both inputs resets it, and zoom-in wins when both are held.
        if (Input.GetButton("ZoomIn") || Input.GetAxis("ZoomInTrigger") > 0.1f)
        {
            if (platformCameras[p].orthographicSize > minOrtho)
            {
                UpdateCameraOrthoSize(platformCameras[p].orthographicSize - currentZoomSpeed * Time.unscaledDeltaTime);
                currentZoomSpeed = Mathf.Min(currentZoomSpeed + 2.0f * Time.unscaledDeltaTime * currentZoomSpeed, zoomSpeed * 5f);
            }
        }
        else if (Input.GetButton("ZoomOut") || Input.GetAxis("ZoomOutTrigger") > 0.1f)
        {
            if (platformCameras[p].orthographicSize < maxOrtho)
            {
                UpdateCameraOrthoSize(platformCameras[p].orthographicSize + currentZoomSpeed * Time.unscaledDeltaTime);
                currentZoomSpeed = Mathf.Min(currentZoomSpeed + 2.0f * Time.unscaledDeltaTime * currentZoomSpeed, zoomSpeed * 5f);
            }
        }
        else
        {
            currentZoomSpeed = zoomSpeed;
        }
    }

    /// <summary>
    /// maxOrtho stays 540 up to 16:9 and shrinks on wider screens; 2560x1080 (aspect 2.37) gives
    /// 540 / 1.333 = 405. minOrtho grows on screens narrower than the platform's reference aspect;
    /// a 16:9 reference on a 4:3 screen multiplies it by 1.333.
    /// </summary>
    protected void UpdateOnScreenResolutionChange()
    {
        aspectRatio = (float)Screen.width / (float)Screen.height;
        maxOrtho = 540.0f / Mathf.Max(1, (aspectRatio / 1.7777778f));
        minOrtho = minimestOrthos[(int)selectedPlatform] * Mathf.Max(1, (referenceAspectRatios[(int)selectedPlatform] / aspectRatio));

        Debug.Log("pl: " + (int)selectedPlatform + " height: " + Screen.height);

        // The stored zoom is reused only for the same platform and screen height and when it is
        // not below the zoom-in limit. Otherwise the default is half the screen height, e.g. 540
        // at 1080, bounded by the limits.
        if (lastPlayedPlatform == (int)selectedPlatform && lastScreenHeight == Screen.height && lastOrtho >= minimestOrthos[(int)selectedPlatform])
            UpdateCameraOrthoSize(Mathf.Max(Mathf.Min(lastOrtho, maxOrtho), (float)minimestOrthos[(int)selectedPlatform]));
        else
            UpdateCameraOrthoSize(Mathf.Max(Mathf.Min(Screen.height / 2, maxOrtho), (float)minOrthos[(int)selectedPlatform]));
    }

    /// <summary>
    /// Clamps the size to minOrtho..maxOrtho, records it in the statics and calls
    /// PlatformSelection.SaveSettings on every call, including each frame of a held zoom. It then
    /// places the camera by platform.
    /// </summary>
    protected void UpdateCameraOrthoSize(float newOrtho)
    {
        int p = (int)selectedPlatform;

        lastHeight = Screen.height;
        newOrtho = Mathf.Min(newOrtho, maxOrtho);
        platformCameras[p].orthographicSize = Mathf.Max(minOrtho, newOrtho);
        lastScreenHeight = lastHeight;
        lastOrtho = platformCameras[p].orthographicSize;
        lastPlayedPlatform = p;
        PlatformSelection.SaveSettings(false);

        if (selectedPlatform == VirtualPlatform.ColorNSBOS)
        {
            // The camera rises as the size drops below 540; e.g. 440 lifts it 100 above the
            // original position. minYPos caps it from above.
            platformCameras[p].transform.localPosition = originalCameraPos - new Vector3(0, (platformCameras[p].orthographicSize - 540), 0);
            Vector3 newLocalPos = platformCameras[p].transform.localPosition;
            newLocalPos.y = Mathf.Min(newLocalPos.y, minYPos[p]);
            platformCameras[p].transform.localPosition = newLocalPos;
        } else if (selectedPlatform == VirtualPlatform.Emulator)
        {
            // The camera shifts right by up to 4 units as the size drops from 540 to 360, e.g. 2
            // at 450, and moves vertically at 1 / 1.75 of the size change. Its floor is minYPos -
            // 60 at size 424 and reaches minYPos at 324.
            float extraWidth = 4.0f * (540.0f - Mathf.Max(360.0f, platformCameras[p].orthographicSize)) / 180.0f;
            platformCameras[p].transform.localPosition = originalCameraPos + new Vector3(extraWidth, (platformCameras[p].orthographicSize - 540) / 1.75f, 0);
            Vector3 newLocalPos = platformCameras[p].transform.localPosition;
            newLocalPos.y = Mathf.Max(newLocalPos.y, minYPos[p] - (1 - (424f - platformCameras[p].orthographicSize) / 100.0f) * 60);
            platformCameras[p].transform.localPosition = newLocalPos;
        } else
        {
            if (selectedPlatform == VirtualPlatform.SomeToy)
            {
                // Like the general case but with up to 11 units of right shift, e.g. 5.5 at size
                // 450. Every platform in this branch gets a vertical offset of size - 540, floored
                // at minYPos.
                float extraWidth = 11.0f * (540.0f - Mathf.Max(360.0f, platformCameras[p].orthographicSize)) / 180.0f;
                platformCameras[p].transform.localPosition = originalCameraPos + new Vector3(extraWidth, (platformCameras[p].orthographicSize - 540), 0);
            }
            else
                platformCameras[p].transform.localPosition = originalCameraPos + new Vector3(0, (platformCameras[p].orthographicSize - 540), 0);
            Vector3 newLocalPos = platformCameras[p].transform.localPosition;
            newLocalPos.y = Mathf.Max(newLocalPos.y, minYPos[p]);
            platformCameras[p].transform.localPosition = newLocalPos;
        }
    }
}
