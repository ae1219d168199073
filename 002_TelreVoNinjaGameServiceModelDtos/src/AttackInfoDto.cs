/*
 * Describes one recorded attack: the attacker and their guild, ratings and the rating change,
 * stars, time, deployed units, resources taken, and whether revenge or a replay is possible.
 */
using System.Collections.Generic;

namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class AttackInfoDto
    {
        public string AttackerId { get; set; }
        public string AttackerName { get; set; }
        public string AttackerGuildId { get; set; }
        public string AttackerGuildName { get; set; }
        public int AttackerGuildCrest { get; set; }
        public int AttackerRating { get; set; }
        public int AttackerNumStars { get; set; }
        public int MyRating { get; set; }
        public int MyRatingDelta { get; set; }
        /// <summary>
        /// The attack time is a tick count held in a long, not a DateTime.
        /// </summary>
        public long TimeOfAttackTicks { get; set; }
        public List<DeployInfoDto> DeployInfos { get; set; }
        public bool CanRevenge { get; set; }
        public int GoldDustTaken { get; set; }
        public int EssenceTaken { get; set; }
        public int RainbowEssenceTaken { get; set; }
        public bool ReplayAvailable { get; set; }
        public int PerDestroyed { get; set; }
    }
}
