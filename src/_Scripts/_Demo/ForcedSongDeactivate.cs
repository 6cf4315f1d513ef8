/*
 * When an enabled collider tagged Player enters this trigger, the music manager's forced song is
 * faded out if one is playing.
 */
using UnityEngine;

public class ForcedSongDeactivate : MonoBehaviour {
    
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.gameObject.CompareTag("Player") && collision.enabled)
        {
            // Ordinary music is left untouched.
            if (MusicManager.Instance.IsPlayingForcedSong())
            {
                MusicManager.Instance.ForceFadeOutSong();
            }
        }
        
    }

}
