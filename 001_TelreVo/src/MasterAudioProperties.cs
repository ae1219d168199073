/*
 * Serializable settings records for the audio system: a per-event sound with volume, particle
 * emission and layer or tag filters; per-track music clip settings; and weighted sound group
 * variations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AudioEvent {
	public MasterAudio.SoundType soundType;
	public float volume;
	public bool emitParticles;
	public int particleCountToEmit;
	public bool useLayerFilter;
	public bool useTagFilter;
	public List<int> matchingLayers;
	public List<string> matchingTags;
	
	/// <summary>
	/// A new event starts at full volume, emits one particle, and holds one entry in each filter
	/// list: layer 0 and the "Default" tag.
	/// </summary>
	public AudioEvent() {
		volume = 1.0f;
		particleCountToEmit = 1;
		
		var lst = new List<int>();
		lst.Add(0); // default layer
		matchingLayers = lst;
		
		var lst2 = new List<string>();
		lst2.Add("Default"); // default tag
		matchingTags = lst2;
	}
}


[Serializable]
public class MusicSetting {
	public AudioClip clip;
	public float volume = 1.0f;
	public float pitch = 1.0f;
	public bool isExpanded = true;
}

[Serializable]
public class SoundGroupVariation {
	public Transform transform;
	public string name = string.Empty;
	public string prospectiveName = string.Empty;
	public int weight = 1;					// default to 1 for when nothing is changed ever - such as in code-generated groups.
}
