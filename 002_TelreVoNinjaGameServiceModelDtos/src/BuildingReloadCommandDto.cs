/*
 * Command naming a building to reload; it carries the building Id and the tick passed to the
 * CommandDto base.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlИњ Пт
    /// </summary>
    public class BuildingReloadCommandDto : CommandDto
    {
        public BuildingReloadCommandDto()
            : base(0)
        {
        }

        public BuildingReloadCommandDto(string id, long tickExecuted) : base(tickExecuted)
        {
            Id = id;
        }
    }
}
