using UnityEngine;
using UnityEngine.UI;

public class FPSCounter : MonoBehaviour {

    /// <summary>
    /// Reference to the Text component for displaying the fps counter.
    /// </summary>
    public Text fpsText;
    /// <summary>
    /// The text message to display in case of error.
    /// </summary>
    public static string errorText = "-";
    /// <summary>
    /// The current measure of frames per second.
    /// </summary>
    public float currentFps;
    /// <summary>
    /// The average frames per second measured over the last framesForAverageFps frames.
    /// </summary>
    public float averageFps;
    /// <summary>
    /// The number of frames to use to calculate the average of the fps measure.
    /// </summary>
    protected const float framesForAverageFps = 10f;
    /// <summary>
    /// Get or set if this fps counter will be shown or eliminated.
    /// </summary>
    public bool enableFpsDisplay = true;

    /// <summary>
    /// At the beginning, eliminate this object if fps display is disabled.
    /// </summary>
    void Start()
    {
        if (!enableFpsDisplay)
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Calculate current and average fps values and update the Text component value.
    /// </summary>
    void Update () {
        // Unscaled time keeps the reading real while the game is paused at a tiny timeScale.
        currentFps = 1.0f / Time.unscaledDeltaTime;
        // Exponential moving average with weight 1/10: from an average of 60, a 30 FPS frame gives
        // (60 × 9 + 30) / 10 = 57. It starts at 0, so it takes many frames to reach the real rate.
        averageFps  = (((averageFps * (framesForAverageFps - 1))) + currentFps) / framesForAverageFps;

        fpsText.text = "Current: " + Mathf.RoundToInt(currentFps) + " FPS\n" +
        "Average: " + Mathf.RoundToInt(averageFps) + " FPS\n" +
        errorText;
    }
}
