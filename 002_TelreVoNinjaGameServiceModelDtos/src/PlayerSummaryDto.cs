/*
 * Snapshot of a player: identity, level and XP, guild membership, rating and its daily and weekly
 * changes, win and troop counters overall and for the day, league, title, country, and times.
 * JsonType is a fixed tag with no setter.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class PlayerSummaryDto : DtoBase
    {
        public string JsonType
        {
            get { return "PlayerSummary"; }
        }
        public string PlayerId { get; set; }
        public string Name { get; set; }
        public int Level { get; set; }
        public int XP { get; set; }
        /// <summary>
        /// A separate flag from GuildId, so the fort flag and the guild id are set independently.
        /// </summary>
        public bool HaveGuildFort { get; set; }
        public string GuildId { get; set; }
        public int GuildCrest { get; set; }
        public string GuildName { get; set; }
        public int GuildRole { get; set; }
        public int Rating { get; set; }
        public float MatchValue { get; set; }
        public int AttacksWon { get; set; }
        public int DefendsWon { get; set; }
        public int DailyAttacksWon { get; set; }
        public int DailyDefendsWon { get; set; }
        public int TroopsDonated { get; set; }
        public int TroopsReceived { get; set; }
        public int DailyRatingDelta { get; set; }
        public int WeeklyRatingDelta { get; set; }
        public string League { get; set; }
        public int LeagueDay { get; set; }
        /// <summary>
        /// Name of title player was awarded at end of last season
        /// </summary>
        public string Title { get; set; }
        public string Country { get; set; }

        /// <summary>
        /// JoinDate and the two tick fields are longs, unlike the string dates on the leaderboard
        /// types.
        /// </summary>
        public long JoinDate { get; set; }
        public long LastLoginTicks { get; set; }
        public long LastRatingDecayTicks { get; set; }

        public string LastUserId { get; set; }
    }
}
