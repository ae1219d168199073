/*
 * A league board ranked by the weekly rating delta, with the same fixed EntryDate on every entry.
 * Wins stay the summary totals, and Reset uses the base behaviour, so ratings are not zeroed.
 */
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using UnityEngine;

namespace Leaderboard.Tool
{
    public class LeaderboardLeagueWeekly : LeaderboardCurrent
    {
        public LeaderboardLeagueWeekly(LeaderboardDto prevLeaderboard, string nextResetDate, int maxEntries)
            : base(prevLeaderboard, nextResetDate, maxEntries)
        {
        }

        // changes rating to match weekly
        public override void UpdateEntry(LeaderboardDto.Entry e, PlayerSummaryDto summary)
        {
            base.UpdateEntry(e, summary);
            e.Rating = summary.WeeklyRatingDelta;
            e.EntryDate = "2000-01-01T00:00:00.0000000Z";
        }

        // changes rating to match weekly
        public override bool OnProcess()
        {
            bool succeed = base.OnProcess();
            if (!succeed)
                return false;

            // Overwrites the dates the base step carried over, in the same way the daily board
            // does.
            NewLeaderboard.Entries.ForEach(e =>
            {
                e.EntryDate = "2000-01-01T00:00:00.0000000Z";
            });
            return true;
        }
    }
}
