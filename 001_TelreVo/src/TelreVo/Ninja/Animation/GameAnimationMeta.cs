/*
 * Serialized animation metadata indexed by entity asset id. data holds one node per id, read with
 * the id's int value as the array index. Each node holds per-animation locator tracks and sprite
 * offsets, event times, and per-level clip-name maps. The lookups return null, an empty string, -1
 * or false with a zero offset when the animation, level, locator or event is absent; an id past
 * the end of data throws.
 */
namespace TelreVo.Ninja.Animation
{
  using TelreVo.Ninja.Game.Shared;
  using System.Collections.Generic;
  using System;
  using UnityEngine;

  [Serializable]
  public class GameAnimationMeta : ScriptableObject
  {
    public GameAnimationMetaNode[] data;
    [NonSerialized] public List<GameAnimationMetaNode> gameAnimationData = new List<GameAnimationMetaNode>();

    public GameAnimationMetaNode Get(eEntityAssetId assetId)
    {
      // Gives the right node only when data is ordered by the enum's values.
      return data[(int)assetId];
    }

    public Point2f GetSpriteOffset(eEntityAssetId assetId, string anim)
    {
      var node = Get(assetId);
      if (node.nodes == null) return null;
      var soData = node.nodes.Find(e => e.animName == anim);
      if (soData == null) return null;
      return soData.averageSpriteOffset;
    }

    public string GetAnimationClipName(eEntityAssetId assetId, int level, eAnimation animId)
    {
      var node = Get(assetId);
      var res = node.resource.Find(e => e.level == level);
      if (res != null)
      {
        // The first resource entry for this level is used, and its map is indexed by the
        // eAnimation value.
        return res.map[(int)animId];
      }
      return String.Empty;
    }

    public bool GetLocator(eEntityAssetId assetId, string anim, string locator, int frame, float entityDirAngle, out Vector3 locatorOffset)
    {
      GameAnimationMetaNode node = Get(assetId);
      if (node.nodes == null)
      {
        locatorOffset = Vector3.zero;
        return false;
      }
      GameAnimationMetaSO soData = node.nodes.Find(e => e.animName == anim);
      if (soData == null)
      {
        locatorOffset = Vector3.zero;
        return false;
      }
      // The frame's offset is rotated about Y by the entity angle minus the authored orientation:
      // orientation 45 with an entity angle of 135 turns it 90°.
      if (soData.GetLocator(locator, frame, out locatorOffset))
      {
        locatorOffset = Quaternion.AngleAxis(entityDirAngle - soData.orientation, Vector3.up) * locatorOffset;
        return true;
      }
      locatorOffset = Vector3.zero;
      return false;
    }

    public float GetAnimationEventTime(eEntityAssetId assetId, eAnimation anim, eAnimationEvent eventId)
    {
      var node = Get(assetId);
      var so = node.events.Find(e => e.animName == anim && e.eventId == eventId);
      // -1 marks an event that has no entry for this animation.
      return so == null ? -1f : so.time;
    }
  }

  [Serializable]
  public class GameAnimationMetaSO
  {
    public string animName;
    public List<AnimationMetaSOLocators> locators;
    public int orientation;
    public Point2f averageSpriteOffset;

    public bool GetLocator(string locator, int frame, out Vector3 spriteOffset)
    {
      AnimationMetaSOLocators locatorData = locators.Find(e => e.name == locator);
      if (locatorData == null) { spriteOffset = Vector3.zero; return false; }

      // Out-of-range frames clamp to the ends: with 10 frames, 12 reads frame 9 and -1 reads frame
      // 0.
      frame = Mathf.Clamp(frame, 0, locatorData.frames.Count - 1);

      var f = locatorData.frames[frame];
      spriteOffset.x = f.x;
      spriteOffset.y = f.y;
      spriteOffset.z = f.z;
      return true;
    }
  }

  [Serializable]
  public class GameAnimationEventSO
  {
    public eAnimation animName;
    public eAnimationEvent eventId;
    public float time;

    /// <summary>
    /// Copies the animation, event id and time from the source event.
    /// </summary>
    public GameAnimationEventSO(AnimationEventSO so)
    {
      animName = so.anim;
      eventId = so.eventId;
      time = so.time;
    }
  }

  [Serializable]
  public class GameAnimationResourceSO
  {
    public int level;
    public string[] map;

    public GameAnimationResourceSO(AnimationResourceMap so)
    {
      level = so.level;
      // The map gets its own array, so later changes to the source array do not show here.
      map = new string[so.map.Length];
      Array.Copy(so.map, map, so.map.Length);
    }
  }

  [Serializable]
  public class GameAnimationMetaNode
  {
    public eEntityAssetId asset;
    public List<GameAnimationMetaSO> nodes = new List<GameAnimationMetaSO>();
    public List<GameAnimationEventSO> events = new List<GameAnimationEventSO>();
    public List<GameAnimationResourceSO> resource = new List<GameAnimationResourceSO>();
  }
}
