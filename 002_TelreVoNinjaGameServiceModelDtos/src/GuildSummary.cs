/*
 * Pairs guild info with a member count; JsonType is a fixed tag naming the type.
 */
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class GuildSummary
    {
        public string JsonType { get { return "GuildSummary"; } }
        public int MembersCount { get; set; }
        public GuildInfo Info { get; set; }
    }
}
