using UnityEngine;
using System.Collections;

/// <summary>
/// Class which if added to an object with a collider can activate another object only if the player has collected a number of collectibles.
/// </summary>
public class DemoActivator : MonoBehaviour {

    /// <summary>
    /// The number of collectibles to have been collected to activate objectToActivate.
    /// </summary>
    public Collectible[] neededCollectibles;
    /// <summary>
    /// The game object to activate when the needed amount of collectibles is reached.
    /// </summary>
    public GameObject objectToActivate;
    /// <summary>
    /// When checked, move objectToActivate to newPos, otherwise, activate it.
    /// </summary>
    public bool reposition;
    /// <summary>
    /// The new, localized position for objectToActivate.
    /// </summary>
    public Vector3 newPos;
    /// <summary>
    /// Delay before activating the target (disable it if set to 0).
    /// </summary>
    public float activationDelay;
    /// <summary>
    /// When checked, the target object will be activated and viceversa.
    /// </summary>
    public bool activate = true;
    /// <summary>
    /// Internal flag to avoid checking if player has the needed collectibles when we already checked.
    /// </summary>
    protected bool activated;
	
	/// <summary>
    /// At the beginning, make sure all game objects have the booleans set, and deactivate any objects to be activated if needed.
    /// </summary>
	void OnEnable () {
        if (objectToActivate == null)
        {
            // Set the gameobject to activate to this object if none is given.
            objectToActivate = this.gameObject;
        }
        // In the demo, an empty list activates the target right away, after activationDelay if one
        // is set. Otherwise, unless repositioning, the target is put in the opposite of its final
        // state.
        if (GameProgress.isDemo && neededCollectibles.Length <= 0)
        {
            ActivateTarget();
        } else if (!reposition)
        {
            objectToActivate.SetActive(!activate);
        }
        // With no collectibles to wait for, activated is set so Update never checks the list.
        if (neededCollectibles.Length <= 0)
        {
            // No needed collectibles, set as already activated.
            activated  = true;
            return;
        }

        activated = false;
        if (!reposition)
        {
            objectToActivate.SetActive(!activate);
        }
	}

    /// <summary>
    /// Periodically check if the needed amount of collectibles are collected, so we can activate the target object.
    /// </summary>
    void Update()
    {
        // Outside the demo the component disables itself on its first Update. The list is then
        // never checked, and the target keeps the state OnEnable gave it.
        if (!GameProgress.isDemo)
        {
            this.enabled = false;
            return;
        }
        // activated latches: once it is set, the list is not checked again until the next
        // OnEnable.
        if (!activated && neededCollectibles.Length > 0)
        {
            activated = true;
            // Every listed collectible must be collected, and the loop stops at the first one that
            // is not.
            foreach (Collectible collectible in neededCollectibles) {
                activated &= collectible.collected;
                if (!activated)
                {
                    break;
                }
            }
            if (activated)
            {
                ActivateTarget();
            }
        }
    }

    /// <summary>
    /// Coroutine to introduce a delay in the activation of the target gameobject.
    /// </summary>
    /// <returns>The activation.</returns>
    protected IEnumerator DelayedActivation()
    {
        // WaitForSeconds runs on scaled time, so the delay barely advances while the game is
        // paused at timeScale 0.00001.
        yield return new WaitForSeconds(activationDelay);
        DoActivation();
    }

    /// <summary>
    /// Choose to do an inmediate or a delayed activation of the target gameobject.
    /// </summary>
    protected void ActivateTarget()
    {
        // A zero or negative delay activates in the same frame.
        if (activationDelay > 0)
        {
            StartCoroutine(DelayedActivation());
        } else
        {
            DoActivation();
        }
    }

    /// <summary>
    /// Performs the activation of the target gameobject (activate or moved)
    /// </summary>
    protected void DoActivation()
    {
        // With reposition set, only the local position changes and the active state is left alone.
        // Otherwise, activate false deactivates the target.
        if (!reposition)
        {
            objectToActivate.SetActive(activate);
        } else
        {
            objectToActivate.transform.localPosition = newPos;
        }
    }
}
