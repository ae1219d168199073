/*
 * Groups battle settings in a value struct: uint flag masks, preferred item type, entity type and
 * asset, and a hit count; assignment copies every field.
 */
using UnityEngine;
using TelreVo.Ninja.Animation;
using TelreVo.AStar;

namespace TelreVo.Ninja.Game.Shared
{
    public struct BattleProperties
    {
        //as bitfield

        public uint attributes;
        public uint targetFlags;
        public uint defaultTargetFlags;
        public uint altTargetFlags;

        public eItemTypeId preferTargetItemType;
        public eEntityTypeId preferEntityType;  //entity type within Things and Characters
        public eEntityAssetId preferEntityAsset;  //specific prefab

        public int hitsNum;

    }
}
