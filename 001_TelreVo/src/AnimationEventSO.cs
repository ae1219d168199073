/*
 * Serializable animation records: one ties an asset, animation and event id to a time; the other
 * holds one asset level's clip names in an eleven-slot array indexed by eAnimation.
 */
using UnityEngine;
using System;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Animation;

[System.Serializable]
public class AnimationEventSO {
	public eEntityAssetId assetId;
	public eAnimation	anim;
	public eAnimationEvent	eventId;
	public float time;
}
[System.Serializable]
public class AnimationResourceMap {
	public eEntityAssetId assetId;
	public int level;
	public string[] map;
	
	public AnimationResourceMap( eEntityAssetId assetId, int level ) {
		this.assetId = assetId;
		this.level = level;
		map = new string[ 11 ];
	}
}
