/*
 * Response to a leaderboard request: the board itself, a status, a player rank, guild totals
 * (rating, wins, troops donated, member count) and per-player display details.
 */
using System.Collections.Generic;

namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class GetLeaderboardResponseDto
    {
        public OperationStatus Status { get; set; }
        public LeaderboardDto Leaderboard { get; set; }
        public List<PlayerDetailsDto> PlayerDetails { get; set; }
        /// <summary>
        /// Flag telling the receiver whether to show the local details.
        /// </summary>
        public bool ShowLocalDetails { get; set; }
        public int PlayerRank { get; set; }
        public int GuildRating { get; set; }
        public int GuildAttacksWon { get; set; }
        public int GuildDefendsWon { get; set; }
        public int GuildTroopsDonated { get; set; }
        public int GuildMemberCount { get; set; }

        /// <summary>
        /// Display details for one player: name, title, and guild id, name, crest and role.
        /// </summary>
        public class PlayerDetailsDto
        {
            public string Name { get; set; }
            public string Title { get; set; }
            public string GuildId { get; set; }
            public string GuildName { get; set; }
            public int GuildCrest { get; set; }
            public int GuildRole { get; set; }
        }
    }
}
