/*
 * Reads character and spell levels from a ResearchStateDto and combines them with CharacterData,
 * SpellData and the player's world to answer questions about levels, upgrades, build times and
 * costs. Character levels come from TroopsLevel at the character's offset from CharactersFirst.
 * Spell levels come from SpellLevel, keyed by the spell's enum name. GetSpellBuildTimeSecs and
 * GetSpellBuildCost both go through GetAvailableSpellLevel, and a level of 0 makes them return
 * false.
 */
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;


namespace TelreVo.Ninja.Game.Shared
{
	/********************************************************/
	/*  ResearchHelper()
	 *  ===
	 * Class containing helper functions that deal with a 
	 * ResearchState object loaded from Cloud.
	 * 
	/********************************************************/
	public static class ResearchHelper
	{
		/********************************************************/
		public static int GetCharLevel(eEntityAssetId charId, ResearchStateDto rs)
		{
			// Non-character ids return 0 before any array access.
			if (!eEntityAssetIdEnums.IsCharacters(charId))
				return 0;

			var charIdx = (int)charId - (int)eEntityAssetIdEnums.CharactersFirst;

			// Current unit level
			return rs.TroopsLevel[charIdx];
		}

		/********************************************************/
		public static int GetCharLevel(eEntityAssetId charId, WorldDto world, ResearchStateDto rs, CharacterData charData)
		{
			if (!eEntityAssetIdEnums.IsCharacters(charId))
				return 0;

			var charIdx = (int)charId - (int)eEntityAssetIdEnums.CharactersFirst;

			// Current unit level
			var unitLevel = rs.TroopsLevel[charIdx];
			// The requirement looked up is the one for the current research level, so that level
			// counts only while the player's highest building of the required kind meets it. For
			// example, level 3 requiring building level 5 returns 0 if that building is only level
			// 4.
			var ur = charData.GetRequireProperties(charId, unitLevel);
			if (ur == null)
				return 0;

			// Check if building exist for the unit level
			var buildingEntity = WorldDtoHelper.FindMaxLevel(world, ur.reqBuildId.ToString());
			// Without any building of the required asset, the unit level is not usable, so 0 is
			// returned.
			if (buildingEntity == null)
				return 0;

			// Check if building level is high enough 
			if (buildingEntity.Level < ur.reqBuildLv)
				return 0;

			return unitLevel;
		}

		/*********************************************************/
		
		public static bool CanUpgradeSpell(eSpellId id, SpellData spellData)
		{
			SpellProperties props = spellData.GetProperties(id);
			if(props == null)
				return false;

			if(props.requireProps == null)
				return false;

			if(props.requireProps.Count <= 0)
				return false;

			// This returns true as soon as one requirement has an unlock type other than URT_NULL;
			// a list holding only URT_NULL entries gives false.
			foreach(var req in props.requireProps)
			{
				if(req.unlockReqType == UnlockRequireType.URT_NULL)
					continue;

				return true;
			}

			return false;
		}

		/*********************************************************/
		
		public static int GetAvailableSpellLevel(eSpellId id, ResearchStateDto researchState)
		{
			var dict = researchState.SpellLevel;
			var key = id.ToString();
			// A spell with no entry counts as level 0.
			if(!dict.ContainsKey(key))
				return 0;

			return dict[key];
		}

		/*********************************************************/
		
		public static bool GetSpellBuildTimeSecs(eSpellId id, SpellData spellData, ResearchStateDto researchState, out int buildSecs)
		{
			// Outputs are set before any return, so a false result leaves 0 seconds.
			buildSecs = 0;

			var level = GetAvailableSpellLevel(id, researchState);
			if(level == 0)
				return false;

			SpellRequireProperties props = spellData.GetRequireProperties(id, level);
			if(props == null)
				return false;
	
			buildSecs = props.buildTimeSecs;
			return true;
		}

		/*********************************************************/
		
		public static bool GetSpellBuildCost(eSpellId id, SpellData spellData, ResearchStateDto researchState, out eItemTypeId payType, out int amount)
		{
			// On a false result the caller sees ITY_NULL and 0.
			payType = eItemTypeId.ITY_NULL;
			amount = 0;

			var level = GetAvailableSpellLevel(id, researchState);
			if(level == 0)
				return false;

			SpellRequireProperties props = spellData.GetRequireProperties(id, level);
			if(props == null)
				return false;

			payType = props.payType;
			amount = props.payAmt;

			return true;
		}
	}
}
