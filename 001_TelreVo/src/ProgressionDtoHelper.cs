/*
 * Answers progression questions about a player's PVE maps and daily maps by reading the Loot slots
 * and per-mode star counts in ProgressionDto against the prerequisite tables in ProgressionData.
 * Loot is indexed by map value minus PVEStartIndex, and every per-mode array by mode value minus
 * one, so modes are numbered from 1. ResolveDailyMap drives the daily cycle: once the stored reset
 * tick is reached, it calls PickDailyMap for modes 1 to 3. PickDailyMap relies on GetDailyMap and
 * IsAvailable, and the chosen map and appear-after node are written back as enum name strings.
 * HasClearedDaily and ClearDaily then read and write those same slots, using the LBS_NULL name as
 * the cleared marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

public class ProgressionDtoHelper
{
	public static bool IsAvailable(eMapId mapId, eMapModeId mode, ProgressionDto dto, ProgressionData data)
	{
		// A null prerequisite list means the map and mode have no entry, so the map is never
		// available; an empty list means it is open from the start.
		var preReq = data.GetPrerequisite(mapId, mode);
		if (preReq == null)
			return false;

		if (preReq.Count == 0)
			return true;

		foreach (var p in preReq)
		{
			// A prerequisite whose Loot slot is null is skipped, so it does not block
			// availability.
			var lootNode = dto.Loot[(int)p.Id - eMapIdEnums.PVEStartIndex];
			if (lootNode == null)
				continue;
            // Each prerequisite carries its own mode, so the stars checked may come from a
            // different mode than the one asked about; for example, ModeId 1 reads StarCount[0].
            var i = (int)p.ModeId - 1;
			if (lootNode.StarCount == null || lootNode.StarCount[i] < p.StarCount)
				return false;
		}

		return true;
	}

	public static eMapId GetAnyPredecessor(eMapId mapId, ProgressionDto dto, ProgressionData data)
	{
		// Only normal-mode prerequisites are consulted, and the first one is returned;
		// LBS_NPC_PVE_001 comes back both when the table has no entry and when the list is empty.
		var preReq = data.GetPrerequisite(mapId, eMapModeId.LMT_NORMAL);
		if (preReq == null)
			return eMapId.LBS_NPC_PVE_001;

		if (preReq.Count == 0)
			return eMapId.LBS_NPC_PVE_001;

		return preReq[0].Id;
	}

	public static int GetStar(ProgressionDto dto, eMapId mapId, eMapModeId modeId)
	{
		var mapNode = dto.Loot[(int)mapId - eMapIdEnums.PVEStartIndex];
		return mapNode.StarCount[(int)modeId - 1];
	}

	public static float GetDurationToReset(ProgressionDto dto, eMapModeId modeId, long nowTicks)
	{
		var ticks = dto.NextChanceTicks[(int)modeId - 1];
		// The result is negative once the stored tick has passed; a reset 30 seconds ago gives
		// -30.
		return (float)TimeSpan.FromTicks(ticks - nowTicks).TotalSeconds;
	}

	public static int CountTotalTrophies(ProgressionDto dto, eMapModeId mode)
	{
		var total = 0;
		var modeIdx = (int)mode - 1;

		foreach(var loot in dto.Loot)
		{
			// Only positive counts are added, so a zero or negative entry leaves the total
			// unchanged.
			if (loot.StarCount[modeIdx] > 0) 
				total += loot.StarCount[modeIdx];
		}

		return total;
	}

	public static bool HasDailyMap(PlayerDto playerDto, ProgressionData progData, eMapModeId mode)
	{
		if (mode == eMapModeId.LMT_NULL) // Any
		{
			// Modes 1 to 3 are tried in turn, and the first one with a daily map ends the search.
			for (int i = 1; i < 4; i++) 
				if (HasDailyMap(playerDto, progData, (eMapModeId)i))
					return true;

			return false;
		}

		// A mode has a daily map when its slot holds a map name other than LBS_NULL and the mode
		// passes IsAvailable for LBS_NPC_PVE_002.
		return playerDto.Progression.NextDailyMap[(int)mode - 1] != eMapId.LBS_NULL.ToString() && IsAvailable(eMapId.LBS_NPC_PVE_002, mode, playerDto.Progression, progData);
	}

	public static bool IsDailyMap(eMapId mapId)
	{
		return (int)mapId >= eMapIdEnums.DailyStartIndex && (int)mapId <= eMapIdEnums.DailyEndIndex;
	}

	public static void ResolveDailyMap(long nowTicks, PlayerDto dto, ProgressionData progData)
	{
		// Work is skipped until the stored reset tick is reached, unless the slot array or its
		// first slot is still unset.
		if (nowTicks < dto.NextDailyMap && dto.Progression.NextDailyMap != null && dto.Progression.NextDailyMap[0] != null)
			return;
		// Missing slot arrays are made as ProgressionDto makes them, one slot per mode.
		if (dto.Progression.NextDailyMap == null)
			dto.Progression.NextDailyMap = new string[(int)ProgressionNode.eMode.Count];
		if (dto.Progression.DailyMapAppearAfter == null)
			dto.Progression.DailyMapAppearAfter = new string[(int)ProgressionNode.eMode.Count];

		for (int i = 1; i <= 3; i++)
		{
			// A fresh slot is seeded with LBS_NULL and an appear-after name before picking,
			// because GetDailyMap parses DailyMapAppearAfter with Enum.Parse, which fails on null.
			if (dto.Progression.NextDailyMap[i - 1] == null)
			{
				dto.Progression.NextDailyMap[i - 1] = eMapId.LBS_NULL.ToString();
				dto.Progression.DailyMapAppearAfter[i - 1] = ((eMapId)i).ToString();
			}

			// Pick new daily map
			eMapId newDailyMap;
			eMapId appearAfterNode;
			PickDailyMap(
				dto.Progression, 
				progData, 
				(eMapModeId)i, 
				out newDailyMap,
				out appearAfterNode);

			// GetDailyMap has already used the previous appear-after value as its seed, so that
			// value is overwritten only here, after the pick.
			dto.Progression.NextDailyMap[i - 1] = newDailyMap.ToString();
			dto.Progression.DailyMapAppearAfter[i - 1] = appearAfterNode.ToString();
		}

		// Next reset time
		DateTime dt = new DateTime(nowTicks);
		// Reset lands at 15:00 on the day of nowTicks; at 16:30 it moves to 15:00 the next day,
		// while at 09:00 it stays on the same day.
		DateTime resetTime = new DateTime(dt.Year, dt.Month, dt.Day, 15, 0, 0); // 3PM

		if (dt > resetTime)
		{
			resetTime = resetTime.AddDays(1); // The following day
		}

		dto.NextDailyMap = resetTime.Ticks;
	}

	public static bool HasClearedDaily(PlayerDto dto, eMapModeId mode)
	{
		// This is true after ClearDaily, and also when ResolveDailyMap found no candidate, because
		// both store the LBS_NULL name.
		return dto.Progression.NextDailyMap[(int)mode - 1] == eMapId.LBS_NULL.ToString();
	}

	public static void ClearDaily(PlayerDto dto, eMapModeId mode)
	{
		dto.Progression.NextDailyMap[(int)mode - 1] = eMapId.LBS_NULL.ToString();
	}

	public static void PickDailyMap(ProgressionDto progression, ProgressionData data, eMapModeId mode, out eMapId dailyMap, out eMapId appearAfterNode)
	{
		eMapId kThreshold_easy = eMapId.LBS_NPC_PVE_018;
		eMapId kThreshold_normal = eMapId.LBS_NPC_PVE_036;

		var modeIdx = (int)mode - 1;

		// Daily Map
		dailyMap = GetDailyMap(data, mode, progression);

		// Appear After
		eMapId endIndex;
		// The appear-after range grows with progress. Stars on PVE_036 in this mode allow up to
		// PVE_050, stars only on PVE_018 allow up to PVE_036, and otherwise the limit is PVE_018.
		if (progression.Loot[(int)kThreshold_normal - eMapIdEnums.PVEStartIndex].StarCount[modeIdx] > 0)
		{
			endIndex = eMapId.LBS_NPC_PVE_050; // Last map
		}
		else if (progression.Loot[(int)kThreshold_easy - eMapIdEnums.PVEStartIndex].StarCount[modeIdx] > 0)
		{
			endIndex = kThreshold_normal;
		}
		else
		{
			endIndex = kThreshold_easy;
		}

		// Randmoize
		Random randomGenerator = new Random();
		// Random.Next excludes its upper bound, so the node falls between PVEStartIndex and
		// endIndex minus one; the generator is unseeded, so the result differs from call to call.
		appearAfterNode = (eMapId)(randomGenerator.Next(eMapIdEnums.PVEStartIndex, (int)endIndex));
	}

	static eMapId GetDailyMap(ProgressionData data, eMapModeId mode, ProgressionDto dto)
	{
		List<eMapId> candidates = new List<eMapId>();
		// The daily range is inclusive at both ends, and candidates keep enum order, which the
		// seeded index below depends on.
		for (int i = eMapIdEnums.DailyStartIndex; i <= eMapIdEnums.DailyEndIndex; i++)
		{
			var map = (eMapId)i;
			if (!IsAvailable(map, mode, dto, data))
				continue;

			candidates.Add(map);
		}

		if (candidates.Count == 0)
			return eMapId.LBS_NULL;

		// Get the seed from the map after the daily map
		var appearAfterMap = (eMapId)Enum.Parse(typeof(eMapId), dto.DailyMapAppearAfter[(int)mode - 1]);

		// Same daily map pick for all devices
		Random randomGenerator = new Random((int)appearAfterMap);

		// With the seed fixed by the stored appear-after value, the index depends only on that
		// seed and the candidate count; the same seed with 4 candidates picks the same slot each
		// time.
		var idx = randomGenerator.Next(candidates.Count);
		return candidates[idx];
	}

	public static eMapId GetLastCleared(ProgressionDto dto, eMapModeId mode)
	{
		var count = dto.Loot.Count;
		var modeIdx = (int)mode - 1;

		// Look for last cleared node
		for (int i = count - 1; i >= 0; i--)
		{
			// The first slot with stars, scanning down from the last, wins, and its slot index is
			// cast straight to eMapId.
			if (dto.Loot[i].StarCount[modeIdx] > 0)
				return (eMapId)i;
		}

		return eMapId.LBS_NULL;
	}

    public static eMapId GetLastCleared(ProgressionDto dto, out eMapModeId mode)
    {
        var count = dto.Loot.Count;

        // Look for last cleared node
        for (int j = 3; j > 0; j--)
        {
            for (int i = count - 1; i >= 0; i--)
            {
                if (dto.Loot[i].StarCount[j - 1] > 0)
                {
                    mode = (eMapModeId)j;
                    return (eMapId)i;
                }
            }
        }

        mode = eMapModeId.LMT_NULL;
        return eMapId.LBS_NULL;
    }

    public static eMapId GetNextToClear(ProgressionDto dto, eMapModeId mode)
    {
        var count = dto.Loot.Count;
        var modeIdx = (int)mode - 1;

        // Look for last cleared node
        for (int i = count - 1; i >= 0; i--)
        {
            // This returns the slot after the highest cleared one, or that slot itself when it is
            // the last; with 50 slots, cleared slot 10 gives 11 and cleared slot 49 gives 49.
            if (dto.Loot[i].StarCount[modeIdx] > 0)
                return (eMapId)(i + 1 == count ? i : i + 1);
        }

        return eMapId.LBS_NULL;
    }

    public static eMapId GetNextToClear(ProgressionDto dto, out eMapModeId mode)
    {
        var count = dto.Loot.Count;

        // Look for last cleared node
        for (int j = 3; j > 0; j--)
        {
            for (int i = count - 1; i >= 0; i--)
            {
                if (dto.Loot[i].StarCount[j - 1] > 0)
                {
                    // When the last slot is cleared below mode 3, the next mode is reported with
                    // LBS_NULL as the map; in mode 3, the last slot itself is returned.
                    if (i + 1 == count)
                    {
                        if (j == 3)
                        {
                            mode = (eMapModeId)j;
                            return (eMapId)i;
                        }

                        mode = (eMapModeId)(j + 1);
                        return eMapId.LBS_NULL;
                    }

                    mode = (eMapModeId)j;
                    return (eMapId)(i + 1);
                }
            }
        }

        mode = eMapModeId.LMT_NULL;
        return eMapId.LBS_NULL;
    }
}
