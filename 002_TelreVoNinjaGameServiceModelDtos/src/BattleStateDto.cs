/*
 * Battle snapshot holding the start tick count, a pause flag, and for each side both a full player
 * record and its summary.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class BattleStateDto
    {
        public long BattleStartTicks { get; set; }

        public bool WasPaused { get; set; }

        public PlayerDto Attacker { get; set; }
        public PlayerSummaryDto AttackerSummary { get; set; }

        public PlayerDto Opponent { get; set; }
        public PlayerSummaryDto OpponentSummary { get; set; }
    }
}
