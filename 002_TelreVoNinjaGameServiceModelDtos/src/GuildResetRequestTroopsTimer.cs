/*
 * Request to reset a guild troop-request timer with a crystal amount, and a reply whose IsOk
 * starts false.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class GuildResetRequestTroopsTimer
    {
        public GuildResetRequestTroopsTimer()
        {
        }

        public int Crystal { get; set; }
    }

    public class GuildResetRequestTroopsTimerResponseDto
    {
        public GuildResetRequestTroopsTimerResponseDto()
        {
            IsOk = false;
        }

        public bool IsOk { get; set; }
    }
}
