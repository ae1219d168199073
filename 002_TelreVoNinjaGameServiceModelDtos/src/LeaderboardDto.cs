/*
 * One leaderboard of a given type and sub-type, with its update and next-reset dates as strings, a
 * countdown flag, and its per-player entries.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class LeaderboardDto : DtoBase
    {
        public string JsonType
        {
            get { return "Leaderboard"; }
        }
        public string Type { get; set; }
        public string SubType { get; set; }
        public string UpdateDate { get; set; }
        public string NextResetDate { get; set; }
        public bool ShowCountdown { get; set; }

        //sorted by rank
        public List<Entry> Entries { get; set; }

        /// <summary>
        /// One player's row, combining base rank, ratings, level, win counts, troops donated and
        /// received, reward crystals and guild fields.
        /// </summary>
        public class Entry
        {
            public string PlayerId { get; set; }
            public int BaseRank { get; set; }
            public int Rating { get; set; }
            public int IconRating { get; set; }
            public int Level { get; set; }
            public int AttacksWon { get; set; }
            public int DefendsWon { get; set; }
            public int TroopsDonated { get; set; }
            public int TroopsReceived { get; set; }
            public int NumRewardCrystals { get; set; }
            /// <summary>
            /// The entry date is a string, like the board's dates, not a DateTime.
            /// </summary>
            public string EntryDate { get; set; }
            public int GuildCrest { get; set; }
            public string GuildName { get; set; }
            public int GuildMemberCount { get; set; }
            public int BaseRating { get; set; }
        }
    }
}
