/*
 * Holds what a replay needs: a seed, the start in ticks, the last frame, the actions as a string,
 * and both players' states.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class AttackReplayDto
    {
        public int Seed { get; set; }
        public long StartTicks { get; set; }
        public int EndFrame { get; set; }
        public string Actions { get; set; }
        public ReplayPlayerStateDto Attacker { get; set; }
        public ReplayPlayerStateDto Defender { get; set; }
    }
}
