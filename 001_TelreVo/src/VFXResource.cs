/*
 * Maps string paths to effect prefabs and maps each entity asset and level to an array of effect
 * paths indexed by eAnimationVfx. Get does the path lookup, which both state lookups use after
 * finding the asset-and-level entry. The typed getters fall back to the default prefab fields in
 * different ways. The list-editing methods only rearrange ResourceMap.
 */
using System.Collections.Generic;
using System.Linq;
using TelreVo.Ninja.Animation;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

public class VFXResource : ScriptableObject
{
	public enum eAnimationVfx
	{
		Idle = 0, 
		Busy, 
		Appear, 
		Pickup, 
		Place, 
		Constr, 
		Upg, 
		Destroy, 
		None, 
		/// <summary>
		/// COUNT must stay right after the real slots, since it sizes each map array; LvlUp shares
		/// Upg's slot.
		/// </summary>
		COUNT,
		LvlUp = Upg
	}

	public List<VfxResourceNode> ResourceMap = new List<VfxResourceNode>();
	public GameObject DefaultAttack;

	public GameObject DefaultHit;

	public GameObject DefaultProjectile;

	public GameObject DefaultDie;

	public GameObject DefaultGuardianDie;

	public GameObject DefaultHeal;

	public GameObject DefaultLevitate;

	public GameObject DefaultConstructionComplete;

	public GameObject DefaultUpgradeComplete;

	public GameObject DefaultBoost;

	public GameObject DefaultUnitDeploy;

	public GameObject DefaultDestroyWall;

	public GameObject DefaultDestroyTrap;

	public GameObject DefaultClearObstacle;

	public GameObject DefaultCharacterUpgrade;

	public GameObject IconAirGroundMode;

	public GameObject IconGroundMode;

	public GameObject IconHeroSkill;

	public GameObject CharacterHeadIcon;

	public List<VfxResourceAnimationMap> ResourceAnimationMap = new List<VfxResourceAnimationMap>();

	public void Sort()
	{
		// Builds a new ordered list rather than sorting in place, so indices used by Move or
		// Insert refer to the new order afterwards.
		ResourceMap = ResourceMap.OrderBy(go => go.Path).ToList();
	}

	public void Add(string key, GameObject prefab)
	{
		ResourceMap.Add(new VfxResourceNode
		{
			Path = key,
			Prefab = prefab
		});
	}

	public void Add(VfxResourceNode node)
	{
		ResourceMap.Add(node);
	}

	public void Insert(int index, string key, GameObject prefab)
	{
		ResourceMap.Insert(index, new VfxResourceNode
		{
			Path = key,
			Prefab = prefab
		});
	}

	public void Insert(int atIndex, int copyFromIndex)
	{
		// The source entry is read before inserting, so copying from an index at or after atIndex
		// still copies the intended node.
		ResourceMap.Insert(atIndex, new VfxResourceNode
		{
			Path = ResourceMap[copyFromIndex].Path,
			Prefab = ResourceMap[copyFromIndex].Prefab
		});
	}

	public void Move(int oldIndex, int newIndex)
	{
		VfxResourceNode node = ResourceMap[oldIndex];
		// newIndex is used after removal: in [A,B,C], Move(0,2) gives [B,C,A].
		ResourceMap.RemoveAt(oldIndex);
		ResourceMap.Insert(newIndex, node);
	}
	
	public GameObject Get(string key)
	{
		if (key == string.Empty) return null;

		// This is a linear scan; with duplicate paths the first match wins.
		VfxResourceNode getResourceItem = ResourceMap.Find(e => e.Path == key);

		return getResourceItem == null ? null : getResourceItem.Prefab;
	}

	public GameObject GetStateVfxForAnimation(eEntityAssetId assetId, int level, eAnimation animId)
	{
		VfxResourceAnimationMap resource = ResourceAnimationMap.Find(e => e.assetId == assetId && e.level == level);

		if (resource == null) return null;

		switch (animId)
		{
			case eAnimation.Idle:
			case eAnimation.Idle2:
				// Idle and Idle2 share the Idle slot, and Dmg reads the Destroy slot; other
				// animations have no state effect.
				return Get(resource.map[(int)eAnimationVfx.Idle]);
			case eAnimation.Busy:
				return Get(resource.map[(int)eAnimationVfx.Busy]);
			case eAnimation.Dmg:
				return Get(resource.map[(int)eAnimationVfx.Destroy]);
			default: return null;
		}
	}

	public GameObject GetStateVfx(eEntityAssetId assetId, int level, eAnimationVfx key)
	{
		VfxResourceAnimationMap resource = ResourceAnimationMap.Find(e => e.assetId == assetId && e.level == level);

		if (resource == null) return null;

		// The key's integer value indexes map directly, so LvlUp reads the same entry as Upg.
		return Get(resource.map[(int)key]);
	}

	public GameObject GetHeal()
	{
		return DefaultHeal;
	}

	public GameObject GetHeal(string key)
	{
		// A null key falls back to DefaultHeal, unlike GetAttack and GetProjectile, which return
		// null for a null key.
		if (key == null) return DefaultHeal;

		var obj = Get(key);

		return obj == null ? DefaultHeal : obj;
	}

	public GameObject GetAttack(string key)
	{
		if (key == null) return null;

		var obj = Get(key);

		return obj == null ? DefaultAttack : obj;
	}

	public GameObject GetHit(string key)
	{
		if (key == null) return null;

		var obj = Get(key);

		// Unlike the other getters, a missing hit effect has no default and yields null.
		return obj;
	}

	public GameObject GetProjectile(string key)
	{		
		if (key == null) return null;

		var obj = Get(key);

		return obj == null ? DefaultProjectile : obj;
	}
}

[System.Serializable]
public class VfxResourceNode
{
	public string Path;
	public GameObject Prefab;
}

[System.Serializable]
public class VfxResourceAnimationMap
{
	public eEntityAssetId assetId;
	public int level;

	public string[] map;

	public VfxResourceAnimationMap(eEntityAssetId assetId, int level)
	{
		this.assetId = assetId;
		this.level = level;
		// The array is sized by COUNT, so every eAnimationVfx slot below COUNT can be indexed.
		this.map = new string[(int)VFXResource.eAnimationVfx.COUNT];
	}
}
