/*
 * Command with no fields of its own beyond those of CommandDto; only the execution tick is passed
 * in.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlИњ Пт
    /// </summary>
    public class SpectreCollectCommandDto : CommandDto
    {
        public SpectreCollectCommandDto()
            : base(0)
        {
        }

        public SpectreCollectCommandDto(long tickExecuted)
            : base(tickExecuted)
        {
        }
    }
}
