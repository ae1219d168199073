/*
 * Plain data for one spell and its levels. A SpellProperties holds lists indexed by level:
 * SpellLevelProperties, each with its parts, and SpellRequireProperties. It looks up a level with
 * a null result when the level is out of range. The per-second helpers use that lookup, then add
 * up the first parameter of the matching parts.
 */
using JsonFx;
using JsonFx.Json;
using LumenWorks.Framework.IO.Csv;
using System;
using System.Collections.Generic;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo.Ninja.Game.Shared
{
    public class SpellPartProperties
    {
        public eSpellPartId id;
        public eSpellTargetTypeId targetType;
        public int affectCapacity;
        /// <summary>
        /// Each part starts with three slots in each of these arrays. DamagePerSecond and
        /// HealPerSecond read only parameters[0].
        /// </summary>
        public float[] parameters = new float[3];
        public string[] strparameters = new string[3];
        public float[] modparameters= new float[3];
    }

	public class SpellLevelProperties
	{
        public string spellTemplate;
		public string ammoTemplate;
        public int ammoCount;
		public float minHitRange;
		public float maxHitRange;
        public float minHitRange2;
        public float maxHitRange2;
        public float displayHitRange;
        /// <summary>
        /// Both per-second helpers iterate this list, so it must be set for any level they are
        /// asked about.
        /// </summary>
        public List<SpellPartProperties> partProps;
    }

    public class SpellRequireProperties
    {
        public eItemTypeId payType;
        public int payAmt;
        public int buildTimeSecs;
        public eItemTypeId ammoPayType;
        public float ammoPayAmt;
        public UnlockRequireType unlockReqType;
        public int unlockReqValue;
        public eItemTypeId unlockPayType;
        public int unlockPayAmt;
        public int unlockTimeSec;
    }

    public class SpellImmunity
    {
        public eSpellId spellId;
        public int maxLvl;
    }

    public class SpellProperties
    {
        public eSpellId id;
        public eLocalizationId name;
        public eLocalizationId desc;
        public eLocalizationId effectTypeName;
        public float cooldownSec;
        public float radius;
        public float randRadius;
        public int pulseCount;
        public float pulseIntervalSec;
        public bool storeCapacity;

        public bool isPassive;
        public bool isTargetFriendlySOS;
        /// <summary>
        /// The getters never return entry 0, so level 1 sits at index 1. A list of n entries serves
        /// levels 1 to n-1; for example, 4 entries serve levels 1, 2 and 3.
        /// </summary>
        public List<SpellLevelProperties> levelProps;
        public List<SpellRequireProperties> requireProps;
        /// <summary>
        /// Starts with two slots.
        /// </summary>
        public eItemTypeId[] targetItemTypes = new eItemTypeId[2];

        public SpellLevelProperties GetLevelProperties(int lv)
        {
            if (lv <= 0) { return null; }                           // lv is an index. Small guard to make sure it's not 0
            if (lv >= levelProps.Count) { return null; }            // lv is an index. Make sure it's a valid array index

            return levelProps[lv];
        }

        public SpellRequireProperties GetRequireProperties(int lv)
        {
            if (lv <= 0) { return null; }                           // lv is an index. Small guard to make sure it's not 0
            if (lv >= requireProps.Count) { return null; }          // lv is an index. Make sure it's a valid array index

            return requireProps[lv];
        }

        /// <summary>
        /// Adds parameters[0] of every direct or over-time damage part of the level. For example, a
        /// direct part of 10 and an over-time part of 4 give 14. A level the getter rejects gives
        /// 0, as does a level with no damage parts.
        /// </summary>
        public float DamagePerSecond(int lv, float cool_down_dur = -1f)
        {
            float damage = 0.0f;
            SpellLevelProperties levelProps = GetLevelProperties(lv);
            if (levelProps == null) { return damage; }

            foreach (SpellPartProperties partProps in levelProps.partProps)
            {
                if (partProps.id == eSpellPartId.SPP_DMG_DIRECT || partProps.id == eSpellPartId.SPP_DMG_OVER_TIME)
                {
                    damage += partProps.parameters[0];
                }
            }

            return damage;
        }

        /// <summary>
        /// Same sum as DamagePerSecond, but over the direct and over-time heal parts; a rejected
        /// level gives 0.
        /// </summary>
        public float HealPerSecond(int lv, float cool_down_dur = -1f)
        {
            float heal = 0.0f;
            SpellLevelProperties levelProps = GetLevelProperties(lv);
            if (levelProps == null) { return heal; }

            foreach (SpellPartProperties partProps in levelProps.partProps)
            {
                if (partProps.id == eSpellPartId.SPP_HEA_DIRECT || partProps.id == eSpellPartId.SPP_HEA_OVER_TIME)
                {
                    heal += partProps.parameters[0];
                }
            }

            return heal;
        }
    }
}
