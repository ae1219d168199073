/*
 * Reads spell properties from GameDataCommon.SpellData to decide whether a spell grants immunity,
 * how long that immunity lasts in seconds or ticks, and when the spell's cooldown ends.
 * GetImmunitySeconds checks IsImmunitySpell first, GetImmunityDurationTicks builds on it, and
 * missing data yields 0.
 */
using System;

namespace TelreVo.Ninja.Game.Shared
{
	/*********************************************************/
	
	public static class SpellHelper
	{
		/*********************************************************/
		
		public static float GetImmunitySeconds(eSpellId id, int level, GameDataCommon gameData)
		{
			if(!IsImmunitySpell(id, gameData))
				return 0;

			var spellData = gameData.SpellData;
			SpellProperties props = spellData.GetProperties(id);
			if(props == null)
				return 0;

			// levelProps is indexed directly by level, so a level past the end of the table gives
			// 0 instead of an exception.
			if(level >= props.levelProps.Count)
				return 0;

			SpellLevelProperties levelProps = props.levelProps[level];

			if(levelProps.partProps.Count == 0)
				return 0;

			// The duration is the first parameter of the first part at that level.
			return levelProps.partProps[0].parameters[0];
		}

		/*********************************************************/
		
		public static long GetImmunityDurationTicks(eSpellId id, int level, GameDataCommon gameData)
		{
			float seconds = GetImmunitySeconds(id, level, gameData);
			// Zero seconds short-circuits to 0 ticks; otherwise 2.5 seconds, for example, becomes
			// 25,000,000 ticks at 100 ns each.
			if(seconds == 0)
				return 0;

			return TimeSpan.FromSeconds(seconds).Ticks;
		}

		/*********************************************************/
		
		public static long GetCooldownEndTicks(eSpellId id, long nowTicks, GameDataCommon gameData)
		{
			var spellData = gameData.SpellData;
			SpellProperties props = spellData.GetProperties(id);
			// Missing properties give tick 0 rather than nowTicks.
			if(props == null)
				return 0;

			return nowTicks + TimeSpan.FromSeconds(props.cooldownSec).Ticks;
		}

		/*********************************************************/
		
		public static bool IsImmunitySpell(eSpellId id, GameDataCommon gameData)
		{
			var spellData = gameData.SpellData;
			SpellProperties props = spellData.GetProperties(id);
			if(props == null)
				return false;

			SpellLevelProperties levelProps = props.GetLevelProperties(1); // [0] is not used
			if(levelProps == null)
				return false;

			if(levelProps.partProps.Count == 0)
				return false;

			// A spell counts as immunity only when the first part of its level-1 data is
			// SPP_IMMUNE_HIDE_ATTACK.
			return levelProps.partProps[0].id == eSpellPartId.SPP_IMMUNE_HIDE_ATTACK;
		}
	}
}
