using UnityEngine;
using System.Collections;

/// <summary>
/// A class that has a reset function that, when called, resets the object to its initial position and state.
/// Please note that Unity's built in methods like Awake and Start are not called again when the object resets.
/// </summary>
public abstract class Respawnable : MonoBehaviour
{
	// Whether this object is moving, and should be automatically respawned when the screen loads.
	public bool isMoving;
	// Save the containing level to this object.
	public LevelScreen myLevel;
	protected Animator respawnableAnim;



	protected virtual void Start()
	{
		// Start forces a reset to the initial state. myLevel must be non-null; OnValidate and
		// Reset fill it in the editor.
		respawnableAnim = GetComponent<Animator>();
		isMoving = false;
		Respawn(true);
		myLevel.RegisterRespawnable(this);
	}

	protected virtual void Update() { }

	protected virtual void FixedUpdate() { }



	public virtual void OnLevelScreenEnter()
	{
		isMoving = true;
	}



	public void OnLevelScreenExit()
	{
		Respawn();
	}



	public virtual void Respawn(bool forceRespawn = false)
	{
		// A forced respawn leaves isMoving unchanged.
		if (!forceRespawn)
			isMoving = false;
		
		// Sometimes the animator disables after a respawn, probably because of its culling mode.
		// The culling mode is briefly switched to always animate, then restored after the next frame.
		if (respawnableAnim != null)
		{
			respawnableAnim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
			StartCoroutine(ResetAnimatorCulling());
		}
	}



	protected IEnumerator ResetAnimatorCulling()
	{
		yield return null;
		// Culling is restored to CullCompletely, not to the previous mode.
		if (respawnableAnim != null)
			respawnableAnim.cullingMode = AnimatorCullingMode.CullCompletely;
	}



	void OnValidate()
	{
		FindParentLevel();
	}



	void Reset()
	{
		FindParentLevel();
	}



	protected void FindParentLevel()
	{
		// This is null when no LevelScreen is above the object in the hierarchy.
		myLevel = gameObject.GetComponentInParent<LevelScreen>();
	}
}
