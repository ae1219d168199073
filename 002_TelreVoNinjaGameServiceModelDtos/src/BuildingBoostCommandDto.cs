/*
 * Command that adds or removes a boost on the building named by Id and carries a crystal amount.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class BuildingBoostCommandDto : CommandDto
    {
        /// <summary>
        /// true: ADD, false: DEL
        /// </summary>
        public bool IsAdd { get; set; }
        public int Crystal { get; set; }

        /// <summary>
        /// Passes tick 0 and leaves Id null, IsAdd false and Crystal 0.
        /// </summary>
        public BuildingBoostCommandDto()
            : base(0)
        {
        }

        /// <summary>
        /// Does not set Crystal, so it stays 0.
        /// </summary>
        public BuildingBoostCommandDto(string id, bool add, long tickExecuted) : base(tickExecuted)
        {
            Id = id;
            IsAdd = add;
        }
    }
}
