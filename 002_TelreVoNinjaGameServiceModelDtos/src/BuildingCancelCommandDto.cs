/*
 * Command naming a building to cancel by Id, with an optional execution tick.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlИњ Пт
    /// </summary>
    public class BuildingCancelCommandDto : CommandDto
    {
        public BuildingCancelCommandDto()
            : base(0)
        {
        }

        /// <summary>
        /// Chains to the two-argument constructor with tick 0.
        /// </summary>
        public BuildingCancelCommandDto(string id)
            : this(id, 0)
        {
        }

        public BuildingCancelCommandDto(string id, long tickExecuted) : base(tickExecuted)
        {
            Id = id;
        }
    }

}
