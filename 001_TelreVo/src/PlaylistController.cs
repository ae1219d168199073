/*
 * Plays background music through two AudioSources on one object, cross-fading from one to the
 * other and swapping their roles when a new song starts. All state is static, so the static play,
 * mute and volume calls act on the sources of whichever instance ran Start last. Songs come from
 * MasterAudio's playlist in order, at random from a pool that refills when empty, or from a custom
 * list. FixedUpdate drives the crossfade volumes, auto-advances just before a clip ends, plays a
 * clip queued while both sources were busy, and runs ducking.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo.Ninja.Game.Shared;


[RequireComponent(typeof(AudioSource))]
public class PlaylistController : MonoBehaviour {
	public float crossFadeTime;
	public float masterPlaylistVolume = 1f;
	public float duckedVolumeMultiplier = .5f;
	/// <summary>
	/// Share of a duck spent at the lowered volume before ramping back up; Awake turns 50 into 0.5.
	/// </summary>
	public int duckedTimePercentage = 50;
	public bool showDuckingControls = true;

	
	/// <summary>
	/// activeAudio is the source being heard or faded in; transitioningAudio is the one fading out
	/// or idle. PlayPlaylistSong swaps the two.
	/// </summary>
	private static AudioSource activeAudio, transitioningAudio;
	private static float activeAudioEndVolume, transitioningAudioStartVolume, statCrossFadeTime, originalClipVolume, crossFadeStartTime;
	private static float statPlaylistMasterVolume;
	private static int currentSequentialClipIndex;
	
	private static bool isCrossFading = false;
	private static bool isShuffle = false;
	private static bool isAutoAdvance = false;
	private static bool isLoop = false;
	/// <summary>
	/// Shuffle pool of indices into MasterAudio.PlaylistSettings, holding only entries whose clip
	/// is set.
	/// </summary>
	private static List<int> clipsRemaining = new List<int>();
	private static List<MusicSetting> customPlaylist = new List<MusicSetting>();
	private static bool loopCustomPlaylist = false;
	private static int currentCustomClip = 0;

	/// <summary>
	/// Song requested while both sources still held clips; FixedUpdate plays it once the crossfade
	/// has finished.
	/// </summary>
	private static MusicSetting queuedClip = null;

	// ducking code below
	private enum AudioDuckingMode {
		NotDucking,
		SetToDuck,
		Ducked
	}
	
	/// <summary>
	/// DuckMusicForTime sets SetToDuck, AudioDucking applies the low volume and moves to Ducked,
	/// then returns to NotDucking at the finish time.
	/// </summary>
	private static AudioDuckingMode duckingMode;
	private static float timeToStartUnducking;
	private static float timeToFinishUnducking;
	private static float statDuckedTimePercentage;
	public static float statDuckedVolumeMultiplier;
	
	private static float originalMusicVolume;
	private static float initialDuckVolume;
	private static float duckRange;
	
	private void Awake() {
		duckingMode = AudioDuckingMode.NotDucking;
		// The static methods cannot read instance fields, so the inspector values are copied to
		// statics here.
		statDuckedTimePercentage = duckedTimePercentage * .01f;
		// there is no use of GUILayout in this script
		useGUILayout = false;
		statDuckedVolumeMultiplier = duckedVolumeMultiplier;
		
		statPlaylistMasterVolume = masterPlaylistVolume;
		currentSong = null;
	}

	private void Start() {
		AudioSource[] audios = GetComponents<AudioSource>();
		// Without both sources, activeAudio stays null and every static call stops at
		// SceneHasPlaylistController.
		if (audios.Length < 2) {
            UniversalLogger.LogError("This prefab should have exactly two Audio Source components. Please revert it.");
			return;
		}
		
		statCrossFadeTime = crossFadeTime;
		AudioSource a = audios[0];
		AudioSource b = audios[1];
		
		a.clip = null;
		b.clip = null;

		FillClips();
		
		activeAudio = a;
		transitioningAudio = b;
		
		isShuffle = MasterAudio.PlaylistControl._shuffle;
		isAutoAdvance = MasterAudio.PlaylistControl._autoAdvance;
		isLoop = MasterAudio.PlaylistControl._loopClips;
		
		activeAudio.loop = isLoop;
		transitioningAudio.loop = isLoop;
		currentSequentialClipIndex = 0;

		if (MasterAudio.PlaylistSettings.Count > 0 && MasterAudio.PlaylistControl._startPlaylistOnAwake) {
			PlayNextOrRandom();
		}

        // The stored string means "music enabled" and is read with bool.Parse, so it must be text
        // such as "True" or "False". Muting is its negation.
        if (PlayerPrefs.HasKey("music"))
        {
            string enabled = PlayerPrefs.GetString("music");
            bool value = bool.Parse(enabled);

            MuteMusic(!value);
        }
    }

	private void FixedUpdate() {		
		if (isCrossFading) {
			// Once the incoming source reaches its target, the old source is stopped and cleared,
			// and the duck values are taken from the new volume.
			if (activeAudio.volume >= activeAudioEndVolume) {
				CeaseAudioSource(transitioningAudio);
				isCrossFading = false;
				SetDuckProperties();
			}
			
			// Linear fade: with crossFadeTime 2 and 1 s elapsed, progress is 0.5, so the new
			// source sits at half its target and the old one at half its starting volume.
			float timeProgress = (Time.time - crossFadeStartTime) / crossFadeTime;
			activeAudio.volume = timeProgress * activeAudioEndVolume;
			transitioningAudio.volume = transitioningAudioStartVolume * (1 - timeProgress);
		}
		
		// Clip 120 s, crossfade 2, pitch 1, deltaTime 0.02: at time 117.9 the result is 0.1, not
		// below 0.04; at 117.97 it is 0.03, so the next song starts.
		if (isAutoAdvance && !isLoop && activeAudio.clip != null && activeAudio.clip.length - activeAudio.time - (statCrossFadeTime / activeAudio.pitch) < Time.deltaTime * 2 * activeAudio.pitch) {
			// start early so crossfade will complete before song is over
			// delta time * 2 to make sure there's enough time for the game to advance to the next clip.
			PlayNextOrRandom();
		}
		
		// don't adjust audio volume while crossfading...
		if (isCrossFading) {
			return;
		}

		if (queuedClip != null) {
			// music is awaiting play, because cross fading is in effect and we can't violate it. 
			PlayPlaylistSong(queuedClip);
			queuedClip = null;
		} else {
			// ducking has priority over volume and mute changes
			AudioDucking();
		}
	}
	
	/// <summary>
	/// Shuffle wins over the custom playlist; otherwise the custom list is used only while
	/// loopCustomPlaylist is set.
	/// </summary>
	private static void PlayNextOrRandom() {
		if (!isShuffle) {
			if (!loopCustomPlaylist) {
				PlayNextSong();
			} else {
				PlayNextCustomSong();
			}
		} else {
			PlayRandomSong();
		}
	}

	/// <summary>
	/// The list needs at least one entry. Auto-advance is forced on and looping off, so FixedUpdate
	/// steps through the list.
	/// </summary>
	public static void PlayCustomPlaylist(List<MusicSetting> clips) {
		customPlaylist.Clear();
		
		foreach (MusicSetting clip in clips) {
			customPlaylist.Add(clip);
		}
		
		loopCustomPlaylist = true;
		isAutoAdvance = true;
		isLoop = false;
		
		PlayPlaylistSong(customPlaylist[0]);
	}
	
	/// <summary>
	/// Restores single-track looping for later songs; the sources' own loop flags change only
	/// through SetLoop.
	/// </summary>
	public static void ClearCustomPlaylist() {
		customPlaylist.Clear();
		loopCustomPlaylist = false;
		isAutoAdvance = false;
		isLoop = true;
	}
	
	private static void FillClips() {
		clipsRemaining.Clear();
		
		// make sure all clips aren't empty
		for (int i = 0; i < MasterAudio.PlaylistSettings.Count; i++) {
			AudioClip clip = MasterAudio.PlaylistSettings[i].clip;
			if (clip == null) {
				continue;
			}
			clipsRemaining.Add(i);
		}
	}

	private static MusicSetting currentSong;
	/// <summary>
	/// The new clip goes to whichever source has no clip. A request for the clip already active is
	/// ignored, and if both sources are busy the request is queued.
	/// </summary>
	private static void PlayPlaylistSong(MusicSetting setting) {
		if (activeAudio == null) {
            UniversalLogger.LogError("PlaylistController prefab is not in your scene. Cannot play a song.");
			return;
		}
        
        if (activeAudio.clip == setting.clip)
        {
            UniversalLogger.LogWarning("Playing the same clip");
            return;
        }
        AudioSource a, b;
		
		if (activeAudio.clip == null) {
			// first time a clip has been played
			a = activeAudio;
			b = transitioningAudio;
		} else if (transitioningAudio.clip == null) {
			a = transitioningAudio;
			b = activeAudio;
		} else {
			// transitioning audio has a clip but hasn't finished transitioning yet
			queuedClip = setting;
			return;
		}
		
		if (setting.clip == null) {
            UniversalLogger.LogWarning("There are no playlist clips to play.");
			return;
		}
		
		a.clip = setting.clip;
		a.pitch = setting.pitch;
		
		// With no crossfade time, or nothing playing on the other source, the switch is an instant
		// cut at full volume.
		if (statCrossFadeTime == 0 || b.clip == null) {
			// cut instantly
			CeaseAudioSource(b);
			a.volume = setting.volume * statPlaylistMasterVolume;
		} else {
			a.volume = 0;
			isCrossFading = true;
			// Starting a crossfade cancels any duck in progress.
			duckingMode = AudioDuckingMode.NotDucking;
			crossFadeStartTime = Time.time;
		}

		a.Play();
		
		activeAudio = a;
		transitioningAudio = b;
		
		// This setter recomputes the duck values from activeAudio.volume, which is still 0 while
		// fading in; FixedUpdate recomputes them when the crossfade ends.
		OriginalClipVolume = setting.volume * statPlaylistMasterVolume;
		
		activeAudioEndVolume = setting.volume * statPlaylistMasterVolume;
		// The outgoing source fades from the volume it has at this moment.
		transitioningAudioStartVolume = transitioningAudio.volume;
		currentSong = setting;
	}
	
	public static void PlayRandomSong() {
		if (!SceneHasPlaylistController()) {
			return;
		}
		
		if (clipsRemaining.Count == 0) {
            UniversalLogger.LogWarning("There are no playlist clips to play.");
			return;
		}
		
		int chosenClip = Random.Range(0, clipsRemaining.Count);
		
		int nextClipNum = clipsRemaining[chosenClip];
		PlayPlaylistSong(MasterAudio.PlaylistSettings[nextClipNum]);
		// Picked indices leave the pool and it refills only once empty, so no index repeats until
		// all have been picked.
		clipsRemaining.RemoveAt(chosenClip);
		
		if (clipsRemaining.Count == 0) {
			FillClips();
		}
	}
	
	public static void PlayNextSong() {
		if (!SceneHasPlaylistController()) {
			return;
		}
		
		PlayPlaylistSong(MasterAudio.PlaylistSettings[currentSequentialClipIndex]);
				
		// The index wraps: with three entries it plays 0, 1, 2, 0.
		currentSequentialClipIndex++;
		if (currentSequentialClipIndex >= MasterAudio.PlaylistSettings.Count) {
			currentSequentialClipIndex = 0;
		}
	}
	
	public static void PlayNextCustomSong() {
		if (!SceneHasPlaylistController()) {
			return;
		}
		
		// The counter keeps rising and the modulo wraps it onto the list.
		PlayPlaylistSong(customPlaylist[currentCustomClip % customPlaylist.Count]);
		currentCustomClip++;
	}
	
	public static void SetLoop(bool loop) {
		activeAudio.loop = loop;
		transitioningAudio.loop = loop;
	}
	
	/// <summary>
	/// Both clips end up null, so the next song is treated as the first and cuts in without a
	/// crossfade.
	/// </summary>
	public static void Stop() {
		if (activeAudio.clip != null) {
			CeaseAudioSource(activeAudio);
		}
		if (transitioningAudio.clip != null) {
			CeaseAudioSource(transitioningAudio);
		}
	}
	
	public static void TriggerPlaylistClip(MusicSetting setting) {
		if (!SceneHasPlaylistController()) {
			return;
		}
		
		PlayPlaylistSong(setting);
	}
	
	private static void CeaseAudioSource(AudioSource source) {
		source.Stop();
		source.clip = null;
	}

	private static float OriginalClipVolume {
		get {
			return originalClipVolume;
		}
		set {
			originalClipVolume = value;
			SetDuckProperties();
		}
	}

	/// <summary>
	/// Runs only when no crossfade is active and no clip is queued.
	/// </summary>
	private void AudioDucking() {
		switch (duckingMode) {
			case AudioDuckingMode.NotDucking:
				break;
			case AudioDuckingMode.SetToDuck:
				activeAudio.volume = initialDuckVolume;
				duckingMode = AudioDuckingMode.Ducked;
				break;
			case AudioDuckingMode.Ducked:
				if (Time.time >= timeToFinishUnducking) {
					activeAudio.volume = originalMusicVolume;
					duckingMode = AudioDuckingMode.NotDucking;
				} else if (Time.time >= timeToStartUnducking) {
					// Original volume 0.8 and multiplier 0.5 give a start of 0.4 and a range of
					// 0.4; halfway through the ramp the volume is 0.6.
					activeAudio.volume = initialDuckVolume + (Time.time - timeToStartUnducking) / (timeToFinishUnducking - timeToStartUnducking) * duckRange;
				}
				break;
		}
	}
	
	public static void DuckMusicForTime(float duckLength, float pitch) {
		if (!SceneHasPlaylistController()) {
			return;
		}
		
		if (isCrossFading) {
			// cannot duck during crossfade
			return;
		}
		
		// Duck length is divided by pitch: length 2 at pitch 2 lasts 1 s, and at 50 % the ramp
		// starts after 0.5 s.
		float duckTime = duckLength / pitch;
		duckingMode = AudioDuckingMode.SetToDuck;
		timeToFinishUnducking = Time.time + duckTime;
		timeToStartUnducking = Time.time + duckTime * statDuckedTimePercentage;
	}
	
	/// <summary>
	/// Based on the active source's current volume.
	/// </summary>
	private static void SetDuckProperties() {
		originalMusicVolume = activeAudio.volume;
		initialDuckVolume = statDuckedVolumeMultiplier * originalMusicVolume;
		duckRange = originalMusicVolume - initialDuckVolume;
	}

	public static bool SceneHasPlaylistController() {
		if (activeAudio == null || transitioningAudio == null) {
            UniversalLogger.LogError("PlaylistController script is not in the scene or attached to an incompatible component.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The setter rescales the current song at once; later songs pick up the new value in
	/// PlayPlaylistSong.
	/// </summary>
	public static float MasterVolume {
		get {
			return statPlaylistMasterVolume;
		}
		set {
			if (!SceneHasPlaylistController()) {
				return;
			}
			
			statPlaylistMasterVolume = value;
			if (activeAudio != null && currentSong != null) {
				activeAudio.volume = currentSong.volume * value;
			}
		}
	}
	
	public static bool IsMusicMuted() {
		if (!SceneHasPlaylistController()) {
			return false;
		}
		// Reports muted only when both sources are muted.
		return activeAudio.mute && transitioningAudio.mute;
	}
	
	public static void MuteMusic(bool enable) {
		if (!SceneHasPlaylistController()) {
			return;
		}
		
		activeAudio.mute = enable;
		transitioningAudio.mute = enable;
	}
}
