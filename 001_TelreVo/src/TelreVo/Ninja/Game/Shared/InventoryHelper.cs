/*
 * Static helpers that read and change a player's InventoryDto in place. They cover troop and
 * resource checks, capacity totals for own and guild troops, guarded adds and removals of gold
 * dust, essence, rainbow essence, crystal, relics, spells and troops, and login-reward day
 * counting. The bundle Add overloads (inbox resource data, achievement rewards, mission rewards)
 * split each bundle into one call per resource to the per-type Add. That Add checks the range,
 * writes the field and, for the three capped resources, raises OnInventoryResourceChange. CanAdd
 * runs the same checks without writing, so a caller can test a whole bundle first, because a
 * bundle Add stops at the first failing part and keeps the parts already applied.
 */
using System;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo.Ninja.Game.Shared {
  public static class InventoryHelper {
    /// <summary>
    /// Receives the resource type, its new stored amount and its cap, both widened to float.
    /// </summary>
    public delegate void onInventoryResourceChange(eItemTypeId type, float newamt, float max);
    /// <summary>
    /// Static, so one handler is shared by every caller. Null means no notification. It is raised
    /// only by the per-type Add, after a successful write of gold dust, essence or rainbow essence,
    /// and never for crystal.
    /// </summary>
    public static onInventoryResourceChange OnInventoryResourceChange = null;

    public static bool IsHaveAnyGuildTroops(InventoryDto invDto) {
      return invDto.GuildTroops.Count > 0;
    }

    /// <summary>
    /// Returns true at the first slot with a positive count, and false for an empty array. Unlike
    /// GetTroopsCapacity, hero slots are not skipped here.
    /// </summary>
    public static bool IsHaveAnyTroops(InventoryDto invDto) {
      for (int i = 0; i < invDto.Troops.Length; i++) {
        if (invDto.Troops[i] > 0) { return true; }
      }

      return false;
    }

    public static bool AnythingLeftToDeploy(PlayerState player)
    {
      // check if player has any troops or spell to test
      if (player.HaveAnyTroops()) { return true; }
      if (player.HaveAnySpells()) { return true; }

      return false;
    }

    /// <summary>
    /// Only the three capped resources are known here; crystal and every other type report false,
    /// even when the required amount is zero.
    /// </summary>
    public static bool HasEnoughResource(eItemTypeId type, InventoryDto dto, float requiredAmount)
    {
      switch (type) {
        case eItemTypeId.ITY_GOLD_DUST: return dto.GoldDust >= requiredAmount;
        case eItemTypeId.ITY_ESSENCE: return dto.Essence >= requiredAmount;
        case eItemTypeId.ITY_RAINBOWESSENCE: return dto.RainbowEssence >= requiredAmount;
        default: return false;
      }
    }

    /// <summary>
    /// Full means exactly equal to the cap, not greater than or equal to it. Unlisted types report
    /// false.
    /// </summary>
    public static bool IsResourceFull(eItemTypeId type, InventoryDto dto, InventoryMax iMax)
    {
      switch (type) {
        case eItemTypeId.ITY_GOLD_DUST: return dto.GoldDust == iMax.GoldDustMax;
        case eItemTypeId.ITY_ESSENCE: return dto.Essence == iMax.EssenceMax;
        case eItemTypeId.ITY_RAINBOWESSENCE: return dto.RainbowEssence == iMax.RainbowEssenceMax;
        default: return false;
      }
    }

    /// <summary>
    /// Crystal and any other type not listed below return 0.
    /// </summary>
    public static int GetInventoryByProduceType(InventoryDto dto, eItemTypeId type)
    {
      if(type == eItemTypeId.ITY_GOLD_DUST) {
        return dto.GoldDust;
      }

      if(type == eItemTypeId.ITY_ESSENCE) {
        return dto.Essence;
      }

      if(type == eItemTypeId.ITY_RAINBOWESSENCE) {
        return dto.RainbowEssence;
      }

      return 0;
    }

    /// <summary>
    /// Troops slot i belongs to asset id CharactersFirst + i. Each non-hero slot with known
    /// properties adds storeCapacity times its count. For example, a slot holding 5 units with
    /// storeCapacity 3 adds 15 to the total.
    /// </summary>
    public static int GetTroopsCapacity(InventoryDto invDto, CharacterData charData) {
      int count = 0;
      for (int i = 0; i < invDto.Troops.Length; i++) {
        eEntityAssetId assetId = (eEntityAssetId)(i + (int)eEntityAssetIdEnums.CharactersFirst);
        if (eEntityAssetIdEnums.IsHeroes(assetId)) {
          continue;
        }

        var cData = charData.GetProperties(assetId);
        if (cData == null) {
          continue;
        }

        count += cData.storeCapacity * invDto.Troops[i];
      }

      return count;
    }

    /// <summary>
    /// A guild level of zero or less returns 0 without looking up any fort data. Otherwise it
    /// defers to the overload that takes the level.
    /// </summary>
    public static int GuildRemainTroopsCapacity(InventoryDto invDto, WorldDto world, GameDataCommon gameData)
    {
      int guildLevel = WorldDtoHelper.GuildLevel(world);
      if (guildLevel <= 0) { return 0; }

      return GuildRemainTroopsCapacity(invDto, world, gameData, guildLevel);
    }

    public static int GuildRemainTroopsCapacity(InventoryDto invDto, WorldDto world, GameDataCommon gameData, int guildLevel)
    {
      int count = GuildTroopsCapacityCount(invDto, gameData.CharacterData);
      int max = GuildTroopsCapacityMax(invDto, gameData.BuildingFunctionData, guildLevel);

      // Clamps the result to 0, so callers never receive a negative free capacity.
      if ( count > max) { return 0; } // this shouldn't happen

      return max - count;
    }

    /// <summary>
    /// The maximum is the sum of the caps of the guild fort's storage slots at this level whose
    /// type is ITY_CHAR. For example, storage1 as ITY_CHAR with cap 20, storage2 of another type
    /// and storage3 as ITY_CHAR with cap 10 give 30.
    /// </summary>
    public static int GuildTroopsCapacityMax(InventoryDto invDto, BuildingFunctionData buildFuncData, int guildLevel) {
      int max = 0;
      if (guildLevel < 1) { return 0; }

      // calculate max capacity
      BuildingFunctionData.Data buildData = buildFuncData.Get(eEntityAssetId.BBS_GUILD_FORT, guildLevel);
      if (buildData.storage1.type == eItemTypeId.ITY_CHAR) {
        max += buildData.storage1.cap;
      }
      if (buildData.storage2.type == eItemTypeId.ITY_CHAR) {
        max += buildData.storage2.cap;
      }
      if (buildData.storage3.type == eItemTypeId.ITY_CHAR) {
        max += buildData.storage3.cap;
      }

      return max;
    }

    /// <summary>
    /// Each GuildTroops entry stands for one unit and adds its character's storeCapacity once.
    /// Entries whose CharId has no properties are skipped.
    /// </summary>
    public static int GuildTroopsCapacityCount(InventoryDto invDto, CharacterData charData)
    {
      int count = 0;
      foreach (var troopData in invDto.GuildTroops) {
        CharacterProperties prop = charData.GetProperties(troopData.CharId);
        if (prop == null) {
          continue;
        }

        count += prop.storeCapacity;
      }

      return count;
    }

    /// <summary>
    /// Checks each resource in the same order Add applies them, with overflow not allowed, so any
    /// capped resource that would pass its cap fails the whole bundle. Zero amounts still pass
    /// through the check. A relic is checked only when its amount is positive: RelicId must parse
    /// to eRelicId, and the stored count must not overflow.
    /// </summary>
    public static bool CanAdd(string playerId, InventoryDto invDto, InboxMessage.ResourceData data, InventoryMax invMax)
    {
      bool success = CanAdd(playerId, invDto, invMax, eItemTypeId.ITY_GOLD_DUST, data.GoldDust);
      if (!success) { return false; }

      success = CanAdd(playerId, invDto, invMax, eItemTypeId.ITY_ESSENCE, data.Essence);
      if (!success) { return false; }

      success = CanAdd(playerId, invDto, invMax, eItemTypeId.ITY_RAINBOWESSENCE, data.RainbowEssence);
      if (!success) { return false; }

      success = CanAdd(playerId, invDto, invMax, eItemTypeId.ITY_CRYSTAL, data.Crystal);
      if (!success) { return false; }

      if (data.Relic > 0) {
        eRelicId relicId;
        success = DrUtils.GetEnum<eRelicId>(out relicId, data.RelicId);
        if (!success) { return false; }

        int curAmt = invDto.Relics[(int)relicId];
        // Written as a subtraction so that the check itself cannot overflow. For example, with
        // curAmt = int.MaxValue - 5 and Relic = 6, 5 < 6 gives false.
        if (int.MaxValue - curAmt < data.Relic) { return false; }
      }
      return true;
    }

    /// <summary>
    /// Applies the bundle with dropOverFlow false, so a capped resource that would pass its cap
    /// refuses instead of clamping. The first failure returns false and leaves the resources
    /// already added in place, which is why CanAdd is meant to run first.
    /// </summary>
    public static bool Add(string playerId, InventoryDto invDto, InboxMessage.ResourceData data, InventoryMax invMax, TransactionData transaction, string source)
    {
      bool success = Add(playerId, invDto, invMax, eItemTypeId.ITY_GOLD_DUST, data.GoldDust, source, false, transaction.UserId, transaction.GameCenterId);
      if (!success) { return false; }

      success = Add(playerId, invDto, invMax, eItemTypeId.ITY_ESSENCE, data.Essence, source, false, transaction.UserId, transaction.GameCenterId);
      if (!success) { return false; }

      success = Add(playerId, invDto, invMax, eItemTypeId.ITY_RAINBOWESSENCE, data.RainbowEssence, source, false, transaction.UserId, transaction.GameCenterId);
      if (!success) { return false; }

      success = Add(playerId, invDto, invMax, eItemTypeId.ITY_CRYSTAL, data.Crystal, source, false, transaction.UserId, transaction.GameCenterId);
      if (!success) { return false; }

      if (data.Relic > 0) {
        eRelicId relicId;
        success = DrUtils.GetEnum<eRelicId>(out relicId, data.RelicId);
        if (!success) { return false; }

        int curAmt = invDto.Relics[(int)relicId];
        if (int.MaxValue - curAmt < data.Relic) { return false; }

        // Reached only after the overflow check above, so the sum stays within int range.
        invDto.Relics[(int)relicId] += data.Relic;
      }
      return true;
    }

    /// <summary>
    /// Achievement rewards carry no reward id, so eEntityAssetId.NULL is passed for both slots. The
    /// source string is built from the achievement's baseId.
    /// </summary>
    public static bool Add(string playerId, InventoryDto invDto, PlayerAchievementItem data, InventoryMax invMax, TransactionData transaction) {
      string source = "Achievement_" + data.baseId.ToString();
      bool success;

      success = Add(playerId, invDto, data.reward1Type, data.reward1Amount, eEntityAssetId.NULL,
        invMax, source, transaction.UserId, transaction.GameCenterId);
      if (!success) { return false; }

      success = Add(playerId, invDto, data.reward2Type, data.reward2Amount, eEntityAssetId.NULL,
        invMax, source, transaction.UserId, transaction.GameCenterId);
      if (!success) { return false; }

      return true;
    }

    /// <summary>
    /// Passes the reward ids through, so an ITY_CHAR reward can reach the matching Troops slot.
    /// </summary>
    public static bool Add(string playerId, InventoryDto invDto, PlayerMissionItem data, InventoryMax invMax, TransactionData transaction)
    {
      string source = "Mission_" + data.baseId.ToString();
      bool success;

      success = Add(playerId, invDto, data.reward1Type, data.reward1Amount, data.reward1Id,
        invMax, source, transaction.UserId, transaction.GameCenterId);

      if (!success) { return false; }

      success = Add(playerId, invDto, data.reward2Type, data.reward2Amount, data.reward2Id,
        invMax, source, transaction.UserId, transaction.GameCenterId);
      if (!success) { return false; }

      return true;
    }

    /// <summary>
    /// The float amount is truncated to int, so 2.9 grants 2. XP, ITY_NULL and NULL (the empty
    /// reward slot of the mission table) change no inventory and count as success.
    /// </summary>
    public static bool Add(string playerId, InventoryDto invDto, eItemTypeId rewardType,float rewardAmount, eEntityAssetId rewardId,
      InventoryMax invMax, string source, string userId, string gameCenterId)
    {

      switch (rewardType) {
        case eItemTypeId.ITY_XP:
        case eItemTypeId.ITY_NULL:
        case eItemTypeId.NULL:
          break;
        case eItemTypeId.ITY_GOLD_DUST:
        case eItemTypeId.ITY_ESSENCE:
        case eItemTypeId.ITY_CRYSTAL:
        case eItemTypeId.ITY_RAINBOWESSENCE:
          // Passes dropOverFlow = true, so a reward above the cap is clamped to the cap. Only a
          // result below zero makes it fail.
          bool success = InventoryHelper.Add(playerId, invDto, invMax, rewardType, (int)rewardAmount, source, true, userId, gameCenterId);
          if (!success) {
            return false;
          }
          break;
        case eItemTypeId.ITY_CHAR:
          // Maps the asset id to its Troops slot. An id outside the array is skipped, yet the
          // method still reports success.
          int rewardCharId = (int)rewardId - (int)eEntityAssetIdEnums.CharactersFirst;
          if(rewardCharId >= 0 && rewardCharId < invDto.Troops.Length) {
            invDto.Troops[rewardCharId] += (int)rewardAmount;
          }
          break;
        default:
          // An unsupported type is only logged, and the method still returns true.
          LogError("InventoryHelper not support add reward" + rewardType);
          break;
      }

      return true;
    }

    /// <summary>
    /// For the capped resources, a negative result fails. Otherwise dropOverFlow clamps the result
    /// to the cap, and without it any excess fails. For example, GoldDust 900 with cap 1000 and
    /// amount 200 stores 1000 with dropOverFlow and returns false without it. Crystal has no cap
    /// and raises no event. Unknown types are logged and still return true.
    /// </summary>
    public static bool Add(string PlayerId, InventoryDto invDto, InventoryMax invMax, eItemTypeId type, int amount, string source, bool dropOverFlow = false, string userId = "", string gameCenterId = "")
    {
      bool success = true;
      switch (type) {
        case eItemTypeId.ITY_GOLD_DUST:
          int newAmt = invDto.GoldDust + amount;
          if (newAmt < 0) { success = false; }
          if (success) {
            if (dropOverFlow) {
              newAmt = System.Math.Min(newAmt, invMax.GoldDustMax);
            } else if (newAmt > invMax.GoldDustMax) {
              success = false;
            }
          }

          // Nothing has been written before this point, so a failed check leaves the inventory
          // unchanged.
          if (!success) { return false; }
          invDto.GoldDust = newAmt;

          if(OnInventoryResourceChange != null) {
            OnInventoryResourceChange(type, invDto.GoldDust, invMax.GoldDustMax);
          }

          break;
        case eItemTypeId.ITY_ESSENCE:
          newAmt = invDto.Essence + amount;
          if (newAmt < 0) { success = false; }
          if (success) {
            if (dropOverFlow) {
              newAmt = System.Math.Min(newAmt, invMax.EssenceMax);
            } else if (newAmt > invMax.EssenceMax) {
              success = false;
            }
          }

          if (!success) { return false; }
          invDto.Essence = newAmt;

          if (OnInventoryResourceChange != null) {
            OnInventoryResourceChange(type, invDto.Essence, invMax.EssenceMax);
          }

          break;
        case eItemTypeId.ITY_RAINBOWESSENCE:
          newAmt = invDto.RainbowEssence + amount;
          if (newAmt < 0) { success = false; }

          if (success) {
            if (dropOverFlow) {
              newAmt = System.Math.Min(newAmt, invMax.RainbowEssenceMax);
            } else if (newAmt > invMax.RainbowEssenceMax) {
              success = false; 
            }
          }

          if (!success) { return false; }
          invDto.RainbowEssence = newAmt;

          if (OnInventoryResourceChange != null) {
            OnInventoryResourceChange(type, invDto.RainbowEssence, invMax.RainbowEssenceMax);
          }

          break;
        case eItemTypeId.ITY_CRYSTAL:
          newAmt = invDto.Crystal + amount;
          if (newAmt < 0) { 
            LogWarning("Crystal amount would be less than zero if addin:g: " + amount);
            return false; }
          // Crystal only has to stay at zero or above; no cap applies and no change event is
          // raised.
          invDto.Crystal += amount;
          break;
        default:
          LogWarning("Unknown resource type: " + type);
          break;
      }
      return true;
    }

    /// <summary>
    /// Performs the same range checks as Add without writing anything. allowOverFlow skips only the
    /// cap test, and crystal is only checked against zero. Unlike Add, an unknown type returns
    /// false here.
    /// </summary>
    public static bool CanAdd(string PlayerId, InventoryDto invDto, InventoryMax invMax, eItemTypeId type, int amount, bool allowOverFlow = false)
    {
      switch (type) {
        case eItemTypeId.ITY_GOLD_DUST:
          int newAmt = invDto.GoldDust + amount;
          if (newAmt < 0) { return false; }
          if (!allowOverFlow && newAmt > invMax.GoldDustMax) { return false; }
          break;
        case eItemTypeId.ITY_ESSENCE:
          newAmt = invDto.Essence + amount;
          if (newAmt < 0) { return false; }
          if (!allowOverFlow && newAmt > invMax.EssenceMax) { return false; }
          break;
        case eItemTypeId.ITY_RAINBOWESSENCE:
          newAmt = invDto.RainbowEssence + amount;
          if (newAmt < 0) { return false; }
          if (!allowOverFlow && newAmt > invMax.RainbowEssenceMax) { return false; }
          break;
        case eItemTypeId.ITY_CRYSTAL:
          newAmt = invDto.Crystal + amount;
          if (newAmt < 0) { return false; }
          break;
        default:
          LogWarning("CanAdd Unknown resource type: " + type);
          return false;
      }

      return true;
    }

    
    /// <summary>
    /// Spells are keyed by the enum name string, and a negative count removes spells. A spell not
    /// yet stored is added with any count of zero or more, but a negative count for it fails. For
    /// example, with 3 stored and count -5 the result would be -2, so the method returns false and
    /// leaves the entry unchanged.
    /// </summary>
    public static bool AddSpell(string playerId, InventoryDto invDto, eSpellId spellId, int count) {
      string spellIdStr = spellId.ToString();
      if (!invDto.Spells.ContainsKey(spellIdStr)) {
        if (count < 0) {
          LogWarning("Trying to remove non-existing spell " + spellIdStr + " from inventory");
          return false;
        }

        invDto.Spells.Add(spellIdStr, count);
        return true;
      }

      int newval = invDto.Spells[spellIdStr] + count;
      if (newval < 0) {
        LogWarning("Trying to remove more spells than available. Spell=" + spellIdStr + " Count=" + invDto.Spells[spellIdStr] + " Add=" + count);
        return false;
      }

      invDto.Spells[spellIdStr] = newval;
      return true;
    }

    /// <summary>
    /// Sums the counts of every spell entry; an empty dictionary gives 0.
    /// </summary>
    public static int GetTotalSpellCount(InventoryDto invDto) {
      int count = 0;
      foreach (var item in invDto.Spells) {
        count += item.Value;
      }

      return count;
    }

    #region login count

    /// <summary>
    /// The last entry of lr.data sets the cycle length, so data must not be empty. For example, if
    /// the last dayCount is 7, day 7 becomes 8, which is past 7, so it wraps to 1.
    /// </summary>
    public static int IncreaseLoginCounter(int day, LoginReward lr) {
      day++;
      if (day > lr.data[lr.data.Length - 1].dayCount) {
        day = 1;
      }

      return day;
    }

    /// <summary>
    /// Both values are UTC DateTime ticks. For example, at 10:00 the refresh point is 15:00 of the
    /// previous day. The comparison is strict, so a claim made exactly at the refresh tick still
    /// allows an increase.
    /// </summary>
    public static bool CanIncreaseLoginCounter( long ticksNow, long lastClaim) {
      // the counter can increase once the last claim is before the most recent 3pm UTC
      int refreshHour = 15;

      var now = new DateTime(ticksNow, DateTimeKind.Utc);
      var refreshTime = new DateTime(now.Year, now.Month, now.Day, refreshHour, 0, 0, DateTimeKind.Utc);
      // Before 15:00, today's refresh has not happened yet, so the previous day's refresh time
      // applies.
      if(now.Hour < refreshHour) {
        refreshTime = refreshTime.AddDays(-1);
      }

      if (lastClaim > refreshTime.Ticks) {
        return false;
      }

      return true;
    }

    #endregion

    /// <summary>
    /// Routes helper messages to the shared UniversalLogger.
    /// </summary>
    static void LogError(string msg) {
      UniversalLogger.LogError(msg);
    }


    static void LogWarning(string msg) {
      UniversalLogger.LogWarning(msg);
    }


  }


}
