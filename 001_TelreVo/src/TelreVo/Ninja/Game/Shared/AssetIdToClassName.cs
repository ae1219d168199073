/*
 * Maps each entity asset id to the name of the class that represents it. A static constructor
 * fills an array indexed by id: ids listed in specificClassMap take their mapped name, other ids
 * in the building range become BuildingEntity, ids in the character range become CharacterEntity,
 * and the rest stay null. Find is then a single array read. The string overloads of isBuilding and
 * isCharacter parse the text with DrUtils.GetEnum and return false when parsing fails.
 */
namespace TelreVo.Ninja.Game.Shared
{
  using System;
  using System.Collections.Generic;

  public static class AssetIdToClassName
  {
    //- in other cases, mostly entity AssetId naming match the Class name 

    static Dictionary<eEntityAssetId, string> specificClassMap = new Dictionary<eEntityAssetId, string>
    {
      { eEntityAssetId.BBS_ARMY_FORT, "ArmyFort" },
      { eEntityAssetId.BBS_TRAINING_SHED, "TrainingShed" },
      { eEntityAssetId.BBS_GUILD_FORT, "GuildFort" },
      { eEntityAssetId.BBS_SPELL_FORGE, "SpellForge" },
      { eEntityAssetId.BBS_RESEARCH_LAB, "ResearchLab" },
      { eEntityAssetId.BBS_SINGA_KING_THRONE, "HeroThrone" },
      { eEntityAssetId.BBS_RANGER_QUEEN_THRONE, "HeroThrone" },
      { eEntityAssetId.BBS_MAMAKI_KING_THRONE, "HeroThrone" },
      { eEntityAssetId.BBS_HERO_PORTAL, "HeroPortal" },
      { eEntityAssetId.BBS_VENOM_SPITTER_DECK, "VenomSpitter" },
      { eEntityAssetId.BBS_BOULDER_THROWER, "BoulderThrower" },
      { eEntityAssetId.BBS_DRAKE_OUTPOST, "DrakeOutpost" },

      // barriers
      { eEntityAssetId.BBS_BARRIERS, "Barrier" },

      // repop entities
      { eEntityAssetId.BBS_OBS_REPOP_BUG1_LADYBUG,         "Obstacle" },
      { eEntityAssetId.BBS_OBS_REPOP_BUG2_BEETLE_BLACK,    "Obstacle" },
      { eEntityAssetId.BBS_OBS_REPOP_BUG3_BEETLE_BLUE,     "Obstacle" },
      { eEntityAssetId.BBS_OBS_REPOP_BUG4_BEETLE_GREEN,    "Obstacle" },
      { eEntityAssetId.BBS_OBS_REPOP_BUG5_BEETLE_YELLOW,   "Obstacle" },
      { eEntityAssetId.BBS_OBS_REPOP_BUG6_WORMMOUND,       "Obstacle" },
      { eEntityAssetId.BBS_OBS_REPOP_TOADSTOOL_1_RED,      "Obstacle" },
      { eEntityAssetId.BBS_OBS_REPOP_TOADSTOOL_2_YELLOW,   "Obstacle" },

      // fossils
      { eEntityAssetId.BBS_ENEMY_FOSSIL1,           "Obstacle" },
      { eEntityAssetId.BBS_ENEMY_FOSSIL2,           "Obstacle" },
      { eEntityAssetId.BBS_ENEMY_FOSSIL3,           "Obstacle" },
      { eEntityAssetId.BBS_ENEMY_FOSSIL4,           "Obstacle" },
      { eEntityAssetId.BBS_ENEMY_FOSSIL5,           "Obstacle" },
      { eEntityAssetId.BBS_ENEMY_FOSSIL6_LARGE_FOSSIL,      "Obstacle" },

      // special fossils in Singa map
      { eEntityAssetId.BBS_FOSSIL1_SNAIL_SHELL_1,     "Obstacle" },
      { eEntityAssetId.BBS_FOSSIL2_SNAIL_SHELL_2,     "Obstacle" },
      { eEntityAssetId.BBS_FOSSIL3_DRAGON_BONE_1,     "Obstacle" },
      { eEntityAssetId.BBS_FOSSIL4_DRAGON_BONE_2,     "Obstacle" },
      { eEntityAssetId.BBS_FOSSIL5_DRAGON_SKULL,      "Obstacle" },
      { eEntityAssetId.BBS_FOSSIL6_LARGE_DRAGON_FOSSIL,   "Obstacle" },
    };

    /// <summary>
    /// Slots for the two null ids and for ids with no class stay null, and Find returns null for
    /// them.
    /// </summary>
    static string[] lookUpTable;

    static AssetIdToClassName()
    {
      // The table is sized by COUNT. Ids at or past it are skipped here, and Find
      // throws for them.
      lookUpTable = new string[(int)eEntityAssetId.COUNT];
      foreach (eEntityAssetId val in Enum.GetValues(typeof(eEntityAssetId)))
      {
        // Both null ids are skipped, so their slots stay null.
        if (val == eEntityAssetId.BBS_NULL) continue;
        if (val == eEntityAssetId.CBS_NULL) continue;
        if ((int)val >= (int)eEntityAssetId.COUNT) continue;

        // TryGetValue writes straight into the array slot. On a miss it writes null and the range
        // checks below fill the slot, so BBS_ARMY_FORT gets "ArmyFort" while an unlisted building
        // gets "BuildingEntity".
        if (specificClassMap.TryGetValue(val, out lookUpTable[(int)val])) continue;

        // The building range is tested first, so an id in both ranges becomes BuildingEntity.
        if (isBuilding(val)) lookUpTable[(int)val] = "BuildingEntity";
        else if (isCharacter(val)) lookUpTable[(int)val] = "CharacterEntity";
        else LogWarning("Missing class for AssetId=" + val);
      }
    }

    /// <summary>
    /// Runs after the static constructor, so the table is already filled.
    /// </summary>
    public static string Find(eEntityAssetId assetId)
    {
      return lookUpTable[(int)assetId];
    }

    public static bool isBuilding(eEntityAssetId assetId)
    {
      // Both ends of the range are inclusive.
      if (assetId >= eEntityAssetIdEnums.BuildingsFirst && assetId <= eEntityAssetIdEnums.BuildingsLast) return true;
      return false;
    }

    public static bool isBuilding(string assetId)
    {
      eEntityAssetId assetEnum;
      // A name that GetEnum cannot turn into an id counts as neither building nor character.
      bool success = DrUtils.GetEnum<eEntityAssetId>(out assetEnum, assetId);
      if (!success) return false;
      return isBuilding(assetEnum);
    }

    public static bool isCharacter(eEntityAssetId assetId)
    {
      if (assetId >= eEntityAssetIdEnums.CharactersFirst && assetId <= eEntityAssetIdEnums.CharactersLast) return true;
      return false;
    }

    public static bool isCharacter(string assetId)
    {
      eEntityAssetId assetEnum;
      bool success = DrUtils.GetEnum<eEntityAssetId>(out assetEnum, assetId);
      if (!success) return false;
      return isCharacter(assetEnum);
    }

    private static void LogWarning(string message)
    {
    }
  }
}
