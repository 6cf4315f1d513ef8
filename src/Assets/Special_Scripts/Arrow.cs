/*
 * Moves a projectile sideways each physics step and resolves its first trigger contact by hiding
 * itself, spawning a timed hit effect, playing its sound and killing a touched Player or Enemy.
 * When independent, a coroutine can later reparent it onto shootTransform, which is then its
 * movement frame.
 */
using UnityEngine;
using System.Collections;

public class Arrow : MonoBehaviour {

    public bool isMoving;
    public float speed;
    public GameObject hitEffect;
    public float hitEffectLife;
    public Vector3 hitEffectOffset;
    public Player.DeathDirection deathDirection = Player.DeathDirection.Down;

    public bool hit = false;


    //to detach its transform
    public float detachTime = 0.2f;
    [HideInInspector]
    public Transform shootTransform;
    [HideInInspector]
    public float currentDetachTime;
    public bool independent;

    void Start()
    {
        if (independent)
        {
            StartCoroutine(Detach());
        }
    }

    /// <summary>
    /// The hit flag plus the disabled collider make only the first contact count. The arrow is
    /// hidden here rather than destroyed.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collision)
    {
        if (!hit)
        {
            hit = true;
            isMoving = false;
            GetComponent<Collider2D>().enabled = false;

            //disable spriterenderer
            gameObject.GetComponent<SpriteRenderer>().enabled = false;

            GameObject hitQuill = Instantiate(hitEffect, transform.TransformPoint(hitEffectOffset), Quaternion.identity);
            Destroy(hitQuill, hitEffectLife);
            GetComponent<AudioSource>().Play();

            if (collision.gameObject.CompareTag("Player"))
            {
                collision.gameObject.GetComponent<Player>().Die(deathDirection);
            }
            else if (collision.gameObject.CompareTag("Enemy"))
            {
                collision.gameObject.GetComponent<Damager>().Die();
            }
        }
    }

    /// <summary>
    /// Translate is relative to the given transform's axes, so the arrow moves along that
    /// transform's negative x; e.g. speed 100 with a 0.02 s fixed step moves 2 units per step.
    /// </summary>
    void FixedUpdate()
    {
        if (isMoving)
        {
            if (independent)
                transform.Translate(new Vector3(-speed * Time.fixedDeltaTime, 0, 0), shootTransform);
            else
                transform.Translate(new Vector3(-speed * Time.fixedDeltaTime, 0, 0), transform.parent);
        }
    }


    /// <summary>
    /// The countdown only runs once currentDetachTime is given a positive value. When it crosses
    /// zero, shootTransform is first moved onto the current parent's position and only then becomes
    /// the parent.
    /// </summary>
    protected IEnumerator Detach()
    {
        while (true)
        {
            if (currentDetachTime > 0)
            {
                currentDetachTime -= Time.deltaTime;
                if (currentDetachTime <= 0)
                {
                    shootTransform.position = transform.parent.position;
                    transform.parent = shootTransform;
                }
            }

            yield return null;
        }
    }
}
