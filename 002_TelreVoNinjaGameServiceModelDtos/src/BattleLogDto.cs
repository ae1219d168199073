using System.Collections.Generic;

namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class BattleLogDto
    {
        public int Version { get; set; }
        /// <summary>
        /// A getter-only constant, always "BattleLog".
        /// </summary>
        public string JsonType { get { return "BattleLog"; } }

        /// <summary>
        /// Despite the name, each entry is a DamagedBuildingInfoDto carrying health values, not a
        /// bare id.
        /// </summary>
        public List<DamagedBuildingInfoDto> DestroyedBuildingIds { get; set; }

        /// <summary>
        /// for attacker (populated from <see cref="ApplyBattleResultCommand"/>)
        /// </summary>
        public List<AttackInfoDto> AttackInfos { get; set; }

        /// <summary>
        /// for defender (populated from <see cref="ApplyBattleResultCommand"/>)
        /// </summary>
        public List<AttackReplayDto> AttackReplays { get; set; }

        /// <summary>
        /// for attacker (populated from <see cref="StartBattleCommand"/>)
        /// </summary>
        public List<RaidInfoDto> RaidHistory { get; set; }

        public BattleStateDto ActiveBattle { get; set; }

        public BattleStateDto FailedActiveBattle { get; set; }

        public EndBattle FailedClientBattle { get; set; }
    }


    /// <summary>
    /// How many of one deployed kind were used, keyed by Type, Id and Level.
    /// </summary>
    public class DeployInfoDto
    {
        public int Type { get; set; }
        public int Id { get; set; }
        public int Count { get; set; }
        public int Level { get; set; }
    }

    /// <summary>
    /// Damage is a float, matching the float Health on HeroDto.
    /// </summary>
    public class HeroDamageInfoDto
    {
        public string Id { get; set; }
        public float Damage { get; set; }
    }


    public class HeroDto
    {
        public string Id { get; set; }
        public string State { get; set; }   //enum: Alive, Dead
        public int Level { get; set; }
        public float Health { get; set; }
        public string SpellId { get; set; }
    }

    public class DamagedBuildingInfoDto
    {
        public string Id { get; set; }
        public bool IsProduction { get; set; }
        /// <summary>
        /// only for sync between remote client and on with not exactActions.
        /// </summary>
        public float Health { get; set; }

        /// <summary>
        /// sync battle state
        /// </summary>
        public float HealthRemain { get; set; } //no use, has confilt with Health
    }

    /// <summary>
    /// A guild troop named only by CharId and Level.
    /// </summary>
    public class GuildTroopsDamageInfoDto
    {
        public string CharId { get; set; }
        public int Level { get; set; }
    }

   
}
