/*
 * Groups entity type ids into buildings and characters, each with inclusive first and last bounds,
 * a hand-kept count and an ordered list. Membership is tested by comparing enum values against the
 * bounds. Unlike the asset-id helpers, these tests are plain static methods, called as
 * eEntityTypeIdEnums.IsBuildings(id).
 */
namespace TelreVo.Ninja.Game.Shared {
	using System.Collections.Generic;

	public static class eEntityTypeIdEnums {
		public static eEntityTypeId BuildingsFirst { get { return eEntityTypeId.BTY_DEF_GENERAL; } }
		public static eEntityTypeId BuildingsLast { get { return eEntityTypeId.BTY_OBS_TOMB; } }
		/// <summary>
		/// Matches the 17 entries in Buildings and must be updated along with the list.
		/// </summary>
		public static int BuildingsCount { get { return 17; } }

		public readonly static List<eEntityTypeId> Buildings = new List<eEntityTypeId>() { 
				eEntityTypeId.BTY_DEF_GENERAL
				, eEntityTypeId.BTY_DEF_BASE
				, eEntityTypeId.BTY_DEF_TRAP
				, eEntityTypeId.BTY_RES_GENERAL
				, eEntityTypeId.BTY_RES_FAIRY
				, eEntityTypeId.BTY_ARM_GENERAL
				, eEntityTypeId.BTY_ARM_LAB
				, eEntityTypeId.BTY_ARM_SPELL
				, eEntityTypeId.BTY_ARM_HERO
				, eEntityTypeId.BTY_ARM_TREEOFLIFE
				, eEntityTypeId.BTY_ARM_GUILDFORT
				, eEntityTypeId.BTY_ARM_HEROPORTAL
				, eEntityTypeId.BTY_OPP_ARM_CENTRAL
				, eEntityTypeId.BTY_OPP_ARM_HUT
				, eEntityTypeId.BTY_OBS_DECO
				, eEntityTypeId.BTY_OBS_OBS
				, eEntityTypeId.BTY_OBS_TOMB
			};

		/// <summary>
		/// Returns true for any value from BTY_DEF_GENERAL to BTY_OBS_TOMB inclusive, so it relies
		/// on the enum keeping all building types together between those two.
		/// </summary>
		public static bool IsBuildings(eEntityTypeId aid) {										// cannot use Buildings.Contains
			if(aid >= BuildingsFirst && aid <= BuildingsLast)
				return true;
			return false;
		}
		
		public static eEntityTypeId CharactersFirst { get { return eEntityTypeId.CTY_CHAR_MELEE; } }
		public static eEntityTypeId CharactersLast { get { return eEntityTypeId.CTY_CHARHERO_RANGE; } }
		/// <summary>
		/// Matches the 7 entries in Characters.
		/// </summary>
		public static int CharactersCount { get { return 7; } }

		public readonly static List<eEntityTypeId> Characters = new List<eEntityTypeId>() { 
			eEntityTypeId.CTY_CHAR_MELEE         
			, eEntityTypeId.CTY_CHAR_RANGE        
			, eEntityTypeId.CTY_NPC_FAIRY         
			, eEntityTypeId.CTY_NPC_VILLAGER      
			, eEntityTypeId.CTY_NPC_ENEMY_MELEE   
			, eEntityTypeId.CTY_CHARHERO_MELEE    
			, eEntityTypeId.CTY_CHARHERO_RANGE    
		};

		/// <summary>
		/// Uses the same inclusive range test. CTY_CHARHERO_RANGE is the upper bound, so hero types
		/// count as characters here, and this class has no separate hero check.
		/// </summary>
		public static bool IsCharacters(eEntityTypeId aid) {									// cannot use Characters.Contains
			if(aid >= CharactersFirst && aid <= CharactersLast)
				return true;
			return false;
		}
	}

}
