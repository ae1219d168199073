/*
 * Keeps leaderboards as JSON in PlayerPrefs under their id, rebuilds them from player summaries,
 * and returns them with details for each entry. UpdateAndSaveLeaderboard calls UpdateLeaderboard.
 * That loads the stored DTO, or a new empty one, and runs RemoveDeletedUsers on it. It then wraps
 * the DTO in a current or all-time leaderboard chosen by the id, applies a due reset, adds
 * summaries, processes them and stores the result. A second key, the id plus "_next_reset_date",
 * holds the reset date that ResetLeaderboard compares against. Null comes back when loading fails,
 * the id matches no type, nothing changed or the store fails.
 */
using System;
using System.Collections.Generic;
using TelreVo.Extensions;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using Leaderboard.Tool;
using JsonFx.Json;
using UnityEngine;

public static class LeaderboardHelper
{
    // Used by the GetLeaderboard service to update and save the leaderboard
    public static GetLeaderboardResponseDto UpdateAndSaveLeaderboard(string id, int maxEntries, List<PlayerSummaryDto> summaries, string nextResetDate)
    {
        UniversalLogger.LogInfo("[UpdateAndSaveLeaderboard] Id=" + id);
        // Null here covers all four cases above, so the caller cannot tell them apart.
        LeaderboardDto lbDto = LeaderboardHelper.UpdateLeaderboard(id, maxEntries, summaries, nextResetDate);
        if (lbDto == null)
            return null;
        GetLeaderboardResponseDto lbResponse = new GetLeaderboardResponseDto();
        lbResponse.Leaderboard = lbDto;
        // PlayerDetails runs parallel to Entries: detail i belongs to entry i.
        lbResponse.PlayerDetails = new List<GetLeaderboardResponseDto.PlayerDetailsDto>(lbDto.Entries.Count);
        foreach (LeaderboardDto.Entry entry in lbDto.Entries)
        {
            GetLeaderboardResponseDto.PlayerDetailsDto playerDetail = new GetLeaderboardResponseDto.PlayerDetailsDto();
            string entryPlayerId = entry.PlayerId;
            PlayerSummaryDto summary = summaries.Find(s => s.PlayerId == entryPlayerId);
            // A player with no summary still gets a row, with an empty name and guild, so the two
            // lists stay aligned. Title, crest and role keep their defaults.
            if (summary == null)
            {
                summary = new PlayerSummaryDto();
                summary.Name = string.Empty;
                summary.GuildId = string.Empty;
                summary.GuildName = string.Empty;
            }
            playerDetail.Name = summary.Name;
            playerDetail.Title = summary.Title;
            playerDetail.GuildId = summary.GuildId;
            playerDetail.GuildName = summary.GuildName;
            playerDetail.GuildCrest = summary.GuildCrest;
            playerDetail.GuildRole = summary.GuildRole;
            lbResponse.PlayerDetails.Add(playerDetail);
        }

        return lbResponse;
    }

    public static LeaderboardDto UpdateLeaderboard(string id, int maxEntries, List<PlayerSummaryDto> summaries, string nextResetDateStr)
    {

        Leaderboard.Tool.Leaderboard leaderboard = GetLeaderboard(id, summaries, maxEntries, nextResetDateStr);
        if (leaderboard == null)
            return null;
        // The reset runs before adding, so a due reset clears the old board before this round's
        // summaries go in.
        ResetLeaderboard(leaderboard, nextResetDateStr);
        foreach (PlayerSummaryDto summary in summaries)
        {
            // The loop stops at the first summary whose rating IsDoneAdding accepts, and skips
            // every later one. The order of summaries therefore decides who is added.
            if (leaderboard.IsDoneAdding(summary.Rating))
                break;
            leaderboard.Add(summary);
        }

        if (!leaderboard.Process())
        {
            // Nothing Changed
            return null;
        }

        // Only a board that was written successfully is returned. A failed write gives null, as
        // "nothing changed" does.
        return StoreLeaderboardDto(leaderboard.NewLeaderboard) ?
            leaderboard.NewLeaderboard :
            (LeaderboardDto)null;
    }

    public static void ResetLeaderboard(Leaderboard.Tool.Leaderboard lb, string nextResetDateStr)
    {
        // An empty next date turns resets off entirely.
        if (String.IsNullOrEmpty(nextResetDateStr))
            return;
        DateTime now = DateTime.UtcNow;
        string resetDateStr = GetResetDate(lb.Id);
        // Without a stored reset date, only remember the next one
        if (String.IsNullOrEmpty(resetDateStr))
        {
            StoreResetDate(lb.Id, nextResetDateStr);
            resetDateStr = nextResetDateStr;
            return;
        }
        DateTime resetDate = resetDateStr.FromIso8601String();
        DateTime nextResetDate = nextResetDateStr.FromIso8601String();
        // Suppose the stored reset is tomorrow and the incoming date is a week later. Then now <
        // resetDate and nextResetDate >= resetDate, so nothing happens. Once now passes the stored
        // date, or the incoming date is earlier than the stored one, the new date is stored and
        // the board is reset.
        if (now < resetDate && nextResetDate >= resetDate)
            return;
        StoreResetDate(lb.Id, nextResetDateStr);
        UniversalLogger.LogInfo("[UpdateLeaderboard] Resetting leaderboards");
        lb.Reset();
    }

    public static LeaderboardDto CreateLeaderboardDto(string id)
    {
        LeaderboardDto lbDto = new LeaderboardDto();
        lbDto.Id = id;
        lbDto.Entries = new List<LeaderboardDto.Entry>();
        lbDto.UpdateDate = DateTime.UtcNow.ToIso8601String();
        return lbDto;
    }

    public static LeaderboardDto GetLeaderboardDto(string id)
    {
        try
        {
            // The key is the leaderboard id itself. A missing key yields an empty string, and so a
            // fresh empty board.
            string json = PlayerPrefs.GetString(id);
            if (String.IsNullOrEmpty(json))
                return CreateLeaderboardDto(id);
            return JsonReader.Deserialize<LeaderboardDto>(json);
        }
        catch (Exception ex)
        {
            UniversalLogger.LogError("GetLeaderboardDto Failed to get id=" + id
                           + " Exception: " + ex);
            // Null on failure makes the update stop instead of replacing a board it could not read
            // with an empty one.
            return null;
        }
    }

    public static bool StoreLeaderboardDto(LeaderboardDto leaderboard)
    {
        try
        {
            if (leaderboard == null)
                return false;
            PlayerPrefs.SetString(leaderboard.Id, JsonWriter.Serialize(leaderboard));
            PlayerPrefs.Save();
            return true;
        }
        catch (Exception ex)
        {
            // leaderboard is non-null here, because null returned earlier.
            UniversalLogger.LogError("StoreLeaderboardDto failed to store leaderboard id=" + leaderboard.Id
                           + " Exception: " + ex);
            return false;
        }
        
    }

    public static Leaderboard.Tool.Leaderboard GetLeaderboard(string id, List<PlayerSummaryDto> summaries, int maxEntries, string nextResetDate)
    {
        LeaderboardDto lbDto = GetLeaderboardDto(id);
        if (lbDto == null)
            return null;
        // Runs on the loaded DTO before it is wrapped, using the same summaries the update adds
        // later.
        Leaderboard.Tool.Leaderboard.RemoveDeletedUsers(lbDto, summaries);
        return Create(lbDto, maxEntries, nextResetDate);
    }

    public static string GetResetDate(string id)
    {
        try
        {
            // The suffix must match StoreResetDate's key.
            return PlayerPrefs.GetString(id + "_next_reset_date");
        }
        
        catch (Exception ex)
        {
            UniversalLogger.LogError("GetResetDate failed. Exception: " + ex);
            return null;
        }
    }

    public static bool StoreResetDate(string id, string date)
    {
        try
        {
            PlayerPrefs.SetString(id + "_next_reset_date", date);
            PlayerPrefs.Save();
            return true;
        }
        catch (Exception ex)
        {
            UniversalLogger.LogError("StoreResetDate failed. Exception: " + ex);
            return false;
        }
    }

    public static Leaderboard.Tool.Leaderboard Create(LeaderboardDto prevLeaderboard, int maxEntries, string nextResetDate)
    {
        string baseId = prevLeaderboard.Id;
        Leaderboard.Tool.Leaderboard lb = null;
        // "_current" is checked first, so an id containing both markers builds a current board. An
        // id with neither gives null, and the update stops.
        if (baseId.Contains("_current"))
        {
            lb = new LeaderboardCurrent(prevLeaderboard, nextResetDate, maxEntries);
        }
        else if (baseId.Contains("_all_time"))
        {
            lb = new LeaderboardAllTime(prevLeaderboard, nextResetDate, maxEntries);
        } else
            return null;
        // The next reset date is copied onto the new DTO so it is serialized along with the board.
        lb.NewLeaderboard.NextResetDate = nextResetDate;
        return lb;

    }

}
