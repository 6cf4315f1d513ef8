/*
 * Kills the player on trigger contact and, when vulnerable, can itself be killed and respawned. A
 * vulnerable damager registers with its LevelScreen on Start. Die plays the death animation,
 * disables the collider, optionally blinks the sprite out and reports the kill, and Respawn undoes
 * that. During both transitions the Animator is forced to animate off-screen, and coroutines later
 * switch it back to full culling; their handles are kept so a later transition can cancel a
 * pending reset.
 */
using UnityEngine;
using System.Collections;

public class Damager : MonoBehaviour
{
    public bool isVulnerable;
    public Player.DeathDirection deathDirection = Player.DeathDirection.Down;
    public bool doesDamage = true;
    public bool hideOnKill;
    public float onKillHideDelay = 1.0f;
    public LevelScreen myLevel;

    Animator anim;
    protected Coroutine deathCullingCoroutine;
    protected Coroutine respawnCullingCoroutine;

    [HideInInspector]
    public bool isDead;

    /// <summary>
    /// The Animator is only fetched for vulnerable damagers, and Die and Respawn only touch it
    /// under the same check.
    /// </summary>
    private void Awake()
    {
        if (isVulnerable)
            anim = GetComponent<Animator>();
    }

    protected virtual void Start()
    {
        if (isVulnerable)
        {
            if (myLevel != null)
            {
                myLevel.RegisterEnemy(this);
            } else
            {
                Debug.LogWarning("Missing parent level screen for damager: " + gameObject.name);
            }
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // Skips a player that is already dying so one contact does not call Die on it again.
        if (doesDamage && collision.tag.Equals("Player") && !collision.gameObject.GetComponent<Player>().isDying)
        {
            collision.GetComponent<Player>().Die(deathDirection);
        }
    }

    /// <summary>
    /// Earlier culling coroutines are stopped before the new one starts, so a pending reset from an
    /// earlier respawn cannot cull the death animation. Non-vulnerable damagers ignore the call.
    /// </summary>
    public virtual void Die()
    {
        if (isVulnerable)
        {
            isDead = true;
            anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            anim.SetTrigger("Die");
            StopCullingCoroutines();
            deathCullingCoroutine = StartCoroutine(ResetCullingModeDeath());
            StartCoroutine(DoVibrate());

            GetComponent<Collider2D>().enabled = false;
            if (hideOnKill)
            {
                StartCoroutine(Hide());
            }
            if (GetComponent<AudioSource>() != null)
                GetComponent<AudioSource>().Play();
            // Only harmful enemies add to the kill count.
            if (doesDamage)
                GameProgress.Instance.KillEnemy();
        }
    }

    /// <summary>
    /// Harmless damagers request the low-amplitude motor and harmful ones the high one;
    /// VibrationManager raises the 0.05 s request to its 0.25 s minimum.
    /// </summary>
    protected IEnumerator DoVibrate()
    {
        yield return new WaitForSeconds(0.02f);
        VibrationManager.Vibrate(!doesDamage, 0.05f);
    }

    private void StopCullingCoroutines()
    {
        if (deathCullingCoroutine != null)
        {
            StopCoroutine(deathCullingCoroutine);
        }
        if (respawnCullingCoroutine != null)
        {
            StopCoroutine(respawnCullingCoroutine);
        }
    }

    /// <summary>
    /// Keeps AlwaysAnimate for 2 seconds so the death animation plays out even off-screen, then
    /// restores full culling.
    /// </summary>
    protected IEnumerator ResetCullingModeDeath()
    {
        yield return new WaitForSeconds(2.0f);

        //after arrow removed or deactivated
        anim.cullingMode = AnimatorCullingMode.CullCompletely;
    }

    /// <summary>
    /// Waits a single frame after the Respawn trigger before culling is restored.
    /// </summary>
    protected IEnumerator ResetCullingModeRespawn()
    {
        yield return null;

        //after arrow removed or deactivated
        anim.cullingMode = AnimatorCullingMode.CullCompletely;
    }

    /// <summary>
    /// After onKillHideDelay the renderer blinks off and on twice at 0.2 s steps and then stays
    /// hidden; with the 1.0 s default the sprite is gone 1.8 s after death.
    /// </summary>
    protected IEnumerator Hide()
    {
        yield return new WaitForSeconds(onKillHideDelay);

        for (int j = 0; j < 2; j++)
        {
            GetComponent<Renderer>().enabled = false;
            yield return new WaitForSeconds(0.2f);
            GetComponent<Renderer>().enabled = true;
            yield return new WaitForSeconds(0.2f);
        }

        GetComponent<Renderer>().enabled = false;
    }

    /// <summary>
    /// With hideOnKill, StopAllCoroutines halts a pending Hide that would otherwise disable the
    /// renderer re-enabled here. It also halts the culling coroutines, which is why both handles
    /// are cleared.
    /// </summary>
    public virtual void Respawn()
    {
        if (isVulnerable && isDead)
        {
            isDead = false;
            GetComponent<Collider2D>().enabled = true;
            GetComponent<Renderer>().enabled = true;
            if (hideOnKill)
            {
                StopAllCoroutines();
                deathCullingCoroutine = null;
                respawnCullingCoroutine = null;
            }
            anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
            anim.SetTrigger("Respawn");
            StopCullingCoroutines();
            respawnCullingCoroutine = StartCoroutine(ResetCullingModeRespawn());
        }
    }

    /// <summary>
    /// OnValidate and Reset run in the editor, so myLevel is refilled from the nearest parent
    /// LevelScreen whenever the component is edited or added. Non-vulnerable damagers keep whatever
    /// is assigned.
    /// </summary>
    private void OnValidate()
    {
        FindParentLevel();
    }

    private void Reset()
    {
        FindParentLevel();
    }

    protected void FindParentLevel()
    {
        if (isVulnerable)
        {
            myLevel = gameObject.GetComponentInParent<LevelScreen>();
        }
    }
}
