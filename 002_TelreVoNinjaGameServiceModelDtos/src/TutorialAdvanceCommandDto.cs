/*
 * Command reporting tutorial progress as a step number and a name.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlИњ Пт
    /// </summary>
    public class TutorialAdvanceCommandDto : CommandDto
    {
        public int Step { get; set; }

        public string Name { get; set; }
        public TutorialAdvanceCommandDto():base(0)
        {
        }

        /// <summary>
        /// Does not set Step or Name; only the tick reaches the base.
        /// </summary>
        public TutorialAdvanceCommandDto(long tickExecuted) : base(tickExecuted)
        {
        }
    }

}
