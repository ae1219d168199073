/*
 * Command naming a building to sell by Id; its constructors pass either tick 0 or a given tick to
 * the base.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlИњ Пт
    /// </summary>
    public class BuildingSellCommandDto : CommandDto
    {
        public BuildingSellCommandDto(): base(0)
        {
        }

        /// <summary>
        /// The same as calling the two-argument constructor with tick 0.
        /// </summary>
        public BuildingSellCommandDto(string id)
            : this(id, 0)
        {
        }

        public BuildingSellCommandDto(string id, long tickExecuted) : base(tickExecuted)
        {
            Id = id;
        }
    }
}
