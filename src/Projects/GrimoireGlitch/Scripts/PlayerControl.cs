using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A class that lets the player walk, jump, land and shoot from the input.
/// Assumes its gameobject has a Player attached.
/// </summary>
public class PlayerControl : MonoBehaviour
{
	/// <summary>
	/// Horizontal speed while walking.
	/// </summary>
	public float moveSpeed = 60f;

	/// <summary>
	/// Vertical speed given by a jump.
	/// </summary>
	public float jumpSpeed = 150f;

	/// <summary>
	/// The Bullet prefab and the speed it is fired at.
	/// </summary>
	public GameObject bulletPrefab;
	public float bulletSpeed = 200f;

	/// <summary>
	/// Sound played when the player lands.
	/// </summary>
	public AudioClip landSound;

	/// <summary>
	/// Which way the player faces.
	/// </summary>
	[HideInInspector]
	public bool facingRight = true;

	/// <summary>
	/// Set by PlayerAnimatorBehavior while the "Walk" state plays.
	/// </summary>
	[HideInInspector]
	public bool walking;

	/// <summary>
	/// Cached components.
	/// </summary>
	protected Player player;
	protected Rigidbody2D rb;
	protected Animator anim;
	protected AudioSource audioSrc;
	protected Collider2D playerCollider;

	/// <summary>
	/// The solid colliders the player stands on.
	/// </summary>
	protected HashSet<Collider2D> groundColliders = new HashSet<Collider2D>();



	void Awake()
	{
		player = GetComponent<Player>();
		rb = GetComponent<Rigidbody2D>();
		anim = GetComponent<Animator>();
		audioSrc = GetComponent<AudioSource>();
		playerCollider = GetComponent<Collider2D>();
	}



	void Update()
	{
		// Returning early leaves the rigidbody's velocity untouched, so the last horizontal speed
		// stays until control comes back.
		if (player.isDying || GUIManager.guiShown || GUIManager.Instance.blockGui)
			return;

		// Walk and turn.
		float h = Input.GetAxis("Horizontal");
		// Only x is set; y is kept so gravity and jumps carry on.
		rb.velocity = new Vector2(h * moveSpeed, rb.velocity.y);
		if ((h > 0f && !facingRight) || (h < 0f && facingRight))
			Flip();
		anim.SetBool("Moving", h != 0f);

		// Jump only while standing.
		bool grounded = UpdateGrounded();
		// GetButtonDown is true only on the press frame, so holding Jump does not jump again on
		// landing.
		if (grounded && Input.GetButtonDown("Jump"))
			rb.velocity = new Vector2(rb.velocity.x, jumpSpeed);
		anim.SetBool("Jump", !grounded);

		// Shoot while there are bullets left.
		if (Input.GetButtonDown("Fire1") && GameProgress.Instance.Bullets > 0)
			Shoot();
	}



	/// <summary>
	/// Turns the player around, along with its children.
	/// </summary>
	void Flip()
	{
		facingRight = !facingRight;
		Vector3 scale = transform.localScale;
		// Negating x mirrors the children along with the player. facingRight must change with it,
		// or the next turn goes the wrong way.
		scale.x *= -1f;
		transform.localScale = scale;
	}



	/// <summary>
	/// Fires a bullet the way the player faces.
	/// </summary>
	void Shoot()
	{
		GameProgress.Instance.Bullets--;
		GameProgress.Instance.currentShots++;
		GameObject bullet = Instantiate(bulletPrefab, transform.position, Quaternion.identity);
		bullet.GetComponent<Rigidbody2D>().velocity = new Vector2(facingRight ? bulletSpeed : -bulletSpeed, 0f);
		bullet.GetComponent<Bullet>().player = player;
		// The bullet starts at the player's position, inside the player's collider; without this
		// it would hit the player at once.
		Physics2D.IgnoreCollision(bullet.GetComponent<Collider2D>(), playerCollider);
		anim.SetTrigger("Shoot");
		player.ShowBullets();
	}



	/// <summary>
	/// Called by PlayerAnimatorBehavior when the "Land" state starts.
	/// </summary>
	public void Land()
	{
		audioSrc.PlayOneShot(landSound);
	}



	/// <summary>
	/// Drops the ground colliders that are no longer solid and returns whether the player stands on any.
	/// </summary>
	public bool UpdateGrounded()
	{
		// A collider that was disabled or deactivated while touched is dropped here, so it stops
		// counting as ground.
		groundColliders.RemoveWhere(c => !c.enabled || !c.gameObject.activeInHierarchy);
		return groundColliders.Count > 0;
	}



	/// <summary>
	/// Whether the player stands on the given collider.
	/// </summary>
	public bool CheckGroundedOn(Collider2D c)
	{
		return groundColliders.Contains(c);
	}



	void OnCollisionEnter2D(Collision2D collision)
	{
		// Enter is handled as a stay, so the player counts as grounded from the landing frame on.
		OnCollisionStay2D(collision);
	}



	void OnCollisionStay2D(Collision2D collision)
	{
		// Standing on it if a contact normal points up at the player.
		if (System.Array.Exists(collision.contacts, contact => contact.normal.y > 0.5f))
			groundColliders.Add(collision.collider);
		else
			groundColliders.Remove(collision.collider);
	}



	void OnCollisionExit2D(Collision2D collision)
	{
		groundColliders.Remove(collision.collider);
	}
}
