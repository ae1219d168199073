/*
 * Maps game entities, animations and events to sound cues held in a serialized list. The editing
 * methods add, insert, copy, move and sort SFXResourceNode entries. The Get overloads search that
 * list, and when nothing is found they fall back to a cue whose name is built from "DEFAULT_" plus
 * the key names. Event lookups for resource pickups and thefts skip the list and return fixed
 * cues.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using TelreVo;
using TelreVo.Ninja.Animation;
using TelreVo.Ninja.Game.Shared;


public class SFXResource : ScriptableObject
{
    public enum eEvent
    {
        None,
        UnitDeploy,
        UnitDeath,
        AttHit,
        Collect,
        Steal,
        Pick,
        Place,
        Build,
        Upgrade,

        CollectGold,
        StealGold,

        CollectEssence,
        StealEssence,

        CollectRainbowEssence,
        StealRainbowEssence,

        CollectCrystal,
        Target,
        Empty,
        Load,
        Dmg,
        Full,
        TrainComp,
        Explode,
        Hit,
        AchieveClear,
        BuildBoost,
        ClearSpectre,
        CompRelic,
        GetRating,
        GetRelic,
        GetXp,
        LvUp,
        MoveItem,
        MoveItemError,
        SellItem,
        DetectEnemyHero,
        FullHeroHealth,
        PatrolHero,
        SleepHero,
    }

    public List<SFXResourceNode> ResourceMap;

    public SFXResource()
    {
        ResourceMap = new List<SFXResourceNode>();
    }
    
    /// <summary>
    /// OrderBy is a stable sort, so nodes with the same Id keep their relative order, and that
    /// order decides which node Find returns first.
    /// </summary>
    public void Sort()
    {
        ResourceMap = ResourceMap.OrderBy(go => go.Id).ToList();
    }

    public void Add(eEntityAssetId id, eAnimation animKey, MasterAudio.SoundType audioKey)
    {
        ResourceMap.Add(new SFXResourceNode { Id = id, AnimKey = animKey, AudioKey = audioKey });
    }

    public void Add(SFXResourceNode node)
    {
        ResourceMap.Add(node);
    }
    
    public void Insert(int index, eEntityAssetId id, eAnimation animKey, MasterAudio.SoundType audioKey)
    {
        ResourceMap.Insert(index, new SFXResourceNode { Id = id, AnimKey = animKey, AudioKey = audioKey });
    }
    
    /// <summary>
    /// The source node is read before the insert shifts the list, so copyFromIndex counts positions
    /// as they were before the call: for [A, B], Insert(0, 1) copies B and gives [B', A, B].
    /// </summary>
    public void Insert(int atIndex, int copyFromIndex)
    {
        ResourceMap.Insert(atIndex, new SFXResourceNode
        {
            Id = ResourceMap[copyFromIndex].Id,
            AnimKey = ResourceMap[copyFromIndex].AnimKey,
            EventKey = ResourceMap[copyFromIndex].EventKey,
            AudioKey = ResourceMap[copyFromIndex].AudioKey
        });
    }

    /// <summary>
    /// newIndex counts positions after the removal: for [A, B, C], Move(0, 2) gives [B, C, A], and
    /// Move(2, 0) gives [C, A, B].
    /// </summary>
    public void Move(int oldIndex, int newIndex)
    {
        SFXResourceNode oldNode = ResourceMap[oldIndex];
        ResourceMap.RemoveAt(oldIndex);
        ResourceMap.Insert(newIndex, oldNode);
    }

    // can return SoundType.None
    public MasterAudio.SoundType Get(eEntityAssetId id, eAnimation animKey)
    {
        // Find takes the first node whose Id and AnimKey both match; EventKey is ignored here.
        SFXResourceNode node = ResourceMap.Find(e => e.Id == id && e.AnimKey == animKey);
        MasterAudio.SoundType ret = (node == null)? MasterAudio.SoundType.None : node.AudioKey;
        // A missing node, or a node whose AudioKey is None, falls back to the cue named "DEFAULT_"
        // plus the animation name.
        if (ret == MasterAudio.SoundType.None)
            DrUtils.GetEnum<MasterAudio.SoundType>(out ret, "DEFAULT_" + animKey.ToString());
        return ret;
    }

    public MasterAudio.SoundType Get(eSpellId id, eEvent e)
    {
        MasterAudio.SoundType ret = MasterAudio.SoundType.None;
        // Never consults ResourceMap; for a spell id S and event Hit, the cue name looked up is
        // "DEFAULT_S_Hit".
        if (DrUtils.GetEnum<MasterAudio.SoundType>(out ret, "DEFAULT_" + id.ToString() + "_" + e.ToString()))
            return ret;
        return MasterAudio.SoundType.None;
    }

    // can return SoundType.None
    public MasterAudio.SoundType Get(eEntityAssetId id, eEvent eventKey)
    {
        // Collect, steal and clear events don't require any id:: unique audio
        switch (eventKey)
        {
            case eEvent.CollectGold:
                return MasterAudio.SoundType.ITY_GOLD_DUST_Collect;

            case eEvent.CollectEssence:
                return MasterAudio.SoundType.ITY_ESSENCE_Collect;

            case eEvent.CollectRainbowEssence:
                return MasterAudio.SoundType.ITY_RAINBOWESSENCE_Collect;

            case eEvent.StealGold:
                return MasterAudio.SoundType.ITY_GOLD_DUST_Steal;

            case eEvent.StealEssence:
                return MasterAudio.SoundType.ITY_ESSENCE_Steal;

            case eEvent.StealRainbowEssence:
                return MasterAudio.SoundType.ITY_RAINBOWESSENCE_Steal;
            case eEvent.CollectCrystal:
                return MasterAudio.SoundType.ITY_CRYSTAL_Collect;
            case eEvent.ClearSpectre:
                return MasterAudio.SoundType.DEFAULT_ClearSpectre;
            default:
                    // Uses the same first-match rule as the animation lookup, keyed on EventKey
                    // instead of AnimKey, with the same "DEFAULT_" fallback, e.g.
                    // DEFAULT_UnitDeath for eEvent.UnitDeath.
                    SFXResourceNode node = ResourceMap.Find(e => e.Id == id && e.EventKey == eventKey);
                    MasterAudio.SoundType ret = (node == null) ? MasterAudio.SoundType.None : node.AudioKey;
                    if (ret == MasterAudio.SoundType.None)
                        DrUtils.GetEnum<MasterAudio.SoundType>(out ret, "DEFAULT_" + eventKey.ToString());
                    return ret;
        }
    }
}

/// <summary>
/// One row of the map. A node can carry both an AnimKey and an EventKey, and each Get overload
/// reads only the key it matches on.
/// </summary>
[System.Serializable]
public class SFXResourceNode
{
    public eEntityAssetId Id;
    public eAnimation AnimKey;
    public SFXResource.eEvent EventKey;
    public MasterAudio.SoundType AudioKey;
}
