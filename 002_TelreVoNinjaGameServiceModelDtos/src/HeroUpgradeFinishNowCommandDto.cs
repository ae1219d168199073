/*
 * Command to finish a hero upgrade now for a crystal amount, naming the hero portal and the
 * execution tick.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlИњЃЌчТЊЭъЩЦЄ Пт
    /// </summary>
    public class HeroUpgradeFinishNowCommandDto : CommandDto
    {
        public int Crystal { get; set; }

        public HeroUpgradeFinishNowCommandDto(): base(0)
        {
        }

        /// <summary>
        /// Leaves Crystal at 0.
        /// </summary>
        public HeroUpgradeFinishNowCommandDto(string heroPortalId, long tickExecuted) : base(tickExecuted)
        {
            Id = heroPortalId;
        }
    }

}
