using UnityEngine;
using System.Collections;

/// <summary>
///  A class that controls the behavior of the Bullet prefab.
/// </summary>
public class Bullet : MonoBehaviour
{
	public GameObject impactPrefab;
	public Player player;
	protected AudioSource audioSrc;
	// The time the bullet exists, in seconds, if it doesn't collide with anything else.
	public float timeToLive = 10f;
	// The time the bullet exists, in seconds, after it collides with something.
	public float impactLife = 0.25f;



	void Start()
	{
		StartCoroutine(AutoDestroy());
		audioSrc = GetComponent<AudioSource>();
	}



	void OnTriggerEnter2D(Collider2D collision)
	{
		// Kill enemies, break destructible objects.
		if (collision.tag.Equals("Enemy"))
			collision.GetComponent<Damager>().Die();
		else if (collision.tag.Equals("Destructible"))
			collision.GetComponent<Destructible>().Break();
		// Ignore respawn points and shakers.
		else if (collision.GetComponent<RespawnPoint>() != null || collision.GetComponent<Shaker>() != null)
			return;
		
		// If it hit something, play the sound and display the explosion.
		StopAllCoroutines();
		// The bullet is hidden and disabled rather than destroyed at once, so its AudioSource can
		// keep playing the impact sound.
		GetComponent<Renderer>().enabled = false;
		GetComponent<Collider2D>().enabled = false;
		GetComponent<Rigidbody2D>().velocity = Vector2.zero;
		// Destruction waits for the clip length plus 0.1 seconds so the sound can finish.
		Destroy(gameObject, audioSrc.clip.length + 0.1f);
		audioSrc.Play();
		// The impact is parented to the bullet, so it is also destroyed with the bullet if
		// impactLife runs past the clip.
		GameObject impact = Instantiate(impactPrefab, transform);
		Destroy(impact, impactLife);
	}



	protected IEnumerator AutoDestroy()
	{
		yield return new WaitForSeconds(timeToLive);
		Destroy(gameObject);
	}
}
