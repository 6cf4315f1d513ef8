using UnityEngine;
using System.Collections;

/// <summary>
/// A class that can be used by a gameobject to check the status of the game, collect coins, etc.
/// Assumes its gameobject has a PlayerControl attached.
/// </summary>
public class Player : MonoBehaviour
{
	public enum DeathDirection { Up, Down, Left, Right }
	public bool isDying;
	public Vector2 dieForce = new Vector2(50f, 100f);
	public AudioClip deathSound;
	public GameObject bulletEmpty1, bulletEmpty2, bulletIcon1, bulletIcon2;
	// Variables for the current game progress.
	[HideInInspector]
	public GameProgress gameStats;
	[HideInInspector]
	public Vector3 respawnPoint;
	protected PlayerControl playerControl;
	protected int originalSortingOrder;
	protected bool showingBullets;
	protected Coroutine bulletsCoroutine;



	void Start()
	{
		respawnPoint = transform.position;
		playerControl = GetComponent<PlayerControl>();
		gameStats = GameProgress.Instance;
		// Bullets are refilled to a full clip on every Start.
		gameStats.Bullets = gameStats.bulletClip;
		originalSortingOrder = GetComponent<SpriteRenderer>().sortingOrder;
	}



	protected IEnumerator DoVibrate()
	{
		// The vibration is delayed by one frame.
		yield return null;
		VibrationManager.Vibrate(amplitudeLow: false, duration: 0.1f);
	}



	public void Die(DeathDirection direction)
	{
		GameProgress.Instance.currentDeaths++;
		isDying = true;
		// The collider is disabled so nothing else hits the player during the death sequence.
		GetComponent<Collider2D>().enabled = false;
		// Get rid of any triggers that could cause weird behavior during transition.
		Animator playerAnim = GetComponent<Animator>();
		playerAnim.ResetTrigger("Respawn");
		playerAnim.ResetTrigger("Shoot");
		playerAnim.SetBool("Moving", false);
		playerAnim.SetBool("Jump", false);
		playerAnim.SetTrigger("Die");
		StartCoroutine(DoVibrate());
		// The shake runs opposite to the hit side. The vertical branches override it for Up and
		// Down deaths.
		CameraFollow.ScreenShake shakeDir = CameraFollow.ScreenShake.Left;
		// Render in front of everything.
		GetComponent<SpriteRenderer>().sortingOrder = 7;
		// Play the sound.
		GetComponent<AudioSource>().PlayOneShot(deathSound);

		// Calculate the death sequence's direction depending on the parameter.
		float xMult = 1;
		float yMult = 1;
		// For vertical directions, make the player fly the way he's facing.
		if (direction == DeathDirection.Left)
		{
			xMult = 1f;
			shakeDir = CameraFollow.ScreenShake.Right;
		}
		else if (direction == DeathDirection.Right)
		{
			xMult = -1f;
			shakeDir = CameraFollow.ScreenShake.Left;
		}
		else
			xMult = (GetComponent<PlayerControl>().facingRight ? 1f : -1f);

		// For horizontal deaths, a player rising faster than 0.1 gets the -0.1 vertical
		// multiplier.
		if (direction == DeathDirection.Down)
		{
			yMult = 1f;
			shakeDir = CameraFollow.ScreenShake.Up;
		}
		else if (direction == DeathDirection.Up)
		{
			// An Up death gives only a slight downward push and 1.5 times the horizontal push.
			yMult = -0.1f;
			xMult *= 1.5f;
			shakeDir = CameraFollow.ScreenShake.Down;
		}
		// For horizontal directions, offset the player using its movement direction.
		else
			yMult = (GetComponent<Rigidbody2D>().velocity.y <= 0.1f ? 1f : -0.1f);
		
		// Shake the screen.
		CameraFollow.Shake(shakeDir, 0.01f);
		
		// Zero the rigidbody's force and apply the death one.
		GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		// With dieForce (50, 100), a Right death while falling gives an impulse of (-50, 100).
		GetComponent<Rigidbody2D>().AddForce(new Vector2(dieForce.x * xMult, dieForce.y * yMult), ForceMode2D.Impulse);
		StartCoroutine(CheckFinishedDying());
	}



	IEnumerator CheckFinishedDying()
	{
		var renderer = GetComponent<Renderer>();
		// The player respawns only once the renderer is seen by no camera, plus 0.2 seconds.
		while (renderer.isVisible)
			yield return null;
		
		yield return new WaitForSeconds(0.2f);
		Respawn();
	}



	public void Respawn()
	{
		isDying = false;

		// Move the player back to its respawn point, at rest.
		transform.position = respawnPoint;
		GetComponent<Rigidbody2D>().velocity = Vector2.zero;

		// Restore player visibility and collider.
		GetComponent<SpriteRenderer>().sortingOrder = originalSortingOrder;
		GetComponent<Collider2D>().enabled = true;
		GetComponent<Animator>().SetTrigger("Respawn");
	}



	public void CollectCoin(Coin coin, bool save = true)
	{
		// The respawn point is 10 units above the coin. Guardians use their own position
		// unchanged.
		SetRespawnPoint(coin.transform.position + new Vector3(0, 10, 0));
		gameStats.CollectCoin(coin, save);
	}


	public void CollectBullets(Bullets bullets)
	{
		gameStats.Bullets = gameStats.bulletClip;
		ShowBullets(true);
		SetRespawnPoint(bullets.transform.position + new Vector3(0, 10, 0));
		gameStats.SaveProgress(forceNowIfDirty: false);
	}



	public void CollectGem(Gem gem, bool save = true)
	{
		gameStats.CollectGem(gem, save);
	}



	public void CollectAmulet(Amulet amulet)
	{
		SetRespawnPoint(amulet.transform.position + new Vector3(0, 10, 0));
		gameStats.CollectAmulet(amulet);
	}



	public void CollectGuardian(Guardian guardian, bool save = true)
	{
		SetRespawnPoint(guardian.transform.position + new Vector3(0, 0, 0));
		gameStats.CollectGuardian(guardian, save);
	}



	public void SetRespawnPoint(Vector3 newPosition)
	{
		respawnPoint = newPosition;
	}



	public void ShowBullets(bool force = false)
	{
		// Empty markers show for the slots that bullets do not fill.
		bulletEmpty1.SetActive(GameProgress.Instance.Bullets < 1);
		bulletEmpty2.SetActive(GameProgress.Instance.Bullets < 2);
		
		// A blink already running is not restarted unless forced.
		if (!showingBullets || force)
		{
			if (bulletsCoroutine != null)
				StopCoroutine(bulletsCoroutine);
			bulletsCoroutine = StartCoroutine(ShowBulletsCoroutine());
		}
	}



	IEnumerator ShowBulletsCoroutine()
	{
		showingBullets = true;
		bulletIcon1.SetActive(true);
		bulletIcon2.SetActive(true);
		// Icons are hidden, shown, then hidden. The steps use real time, so the blink continues
		// under slow motion, but the first 0.3-second wait is scaled.
		yield return new WaitForSeconds(0.3f);
		for (int i = 1; i < 4; i++)
		{
			bulletIcon1.SetActive(i % 2 == 0);
			bulletIcon2.SetActive(i % 2 == 0);
			yield return new WaitForSecondsRealtime(0.2f);
		}
		showingBullets = false;
	}
}
