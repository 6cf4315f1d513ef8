/*
 * Shakes the camera, optionally rumbles and plays the tail of its audio clip whenever an
 * Enemy-tagged collider enters its trigger.
 */
using UnityEngine;
using System.Collections;

public class Shaker : MonoBehaviour
{
    public CameraFollow.ScreenShake shakeDirection = CameraFollow.ScreenShake.Vertical;
    public float shakeTime = 0.2f;
    public bool vibrate = true;
    public float vibrateTime = 0.1f;

    protected AudioSource myAudio;
    public float audioTime = 0.15f;

    private void Awake()
    {
        myAudio = GetComponent<AudioSource>();
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Enemy"))
        {
            CameraFollow.Shake(this.shakeDirection, this.shakeTime);
            if (this.vibrate)
            {
                StartCoroutine(DoVibrate());
            }

            // Starts playback audioTime seconds before the clip's end, so only its last 0.15 s
            // plays by default.
            myAudio.time = myAudio.clip.length - audioTime;
            myAudio.Play();
        }
    }

    /// <summary>
    /// The rumble starts 0.1 s after the hit and goes to the low motor.
    /// </summary>
    protected IEnumerator DoVibrate()
    {
        yield return new WaitForSeconds(0.1f);
        VibrationManager.Vibrate(true, vibrateTime);
    }
}
