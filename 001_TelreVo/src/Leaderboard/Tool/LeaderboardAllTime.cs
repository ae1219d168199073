/*
 * An all-time board that starts from every previous entry and keeps each player's best rating. The
 * constructor seeds the new list with the previous entries, Add refreshes an entry only on a
 * higher rating, and Reset re-ranks without clearing counters or sorting.
 */
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using System.Collections.Generic;

namespace Leaderboard.Tool
{
    public class LeaderboardAllTime : Leaderboard
    {
        public LeaderboardAllTime(LeaderboardDto prevLeaderboard, string nextResetDate, int maxEntries)
            : base(prevLeaderboard, nextResetDate, maxEntries)
        {
            NewLeaderboard.Entries.AddRange(prevLeaderboard.Entries);
        }

        public override LeaderboardDto.Entry Add(PlayerSummaryDto summary)
        {
            if (summary.Rating < LowestRating)
                LowestRating = summary.Rating;

            string summaryPlayerId = summary.PlayerId;
            LeaderboardDto.Entry entry = NewLeaderboard.Entries.Find(e => e.PlayerId == summaryPlayerId);
            // true if already added to New Leaderboard.
            if (entry != null)
            {
                // IconRating doesn't get copied from Previous Entry - because of the clone. Setting it here
                entry.IconRating = entry.Rating;
                // Only a higher rating refreshes the entry: with 900 stored, a summary of 850
                // leaves it alone, while 950 rewrites every field UpdateEntry copies.
                if (summary.Rating > entry.Rating)
                    UpdateEntry(entry, summary);
                return entry;
            }

            entry = CreateEntry(summary);
            NewLeaderboard.Entries.Add(entry);
            return entry;
        }

        /// <summary>
        /// Numbers BaseRank from 0 in the existing order, with no sort and no zeroing.
        /// </summary>
        public override bool OnReset()
        {
            for (int i = 0, size = PrevLeaderboard.Entries.Count; i < size; ++i)
            {
                PrevLeaderboard.Entries[i].BaseRank = i;
            }
            NewLeaderboard = PrevLeaderboard;
            return true;
        }
    }
}
