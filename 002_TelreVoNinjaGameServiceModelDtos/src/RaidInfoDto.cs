/*
 * Opponent rating id, plus the tick at which the PvP cooldown ends.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class RaidInfoDto
    {
        public string OpponentRatingId { get; set; }
        public long PvpCooldownEndTicks { get; set; }
    }
}
