/*
 * Groups entity asset ids into three categories (buildings, characters and heroes). Each category
 * has inclusive first and last ids, a fixed count and an ordered list of its members. Membership
 * is decided by range checks that compare the underlying enum values against the first and last
 * ids, not by searching the lists. The lists, counts and bounds are kept in step by hand, so
 * adding an id to a category means updating all three and placing the id inside the range in the
 * enum.
 */
namespace TelreVo.Ninja.Game.Shared {
	using System.Collections.Generic;

	public static class eEntityAssetIdEnums {
		/// <summary>
		/// BuildingsFirst and BuildingsLast are the inclusive bounds that IsBuildings tests
		/// against, and they match the first and last entries of Buildings.
		/// </summary>
		public static eEntityAssetId BuildingsFirst { get { return eEntityAssetId.BBS_ROCK_HURLER; } }
		public static eEntityAssetId BuildingsLast { get { return eEntityAssetId.BBS_HERO_SPECTRE; } }
		/// <summary>
		/// Hard-coded to match the 98 entries in Buildings; it is not computed from the list, so it
		/// must be edited whenever the list changes.
		/// </summary>
		public static int BuildingsCount { get { return 98; } }

		/// <summary>
		/// readonly fixes the field, not the list, whose contents stay mutable. The range checks
		/// never read this list, so an id that appears here but lies outside
		/// BuildingsFirst..BuildingsLast still fails IsBuildings.
		/// </summary>
		public readonly static List<eEntityAssetId> Buildings = new List<eEntityAssetId>() { 
				eEntityAssetId.BBS_ROCK_HURLER
				, eEntityAssetId.BBS_VENOM_SPITTER_DECK
				, eEntityAssetId.BBS_BOULDER_THROWER
				, eEntityAssetId.BBS_DRAKE_OUTPOST
				, eEntityAssetId.BBS_AIR_FROG_BOMBERS
				, eEntityAssetId.BBS_STEALTHED_BEE_HIVE
				, eEntityAssetId.BBS_BARRIERS
				, eEntityAssetId.BBS_DYNA_BOMB
				, eEntityAssetId.BBS_LEAFY_FLY_TRAP
				, eEntityAssetId.BBS_HUGE_DYNA_BOMB
				, eEntityAssetId.BBS_DEADLY_DANDY_LIONS
				, eEntityAssetId.BBS_DANDY_LION_SEEKERS
				, eEntityAssetId.BBS_BAMBOO_SHOOTER
				, eEntityAssetId.BBS_GOLD_DUST_PIT
				, eEntityAssetId.BBS_ESSENCE_PUMP
				, eEntityAssetId.BBS_RAINBOW_ESSENCE_PUMP
				, eEntityAssetId.BBS_GOLD_DUST_STORAGE
				, eEntityAssetId.BBS_ESSENCE_STORAGE
				, eEntityAssetId.BBS_RAINBOW_ESSENCE_STORAGE
				, eEntityAssetId.BBS_FAIRYS_NEST
				, eEntityAssetId.BBS_ARMY_FORT
				, eEntityAssetId.BBS_TRAINING_SHED
				, eEntityAssetId.BBS_RESEARCH_LAB
				, eEntityAssetId.BBS_SPELL_FORGE
				, eEntityAssetId.BBS_SINGA_KING_THRONE
				, eEntityAssetId.BBS_RANGER_QUEEN_THRONE
				, eEntityAssetId.BBS_MAMAKI_KING_THRONE
				, eEntityAssetId.BBS_TREE_OF_LIFE
				, eEntityAssetId.BBS_GUILD_FORT
				, eEntityAssetId.BBS_HERO_PORTAL
				, eEntityAssetId.BBS_ENEMY_ALLIGATOR_KING_DEN
				, eEntityAssetId.BBS_ENEMY_LIZARDMAN_HUT
				, eEntityAssetId.BBS_GUARDIAN_MEMORIAL
				, eEntityAssetId.BBS_LIGHT_BEACON
				, eEntityAssetId.BBS_WOODY_TOTEMPOLE
				, eEntityAssetId.BBS_DRAGON_HEAD
				, eEntityAssetId.BBS_ANCIENT_LOTUS
				, eEntityAssetId.BBS_FLOWER_TORCH
				, eEntityAssetId.BBS_CRYSTAL_TOWER
				, eEntityAssetId.BBS_BANNER_VALOR
				, eEntityAssetId.BBS_BANNER_CONQUEST
				, eEntityAssetId.BBS_FAIRY_STATUE
				, eEntityAssetId.BBS_USA_BANNER
				, eEntityAssetId.BBS_CANADA_BANNER
				, eEntityAssetId.BBS_ITALIA_BANNER
				, eEntityAssetId.BBS_GERMANY_BANNER
				, eEntityAssetId.BBS_FINLAND_BANNER
				, eEntityAssetId.BBS_SPAIN_BANNER
				, eEntityAssetId.BBS_FRANCE_BANNER
				, eEntityAssetId.BBS_GBR_BANNER
				, eEntityAssetId.BBS_BRAZIL_BANNER
				, eEntityAssetId.BBS_SWEDEN_BANNER
				, eEntityAssetId.BBS_CHINA_BANNER
				, eEntityAssetId.BBS_NORWAY_BANNER
				, eEntityAssetId.BBS_THAILAND_BANNER
				, eEntityAssetId.BBS_INDIA_BANNER
				, eEntityAssetId.BBS_AUSTRALIA_BANNER
				, eEntityAssetId.BBS_SOUTH_KOREA_BANNER
				, eEntityAssetId.BBS_JAPAN_BANNER
				, eEntityAssetId.BBS_TURKEY_BANNER
				, eEntityAssetId.BBS_INDONESIA_BANNER
				, eEntityAssetId.BBS_NETHERLANDS_BANNER
				, eEntityAssetId.BBS_PHILIPPINES_BANNER
				, eEntityAssetId.BBS_SINGAPORE_BANNER
				, eEntityAssetId.BBS_HYDRA_FOUNTAIN
				, eEntityAssetId.BBS_RUSSIA_BANNER
				, eEntityAssetId.BBS_RATING_AOI_DECO00_GRUNT
				, eEntityAssetId.BBS_MALAYSIA_BANNER
				, eEntityAssetId.BBS_RATING_AOI_DECO00_GUARD
				, eEntityAssetId.BBS_RATING_AOI_DECO00_KNIGHT
				, eEntityAssetId.BBS_RATING_AOI_DECO00_LEGIONNAIRE
				, eEntityAssetId.BBS_RATING_AOI_DECO00_CENTURION
				, eEntityAssetId.BBS_RATING_AOI_DECO00_CHAMPION
				, eEntityAssetId.BBS_RATING_AOI_DECO00_WARLORD
				, eEntityAssetId.BBS_RATING_AOI_DECO00_HIGHWARLORD
				, eEntityAssetId.BBS_OBS_REPOP_TOADSTOOL_1_RED
				, eEntityAssetId.BBS_OBS_REPOP_TOADSTOOL_2_YELLOW
				, eEntityAssetId.BBS_OBS_REPOP_BUG1_LADYBUG
				, eEntityAssetId.BBS_OBS_REPOP_BUG2_BEETLE_BLACK
				, eEntityAssetId.BBS_OBS_REPOP_BUG3_BEETLE_BLUE
				, eEntityAssetId.BBS_OBS_REPOP_BUG4_BEETLE_GREEN
				, eEntityAssetId.BBS_OBS_REPOP_BUG5_BEETLE_YELLOW
				, eEntityAssetId.BBS_OBS_REPOP_BUG6_WORMMOUND
				, eEntityAssetId.BBS_FOSSIL1_SNAIL_SHELL_1            // Fossil self-collect
				, eEntityAssetId.BBS_FOSSIL2_SNAIL_SHELL_2
				, eEntityAssetId.BBS_FOSSIL3_DRAGON_BONE_1
				, eEntityAssetId.BBS_FOSSIL4_DRAGON_BONE_2
				, eEntityAssetId.BBS_FOSSIL5_DRAGON_SKULL
				, eEntityAssetId.BBS_FOSSIL6_LARGE_DRAGON_FOSSIL
				, eEntityAssetId.BBS_SPECTRE
				, eEntityAssetId.BBS_RAINBOW_SPECTRE
				// Fossil Spell
				, eEntityAssetId.BBS_ENEMY_FOSSIL1
				, eEntityAssetId.BBS_ENEMY_FOSSIL2
				, eEntityAssetId.BBS_ENEMY_FOSSIL3
				, eEntityAssetId.BBS_ENEMY_FOSSIL4
				, eEntityAssetId.BBS_ENEMY_FOSSIL5
				, eEntityAssetId.BBS_ENEMY_FOSSIL6_LARGE_FOSSIL
				, eEntityAssetId.BBS_HERO_SPECTRE
			};

		/// <summary>
		/// Extension method, called as id.IsBuildings(). The test is inclusive at both ends and
		/// assumes every enum value from BBS_ROCK_HURLER to BBS_HERO_SPECTRE is a building. Any id
		/// declared between those two in the enum also returns true, whether or not it appears in
		/// Buildings.
		/// </summary>
		public static bool IsBuildings(this eEntityAssetId aid) {					// cannot use Buildings.Contains
			if(aid >= BuildingsFirst && aid <= BuildingsLast)
				return true;
			return false;
		}

		/// <summary>
		/// CharactersLast is the same id as HeroesLast. If the enum declares these ids in list
		/// order, every hero id also passes IsCharacters.
		/// </summary>
		public static eEntityAssetId CharactersFirst { get { return eEntityAssetId.CBS_CHAR_T1_GLADIATOR; } }
		public static eEntityAssetId CharactersLast { get { return eEntityAssetId.CBS_CHAR_HERO_RANGER_QUEEN; } }
		/// <summary>
		/// Hard-coded to match the 17 entries in Characters, and kept in step by hand.
		/// </summary>
		public static int CharactersCount { get { return 17; } }

		/// <summary>
		/// Besides the T1 to T3 ids, the list holds the NPC, enemy and hero ids, so IsCharacters
		/// alone does not tell these groups apart.
		/// </summary>
		public readonly static List<eEntityAssetId> Characters = new List<eEntityAssetId>() { 
				eEntityAssetId.CBS_CHAR_T1_GLADIATOR
				, eEntityAssetId.CBS_CHAR_T1_LADY_RANGER
				, eEntityAssetId.CBS_CHAR_T1_THIEF
				, eEntityAssetId.CBS_CHAR_T2_TANKER
				, eEntityAssetId.CBS_CHAR_T2_VANDAL
				, eEntityAssetId.CBS_CHAR_T2_SKY_BOMBER
				, eEntityAssetId.CBS_CHAR_T2_SORCERER
				, eEntityAssetId.CBS_CHAR_T3_BLOOD_WITCH
				, eEntityAssetId.CBS_CHAR_T3_DRAKE
				, eEntityAssetId.CBS_CHAR_T3_CHAMPION
				, eEntityAssetId.CBS_CHAR_NPC_FAIRY
				, eEntityAssetId.CBS_CHAR_NPC_PIG
				, eEntityAssetId.CBS_CHAR_NPC_ENEMY_LIZARDMAN
				, eEntityAssetId.CBS_CHAR_NPC_ENEMY_ALLIGATOR_KING
				, eEntityAssetId.CBS_CHAR_HERO_SINGA_KING
				, eEntityAssetId.CBS_CHAR_HERO_MAMAKI_KING
				, eEntityAssetId.CBS_CHAR_HERO_RANGER_QUEEN
			};

		/// <summary>
		/// Uses the same inclusive range test as IsBuildings, comparing underlying enum values
		/// against CharactersFirst and CharactersLast.
		/// </summary>
		public static bool IsCharacters(this eEntityAssetId aid) {										// cannot use Characters.Contains
			if(aid >= CharactersFirst && aid <= CharactersLast)
				return true;
			return false;
		}

		/// <summary>
		/// The hero bounds are the last three entries of Characters, and the range between them
		/// must hold only hero ids.
		/// </summary>
		public static eEntityAssetId HeroesFirst { get { return eEntityAssetId.CBS_CHAR_HERO_SINGA_KING; } }
		public static eEntityAssetId HeroesLast { get { return eEntityAssetId.CBS_CHAR_HERO_RANGER_QUEEN; } }
		/// <summary>
		/// Hard-coded to match the 3 entries in Heroes.
		/// </summary>
		public static int HeroesCount { get { return 3; } }

		public readonly static List<eEntityAssetId> Heroes = new List<eEntityAssetId>() { 
				eEntityAssetId.CBS_CHAR_HERO_SINGA_KING
				, eEntityAssetId.CBS_CHAR_HERO_MAMAKI_KING
				, eEntityAssetId.CBS_CHAR_HERO_RANGER_QUEEN
			};

		/// <summary>
		/// This is tested on its own range. If hero ids also fall within the character range, a
		/// caller that needs to separate heroes should check IsHeroes before IsCharacters.
		/// </summary>
		public static bool IsHeroes(this eEntityAssetId aid) {										// cannot use Heroes.Contains
			if(aid >= HeroesFirst && aid <= HeroesLast)
				return true;
			return false;
		}
    }
}
