/*
 * Record of leaderboard prizes: creation and send dates as strings, an overall success flag, and
 * per-player entries with rank, crystal amount and a sent flag.
 */
using System.Collections.Generic;

namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class LeaderboardAwardsDto : DtoBase
    {
        public string CreateDate { get; set; }
        public string SendDate { get; set; }
        public bool Success { get; set; }
        public List<Entry> Entries { get; set; }

        public class Entry
        {
            public string PlayerId { get; set; }
            public int Rank { get; set; }
            public int CrystalAmount { get; set; }
            public bool WasSent { get; set; }
        }
    }
}
