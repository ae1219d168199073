/*
 * Command to upgrade a hero, naming the hero portal as Id and the hero as HeroId; both
 * constructors pass tick 0.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlИњ Пт
    /// </summary>
    public class HeroUpgradeCommandDto : CommandDto
    {
        /// <summary>
        /// Hero МЖ
        /// </summary>
        public string HeroId { get; set; }

        public HeroUpgradeCommandDto(): base(0)
        {
        }

        public HeroUpgradeCommandDto(string heroPortalId, string heroId) : base(0)
        {
            Id = heroPortalId;
            HeroId = heroId;
        }
    }

}
