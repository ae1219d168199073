/*
 * Command to finish research at once, naming the research lab by Id and carrying a crystal amount;
 * both constructors use tick 0.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlИњ Пт
    /// </summary>
    public class ResearchLabFinishNowCommandDto : CommandDto
    {
        public int Crystal { get; set; }
        public ResearchLabFinishNowCommandDto()
            : base(0)
        {
        }
        /// <summary>
        /// Leaves Crystal at 0.
        /// </summary>
        public ResearchLabFinishNowCommandDto(string researchLabId)
            : base(0)
        {
            Id = researchLabId;
        }

    }
}
