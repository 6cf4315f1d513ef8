/*
 * Flashes a zoom hint the first three times an instance starts, counted in a static field and
 * saved through PlatformSelection.SaveSettings; after that the object destroys itself at once. The
 * flash uses real-time waits, so it runs even while game time is stopped. The message is rescaled
 * in whole steps whenever the screen height changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class ZoomMessage : MonoBehaviour {

    protected int lastHeight;

    public static int timesShown = 0;

    public GameObject targetMessage;
    public float initialDisplay = 2.0f;
    public float hiddenTime = 0.15f;

    private void Start()
    {
        targetMessage.SetActive(false);
        if (timesShown < 3)
        {
            timesShown++;
            PlatformSelection.SaveSettings(false);
            //UI scaling
            UpdateScaleOnResolutionChange();
            StartCoroutine(Flash());
        } else
        {
            Destroy(gameObject);
        }
    }

    protected void UpdateScaleOnResolutionChange()
    {
        lastHeight = Screen.height;
        // Heights below 540 give scale 1, 540 to 939 give 2 and 1080 gives 3.
        int newScale = (Screen.height - 140) / 400 + 1;
        Vector3 newVec = new Vector3(newScale, newScale, 1);
        targetMessage.GetComponent<RectTransform>().localScale = newVec;
    }

    private void Update()
    {
        if (Screen.height != lastHeight)
        {
            UpdateScaleOnResolutionChange();
        }
    }

    /// <summary>
    /// With the defaults the hint appears at 0.5 s and hides for 0.15 s at 2.5, 4.65 and 6.8 s. The
    /// object is destroyed at 6.95 s, after 0.5 + 3 × 2.15 seconds.
    /// </summary>
    protected IEnumerator Flash()
    {
        yield return new WaitForSecondsRealtime(0.5f);
        targetMessage.SetActive(true);
        //first flash sequence
        for (int b = 0; b < 1; b++)
        {
            for (int i = 0; i < 3; i++)
            {
                yield return new WaitForSecondsRealtime(initialDisplay);
                targetMessage.SetActive(false);
                yield return new WaitForSecondsRealtime(hiddenTime);
                targetMessage.SetActive(true);
            }

            initialDisplay = hiddenTime;
        }

        //done turn this guy off
        targetMessage.SetActive(false);

        Destroy(gameObject);
    }
}
