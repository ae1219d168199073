/*
 * A league board ranked by daily figures: UpdateEntry swaps in the daily rating delta and daily
 * wins, and Process leaves every entry with the same fixed EntryDate. BaseRating, set in
 * CreateEntry before UpdateEntry runs, still holds the full summary rating.
 */
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using System.Collections.Generic;
using UnityEngine;

namespace Leaderboard.Tool
{
    public class LeaderboardLeagueDaily : LeaderboardCurrent
    {
        public LeaderboardLeagueDaily(LeaderboardDto prevLeaderboard, string nextResetDate, int maxEntries)
            : base(prevLeaderboard, nextResetDate, maxEntries)
        {
        }

        // changes rating to match daily.
        public override void UpdateEntry(LeaderboardDto.Entry e, PlayerSummaryDto summary)
        {
            // The base call runs first so that the daily values below overwrite what it copied.
            base.UpdateEntry(e, summary);
            e.Rating = summary.DailyRatingDelta;
            e.AttacksWon = summary.DailyAttacksWon;
            e.DefendsWon = summary.DailyDefendsWon;
            e.EntryDate = "2000-01-01T00:00:00.0000000Z";
        }

        // changes rating to match daily.
        public override bool OnProcess()
        {
            bool succeed = base.OnProcess();
            if (!succeed)
                return false;

            // Overwrites the dates the base step carried over from previous entries or set to
            // UpdateDate.
            NewLeaderboard.Entries.ForEach(e =>
            {
                e.EntryDate = "2000-01-01T00:00:00.0000000Z";
            });
            return true;
        }

        public override bool OnReset()
        {
            // Zeroing out rating here, adjusts the promotion and demotion of core players
            List<LeaderboardDto.Entry> prevEntries = PrevLeaderboard.Entries;
            // Runs before base.OnReset so that the sort which follows sees every rating as 0.
            prevEntries.ForEach(e => { e.Rating = 0; });
            base.OnReset();
            return true;
        }
    }
}
