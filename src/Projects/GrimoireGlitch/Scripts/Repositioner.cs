using UnityEngine;
using System.Collections;

/// <summary>
/// A class that changes the position of a Sprite renderer to a specific value on respawn.
/// Example: a box destroyed in a puzzle is respawned at its initial position.
/// </summary>
public class Repositioner : Respawnable
{
	// The position used to respawn the object.
	public Vector3 respawnPos;
	// The sprite size used to respawn the object.
	public Vector2 respawnSize;
	// The pressure plate, if any, that when activated this object will not respawn.
	public PressurePlate deactivatingPlate;
	// Whether the gameobject's collider is set to enabled on respawn.
	public bool handleCollider;
	public bool activateCollider = true;



	public override void Respawn(bool forceRespawn)
	{
		// The base call first updates isMoving and the animator culling.
		base.Respawn(forceRespawn);

		if(forceRespawn)
		{
			// A forced respawn, the one made from Start, is applied after three frames. Other
			// respawns apply at once.
			StartCoroutine(DelayedRespawn());
			return;
		}
		
		PerformRespawn();
	}



	IEnumerator DelayedRespawn()
	{
		for (int i = 0; i < 3; i++)
			yield return null;
		PerformRespawn();
	}



	/// <summary>
	/// An activated deactivating plate skips the whole reset, including plates and the collider.
	/// </summary>
	void PerformRespawn()
	{
		// Stop execution if there's a pressure plate that's activated.
		if (deactivatingPlate != null && deactivatingPlate.activated)
			return;

		// First update the position.
		gameObject.transform.localPosition = respawnPos;

		// If there's a sprite renderer, update the size.
		if (gameObject.GetComponent<SpriteRenderer>() != null)
			gameObject.GetComponent<SpriteRenderer>().size = respawnSize;

		// Reset all attached pressure plates.
		PressurePlate[] plates = gameObject.GetComponents<PressurePlate>();
		// Only plates on this same object are reset, not those on children.
		foreach (PressurePlate plate in plates)
			plate.ResetPlate();
		
		// Set the collider's enabled state, if required.
		if (handleCollider)
			gameObject.GetComponent<Collider2D>().enabled = activateCollider;
	}
}
