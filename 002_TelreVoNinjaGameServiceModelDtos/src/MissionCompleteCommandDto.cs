/*
 * Command reporting a completed mission by MissionBaseId; the execution tick goes to the base.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlИњ Пт
    /// </summary>
    public class MissionCompleteCommandDto : CommandDto
    {
        public string MissionBaseId { get; set; }

        public MissionCompleteCommandDto()
            : base(0)
        {
        }

        /// <summary>
        /// Does not set MissionBaseId.
        /// </summary>
        public MissionCompleteCommandDto(long tickExecuted)
            : base(tickExecuted)
        {
        }
    }
}
