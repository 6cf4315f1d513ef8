/*
 * Plays shuffled songs built from tagged loop clips, crossfading between two AudioSources so the
 * next loop starts in step with the one that is ending. Start waits until other code fills
 * currentTags, shuffles the song order, calls PlaySong and then runs UpdateMusic. UpdateMusic
 * counts song time, repeats or swaps loops near the tail of each clip, and fades to the next
 * shuffled song once a song's length is used up. Tags from Boss1 onward are forced: once
 * currentTags holds them, ForceFadeOutSong restarts the current song on those loops. FadeOutMusic
 * silences everything by stopping every coroutine.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class MusicManager : MonoBehaviour {
	#region Sub Classes

	[Serializable]
	public class Loop {
		public MusicTag tag;
		public AudioClip clip;
		/// <summary>
		/// Number of passes of this clip before UpdateMusic picks another tag; counting starts at
		/// 1, so a value of 1 or less gives a single pass.
		/// </summary>
		public int loopRepeats = 1;
	}

	[Serializable]
	public class Song {
		/// <summary>
		/// Seconds of unscaled play after which the song fades out, checked only once the current
		/// clip has reached its tail.
		/// </summary>
		public float length;
		public Loop[] loops;
	}

	public enum MusicTag {
		Start,
		Normal,
		Variation,
		Snakes,
		Scorpions,
		Spikes,
		Bats,
		Arrows,
		Platforms,
		// The tags below are never chosen automatically and must be forced from Unity or through code
		Boss1,
		Boss2,
		Boss3,
		Secrets,
		Outro,
		Credits
	};
	#endregion

	/// <summary>
	/// Set in Awake, so Instance returns the last MusicManager to wake.
	/// </summary>
	private static MusicManager instance;
	public bool isDemo;

	public Song[] songs;

	// Don't override this
	public MusicTag[] currentTags;
	
	public float songFadeInTime = 3f;
	public float songFadeOutTime = 5f;
	public float pauseBetweenSongsTime = 5f;

	// Base functionality stuff
	protected AudioSource[] audioSrcs;
	/// <summary>
	/// Index 0 or 1 of the source currently heard; (activeAudioSrc + 1) % 2 is always the other
	/// one.
	/// </summary>
	protected int activeAudioSrc;

	protected int currentSongIndex;
	protected float currentSongTime;
	protected MusicTag currentTag;
	protected MusicTag oldTag;
	protected int currentRepeats;

	protected int shuffleIndex;
	/// <summary>
	/// Play order of song indices; shuffleIndex walks through it and wraps around, and it is never
	/// reshuffled after Start.
	/// </summary>
	protected int[] shuffleList;

	/// <summary>
	/// Raised while FadeOutSong runs so that a running FadeInSong stops instead of pushing the
	/// volume back up.
	/// </summary>
	protected bool fadingOut;

	public static MusicManager Instance {
		get {
			return instance;
		}
	}

	void Awake () {
		instance = this;
	}

	IEnumerator Start () {
		// The object's own AudioSource is source 0, and a second looping source routed to the same
		// mixer group is added as source 1 so loops can crossfade.
		audioSrcs = new AudioSource[2];
		audioSrcs[0] = GetComponent<AudioSource> ();
		audioSrcs[1] = gameObject.AddComponent<AudioSource> ();
		audioSrcs[1].playOnAwake = false;
		audioSrcs[1].loop = true;
		audioSrcs[1].outputAudioMixerGroup = audioSrcs[0].outputAudioMixerGroup;

		if(isDemo) {
			// Demo builds keep only the first two songs, so at least two must be assigned.
			songs = new Song[] { songs[0], songs[1] };
		}

		// Nothing plays until currentTags is filled, since PlaySong reads currentTags[0].
		while (currentTags == null || currentTags.Length == 0) {
			yield return null;
		}

		ShuffleSongs ();
		// The starting point in the shuffled list is random too; later songs follow it in list
		// order.
		shuffleIndex = UnityEngine.Random.Range (0, songs.Length);
		PlaySong (shuffleList[shuffleIndex]);

		// Call the main coroutine
		StartCoroutine (UpdateMusic ());
	}

	protected void ShuffleSongs () {
		// Shuffle playlist
		List<int> unshuffled = new List<int> ();
		shuffleList = new int[songs.Length];
		for (int i = 0; i < songs.Length; i++) {
			unshuffled.Add (i);
		}
		for (int i = 0; i < songs.Length; i++) {
			int randomIndex = UnityEngine.Random.Range (0, unshuffled.Count);
			shuffleList[i] = unshuffled[randomIndex];
			unshuffled.RemoveAt (randomIndex);
		}
	}

	/// <summary>
	/// Returns the first loop whose tag matches. Failing that it returns the last Normal loop in
	/// the song, or null if the song has neither. For example, a song without a Bats loop plays its
	/// Normal loop when Bats is drawn.
	/// </summary>
	protected Loop FindLoop (int songIndex, MusicTag tag) {
		Loop defaultLoop = null;
		foreach (Loop loop in songs[songIndex].loops) {
			if (loop.tag == tag) {
				return loop;
			}
			if (loop.tag == MusicTag.Normal) {
				defaultLoop = loop;
			}
		}
		return defaultLoop;
	}

	protected void PlaySong (int songIndex) {
		currentSongIndex = songIndex;
		currentSongTime = 0f;
		currentTag = MusicTag.Start;
		oldTag = currentTag;
		currentRepeats = 1;
		activeAudioSrc = 0;

		// A forced first tag skips the Start section, giving both sources the clip of one randomly
		// drawn tag. Otherwise source 0 plays Start while source 1 runs Normal at zero volume,
		// aligned from time 0.
		if (IsForcedTag (currentTags[0])) {
			currentTag = currentTags[UnityEngine.Random.Range (0, currentTags.Length)];
			audioSrcs[0].clip = FindLoop (currentSongIndex, currentTag).clip;
			audioSrcs[1].clip = FindLoop (currentSongIndex, currentTag).clip;
		}
		else {
			audioSrcs[0].clip = FindLoop (currentSongIndex, MusicTag.Start).clip;
			audioSrcs[1].clip = FindLoop (currentSongIndex, MusicTag.Normal).clip;
		}

		audioSrcs[0].volume = 1f;
		audioSrcs[1].volume = 0f;
		audioSrcs[0].time = 0f;
		audioSrcs[1].time = 0f;
		audioSrcs[0].Play ();
		audioSrcs[1].Play ();

		StartCoroutine (FadeInSong ());
	}

	/// <summary>
	/// Raises the active source linearly over songFadeInTime unscaled seconds; with 3 s, the volume
	/// is 0.5 after 1.5 s.
	/// </summary>
	IEnumerator FadeInSong () {
		float currentFadeTime = 0f;
		while (currentFadeTime < songFadeInTime) {
			if (fadingOut) {
				yield break;
			}
			currentFadeTime += Time.unscaledDeltaTime;
			audioSrcs[activeAudioSrc].volume = currentFadeTime / songFadeInTime;
			yield return null;
		}
		audioSrcs[activeAudioSrc].volume = 1f;
	}

	/// <summary>
	/// Stopping every coroutine also ends UpdateMusic, so no further song starts after this fade.
	/// </summary>
	public void FadeOutMusic () {
		StopAllCoroutines ();
		StartCoroutine (FadeOutSong ());
	}

	public bool IsPlayingForcedSong () {
		return IsForcedTag (currentTag);
	}

	/// <summary>
	/// Does nothing while the current tag is already in currentTags. Otherwise UpdateMusic is
	/// replaced by a fade, a 0.5 s real-time gap and a restart of the same song.
	/// </summary>
	public void ForceFadeOutSong () {
		if (IsAlreadyPlaying ()) {
			// Already playing the right song
			return;
		}
		StopAllCoroutines ();
		StartCoroutine (FadeOutSongAndRestart ());
	}

	public bool IsAlreadyPlaying () {
		bool alreadyPlaying = false;
		foreach (MusicTag tag in currentTags) {
			if (currentTag == tag) {
				alreadyPlaying = true;
				break;
			}
		}
		return alreadyPlaying;
	}

	IEnumerator FadeOutSongAndRestart () {
		// Waits until Start has created both sources and given them clips, so this can run before
		// the music begins.
		while (audioSrcs == null || audioSrcs[0] == null || audioSrcs[1] == null || audioSrcs[0].clip == null || audioSrcs[1].clip == null) {
			yield return null;
		}

		if (IsAlreadyPlaying ()) {
			// Already playing the right song
			yield break;
		}

		yield return StartCoroutine (FadeOutSong ());
		yield return new WaitForSecondsRealtime (0.5f);
		// PlaySong reads currentTags again, so a forced tag the caller placed there is what plays
		// now.
		PlaySong (currentSongIndex);
		StartCoroutine (UpdateMusic ());
	}

	/// <summary>
	/// Mutes the other source, then fades the active one over a fixed 0.8 s without ever raising
	/// it. At 0.4 s the target is 0.5, so a source already at 0.3 stays at 0.3.
	/// </summary>
	IEnumerator FadeOutSong () {
		float currentFadeTime = 0f;
		audioSrcs[(activeAudioSrc + 1) % 2].volume = 0f;
		fadingOut = true;
		while (currentFadeTime < 0.8f) {
			currentFadeTime += Time.unscaledDeltaTime;
			audioSrcs[activeAudioSrc].volume = Mathf.Min (Mathf.Clamp01 (0.8f - currentFadeTime) / 0.8f, audioSrcs[activeAudioSrc].volume);
			yield return null;
		}
		audioSrcs[activeAudioSrc].volume = 0f;
		fadingOut = false;
	}

	IEnumerator UpdateMusic () {
		while (true) {
			// Still on the first loop section
			if (audioSrcs[activeAudioSrc].time < audioSrcs[activeAudioSrc].clip.length * 0.9f) {
				currentSongTime += Time.unscaledDeltaTime;
				yield return null;
			}
			// Started rotating sources
			else if (currentSongTime < songs[currentSongIndex].length) {
				// Try another repeat for this type
				if (currentRepeats < FindLoop (currentSongIndex, currentTag).loopRepeats) {
					currentRepeats++;
					// Wait for the current loop part to finish
					while (audioSrcs[activeAudioSrc].time >= audioSrcs[activeAudioSrc].clip.length * 0.9f) {
						currentSongTime += Time.unscaledDeltaTime;
						yield return null;
					}
				}
				// Switch to another type
				else {
					if (IsForcedTag (currentTag)) {
						// Our time is up. Add a wait at the end (which also removes the fade out)
						currentSongTime = songs[currentSongIndex].length + 10f;
					}
					else {
						currentRepeats = 1;
						oldTag = currentTag;
						// The checks below can override this draw; for example, a repeated Snakes
						// becomes Normal and a repeated Normal becomes Variation.
						currentTag = currentTags[UnityEngine.Random.Range (0, currentTags.Length)];

						// The start section is always followed by the normal loop
						if (oldTag == MusicTag.Start) {
							currentTag = MusicTag.Normal;
						}
						// Try getting a different tag
						else if (oldTag == currentTag) {
							if (oldTag == MusicTag.Normal) {
								currentTag = MusicTag.Variation;
							}
							else {
								currentTag = MusicTag.Normal;
							}
						}

						activeAudioSrc = (activeAudioSrc + 1) % 2;
						audioSrcs[activeAudioSrc].clip = FindLoop (currentSongIndex, currentTag).clip;
						audioSrcs[activeAudioSrc].Play ();

						// Copying the playhead starts the new loop at the same point as the one
						// fading out.
						audioSrcs[activeAudioSrc].time = audioSrcs[(activeAudioSrc + 1) % 2].time;

						// Fade out this part while waiting
						while (audioSrcs[activeAudioSrc].time >= audioSrcs[activeAudioSrc].clip.length * 0.9f) {
							// Until the new source wraps below 90%, the old source gets ten times
							// the seconds left in the clip and the new source gets the rest. With
							// a 10 s clip at 9.95 s, each is at 0.5. Once the song's length has
							// passed, the new source stays silent.
							currentSongTime += Time.unscaledDeltaTime;

							// Increase the alpha for the new music
							audioSrcs[(activeAudioSrc + 1) % 2].volume = (audioSrcs[activeAudioSrc].clip.length - audioSrcs[activeAudioSrc].time) * 10;
							if (currentSongTime >= songs[currentSongIndex].length) {
								audioSrcs[activeAudioSrc].volume = 0f;
							}
							else {
								audioSrcs[activeAudioSrc].volume = 1f - audioSrcs[(activeAudioSrc + 1) % 2].volume;
							}
							yield return null;
						}
						audioSrcs[(activeAudioSrc + 1) % 2].volume = 0f;
						audioSrcs[activeAudioSrc].volume = 1f;
					}
				}
			}
			// Song time is over
			else {
				// Linear fade over songFadeOutTime unscaled seconds, then a silent pause of
				// pauseBetweenSongsTime before the next song in the shuffled order.
				float currentFadeTime = 0f;
				while (currentFadeTime < songFadeOutTime) {
					currentFadeTime += Time.unscaledDeltaTime;
					audioSrcs[activeAudioSrc].volume = (songFadeOutTime - currentFadeTime) / songFadeOutTime;
					yield return null;
				}
				// Just to make sure
				audioSrcs[(activeAudioSrc + 1) % 2].volume = 0f;
				audioSrcs[activeAudioSrc].volume = 0f;

				yield return new WaitForSecondsRealtime (pauseBetweenSongsTime);

				shuffleIndex = (shuffleIndex + 1) % songs.Length;
				if (IsForcedTag (currentTag)) {
					oldTag = currentTag;
					PlaySong (shuffleList[shuffleIndex]);

					// Draws again so the new song avoids the previous forced tag, taking the next
					// entry on a repeat; with a single entry in currentTags, that tag is kept.
					int index = UnityEngine.Random.Range (0, currentTags.Length);
					currentTag = currentTags[index];

					if (oldTag == currentTag) {
						currentTag = currentTags[(index + 1) % currentTags.Length];
					}
					
					// Both sources are reloaded with the chosen tag's clip and restarted, since
					// this draw replaced the one PlaySong made.
					audioSrcs[0].clip = FindLoop (currentSongIndex, currentTag).clip;
					audioSrcs[1].clip = FindLoop (currentSongIndex, currentTag).clip;
					audioSrcs[0].Play ();
					audioSrcs[1].Play ();
				}
				else {
					PlaySong (shuffleList[shuffleIndex]);
				}
			}
		}
	}

	protected bool IsForcedTag (MusicTag tag) {
		return tag >= MusicTag.Boss1;
	}
}
