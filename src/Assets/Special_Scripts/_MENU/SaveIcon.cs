/*
 * Shows a saving indicator through a static Show call and hides it shortly after saving ends. The
 * scene instance registers itself in Awake. Show(true) displays the container at once and cancels
 * any pending hide, while Show(false) starts a 0.8 s countdown that a looping coroutine runs in
 * unscaled time. The container is rescaled in whole steps whenever the screen height changes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class SaveIcon : MonoBehaviour {

    private static SaveIcon instance;

    public GameObject saveContainer;
    protected int lastHeight;

    //timer
    protected float timeUntilHide;
    protected const float waitBeforeHide = 0.8f;

    private void Awake()
    {
        instance = this;
        Hide();
    }

    private void Start()
    {
        //UI scaling
        UpdateScaleOnResolutionChange();

        StartCoroutine(DelayedHide());
    }

    /// <summary>
    /// Integer division gives whole scale steps: heights below 540 give 1, 540 to 939 give 2 and
    /// 940 to 1339 give 3. For example, 1080 gives 940 / 400 + 1 = 3.
    /// </summary>
    protected void UpdateScaleOnResolutionChange()
    {
        lastHeight = Screen.height;
        int newScale = (Screen.height - 140) / 400 + 1;
        Vector3 newVec = new Vector3(newScale, newScale, 1);
        saveContainer.GetComponent<RectTransform>().localScale = newVec;
    }

    private void Update()
    {
        if (Screen.height != lastHeight)
        {
            UpdateScaleOnResolutionChange();
        }
    }

    /// <summary>
    /// Calls made before an instance has woken are ignored.
    /// </summary>
    public static void Show(bool show)
    {
        if (instance != null)
        {
            if (show) {
                instance.timeUntilHide = 0;
                instance.saveContainer.SetActive(show);
            } else
            {
                instance.timeUntilHide = waitBeforeHide;
            }
        }
    }

    protected IEnumerator DelayedHide()
    {
        while(true)
        {
            if (timeUntilHide > 0)
            {
                timeUntilHide -= Time.unscaledDeltaTime;
                if (timeUntilHide <= 0)
                {
                    Hide();
                }
            }

            yield return null;
        }
    }

    protected void Hide()
    {
        saveContainer.SetActive(false);
    }
}
