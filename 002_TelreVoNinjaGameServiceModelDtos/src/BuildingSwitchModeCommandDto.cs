/*
 * Command naming a building whose mode is switched; the execution tick goes to the CommandDto
 * base.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlИњ Пт
    /// </summary>
    public class BuildingSwitchModeCommandDto : CommandDto
    {
        public BuildingSwitchModeCommandDto()
            : base(0)
        {
        }

        public BuildingSwitchModeCommandDto(string id, long tickExecuted) : base(tickExecuted)
        {
            Id = id;
        }
    }

}
