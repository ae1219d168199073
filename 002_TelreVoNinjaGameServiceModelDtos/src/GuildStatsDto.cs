/*
 * Guild statistics: current and all-time global rank, rating, member count, wins on attack and
 * defence, and troops donated; JsonType always returns "GuildStats".
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class GuildStatsDto : DtoBase
    {
        public string JsonType { get { return "GuildStats"; } }

        public int GlobalRankCurrent { get; set; }
        public int GlobalRankAllTime { get; set; }

        public int Rating { get; set; }
        public int MemberCount { get; set; }

        public int AttacksWon { get; set; }
        public int DefendsWon { get; set; }
        public int TroopsDonated { get; set; }
    }
}
