/*
 * Decides whether one player mission's goal is met by reading the player DTO, the player summary,
 * the world entities and the stored achievement progress, and counts how many mission claims
 * remain. IsComplete switches on the mission type and reads its string parameters typeParam1 and
 * typeParam2. Enum parameters are parsed with DrUtils.GetEnum, and a failed parse is mostly logged
 * and returns false. Numeric parameters go through int.Parse, which throws on malformed text.
 * Several mission types are never completed by this check.
 */
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo.Ninja.Game.Shared
{
  public static class MissionHelper
  {
    /// <summary>
    /// Subtracts the number of claims from a fixed total of 27. A null mission or a null claim list
    /// yields 27, and more than 27 claims gives a negative count.
    /// </summary>
    public static int AvailableMissionCount(MissionDto mission)
    {
      int max = 27;
      int claimsCount = 0;
      if (mission != null && mission.ClaimList != null)
      {
        claimsCount = mission.ClaimList.Count;
      }

      return max - claimsCount;
    }

    public static bool IsComplete(PlayerMissionItem item,
      PlayerDto player, PlayerSummaryDto summary, WorldDto world, ProgressionData progressionData)
    {
      switch (item.typeId)
      {
        case PlayerMissionTypeId.PAT_BUILD_MAKE_STRUCTURE_START:
          {
            eEntityAssetId entityId;
            bool success = DrUtils.GetEnum<eEntityAssetId>(out entityId, item.typeParam1);
            if (!success)
            {
              LogError("Unsupported PAT_BUILD_MAKE_STRUCTURE_START eEntityAssetId typeParam1" + item.typeParam1);
              return false;
            }

            // return true if any/1 structure is under construction
            var entityList = WorldDtoHelper.FindWorldEntityByAssetId(world, entityId);
            if (entityList == null) { return false; }
            foreach (var entity in entityList)
            {
              if (entity.State == WorldEntityState.CONSTRUCT) { return true; }
            }

            return false;
          }
        case PlayerMissionTypeId.PAT_BUILD_ENHANCE_STRUCTURE_START:
          {
            eEntityAssetId entityId;
            bool success = DrUtils.GetEnum<eEntityAssetId>(out entityId, item.typeParam1);
            if (!success)
            {
              LogError("Unsupported PAT_BUILD_ENHANCE_STRUCTURE_START eEntityAssetId typeParam1" + item.typeParam1);
              return false;
            }

            // return true if any/1 structure is upgrading
            var entityList = WorldDtoHelper.FindWorldEntityByAssetId(world, entityId);
            if (entityList == null) { return false; }
            // The target level comes from typeParam2 and must be numeric.
            int targetLvl = int.Parse(item.typeParam2);
            foreach (var entity in entityList)
            {
              if (entity.State != WorldEntityState.CONSTRUCT) { continue; }
              // An entity under construction at level L will reach L + 1. For example, level 4
              // under construction with target 5 gives 5 >= 5, so the mission is complete.
              if (entity.Level + 1 >= targetLvl) { return true; }
            }
            return false;
          }
        case PlayerMissionTypeId.PAT_BUILD_ENHANCE_STRUCTURE:
          {
            eEntityAssetId entityId;
            bool success = DrUtils.GetEnum<eEntityAssetId>(out entityId, item.typeParam1);
            if (!success)
            {
              LogError("Unsupported PAT_BUILD_ENHANCE_STRUCTURE eEntityAssetId typeParam1" + item.typeParam1);
              return false;
            }

            // return true if any/1 structure have finished upgrad
            var entityList = WorldDtoHelper.FindWorldEntityByAssetId(world, entityId);
            if (entityList == null) { return false; }
            int targetLvl = int.Parse(item.typeParam2);
            foreach (var entity in entityList)
            {
              // Any entity of that asset at or above the target level counts, whatever its current
              // state.
              if (entity.Level < targetLvl) { continue; }
              return true;
            }

            return false;
          }
        case PlayerMissionTypeId.PAT_GUILD_REQUEST_TROOPS:
          {
            // Needs both guild membership and a recorded troop-request time greater than zero.
            if (!string.IsNullOrEmpty(summary.GuildId)
              && player.Inventory.GuildLastRequestToopsTicks > 0)
            {
              return true;
            }

            return false;
          }

        case PlayerMissionTypeId.PAT_GUILD_DONATE_TROOPS_COUNT:
          {
            // Compares the summary's running donation total with the count required in typeParam1.
            int totalTroopsCount = int.Parse(item.typeParam1);
            if (summary.TroopsDonated >= totalTroopsCount)
            {
              return true;
            }
            return false;
          }

        case PlayerMissionTypeId.PAT_PVP_WIN_RAID_COUNT:
          {
            int totalCount = int.Parse(item.typeParam1);
            // Progress for this type is stored under the type's name as a plain integer string. A
            // missing or empty entry means not complete.
            string progressData = player.Achievement.GetProgress(item.typeId.ToString());
            if (string.IsNullOrEmpty(progressData))
            {
              return false;
            }
            int currCount = int.Parse(progressData);
            if (currCount >= totalCount)
            {
              return true;
            }
            return false;
          }
        // Progress for these types is a JSON counter of nodes. The node whose Id equals typeParam1
        // must have a Count of at least typeParam2, and any one matching node with a large enough
        // count is enough.
        case PlayerMissionTypeId.PAT_BUILD_REMOVE_STRUCTURE_REPOP:
        case PlayerMissionTypeId.PAT_BUILD_MAKE_STRUCTURE_TYPE_COUNT:
        case PlayerMissionTypeId.PAT_PVE_DAILY_ITEM_GET:
          {
            string id = item.typeParam1;
            int required = int.Parse(item.typeParam2);

            string progressData = player.Achievement.GetProgress(item.typeId.ToString());
            if (string.IsNullOrEmpty(progressData))
            {
              return false;
            }

            var counter = JsonFx.Json.JsonReader.Deserialize<AchievementDto.ProgressData_Counter>(progressData);
            if (counter == null || counter.Nodes == null)
            {
              return false;
            }

            foreach (var node in counter.Nodes)
            {
              if (node.Id != id)
              {
                continue;
              }

              if (node.Count >= required)
              {
                return true;
              }
            }

            return false;
          }

        case PlayerMissionTypeId.PAT_PVE_CAMPAIGN_CLEAR:
          {
            eMapId mapId;
            bool success = DrUtils.GetEnum<eMapId>(out mapId, item.typeParam1);
            if (!success)
            {
              LogError("Unsupported PAT_PVE_CAMPAIGN_CLEAR eMapId typeParam1" + item.typeParam1);
              return false;
            }

            eMapModeId mapModeId;
            success = DrUtils.GetEnum<eMapModeId>(out mapModeId, item.typeParam2);
            if (!success)
            {
              LogError("Unsupported PAT_PVE_CAMPAIGN_CLEAR eMapModeId typeParam2" + item.typeParam2);
              return false;
            }

            // The map and mode count as cleared once at least one star is recorded for them.
            int star = ProgressionDtoHelper.GetStar(player.Progression, mapId, mapModeId);
            if (star > 0)
            {
              return true;
            }

            return false;
          }

        // The character id is read from typeParam2, and a failed parse returns false without
        // logging. The mission is complete if that character appears in the troop list of any
        // training shed.
        case PlayerMissionTypeId.PAT_CHAR_TRAIN_START:
          {
            var trainWorldEntityList = WorldDtoHelper.FindWorldEntityByAssetId(world, eEntityAssetId.BBS_TRAINING_SHED);
            if (trainWorldEntityList == null)
            {
              return false;
            }

            eEntityAssetId charAssetId;
            bool success = DrUtils.GetEnum<eEntityAssetId>(out charAssetId, item.typeParam2);
            if (!success)
            {
              return false;
            }

            foreach (var trainWorldEntity in trainWorldEntityList)
            {
              var trainingShedParam = TrainingShedParamData.Create(trainWorldEntity);
              if (trainingShedParam == null)
              {
                continue;
              }

              if (trainingShedParam.TroopsList == null)
              {
                continue;
              }

              foreach (var nodeData in trainingShedParam.TroopsList)
              {
                if (nodeData.Id == charAssetId)
                {
                  return true;
                }
              }
            }

            return false;
          }

        case PlayerMissionTypeId.PAT_BUILD_REPAIR_STRUCTURE:
          {
            eEntityAssetId entityId;
            bool success = DrUtils.GetEnum<eEntityAssetId>(out entityId, item.typeParam1);
            if (!success)
            {
              LogError("Unsupported PAT_BUILD_REPAIR_STRUCTURE eEntityAssetId typeParam1" + item.typeParam1);
              return false;
            }

            int reqLevel = int.Parse(item.typeParam2);
            var entityList = WorldDtoHelper.FindWorldEntityByAssetId(world, entityId);
            if (entityList == null) { return false; }

            foreach (var entity in entityList)
            {
              // Entities under repair are skipped. Any other entity at or above the required level
              // completes the mission.
              if (entity.State == WorldEntityState.REPAIR) { continue; }

              if (entity.Level >= reqLevel) { return true; }
            }

            return false;
          }

        // These types never complete through this check, and the default branch likewise returns
        // false for every type not listed.
        case PlayerMissionTypeId.PAT_BUILD_COLLECT_RESOURCE_STRUCTURE:  //should trigger client side
        case PlayerMissionTypeId.PAT_BUILD_ENHANCE_COMPLETE_NOW_USE:
        case PlayerMissionTypeId.PAT_BUILD_MAKE_COMPLETE_NOW_USE:
        case PlayerMissionTypeId.PAT_SHOP_ITEM_PURCHASE:
        case PlayerMissionTypeId.PAT_CHAR_TRAIN_COMPLETE_NOW_USE:
          return false;

        default:
          return false;
      }
    }

    static void LogInfo(string msg)
    {
      UniversalLogger.LogInfo(msg);
    }

    static void LogError(string msg)
    {
      UniversalLogger.LogError(msg);
    }

  }
}
