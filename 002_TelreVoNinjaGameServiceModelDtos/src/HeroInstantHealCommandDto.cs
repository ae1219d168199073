/*
 * Command to heal a hero at once, naming the hero throne by Id and carrying a crystal amount.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlИ Пт
    /// </summary>
    public class HeroInstantHealCommandDto : CommandDto
    {
        public int Crystal { get; set; }

        public HeroInstantHealCommandDto(): base(0)
        {
        }

        /// <summary>
        /// Leaves Crystal at 0.
        /// </summary>
        public HeroInstantHealCommandDto(string heroThroneId, long tickExecuted) : base(tickExecuted)
        {
            Id = heroThroneId;
        }
    }

}
