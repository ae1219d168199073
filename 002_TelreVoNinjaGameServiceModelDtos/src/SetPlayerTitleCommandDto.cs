/*
 * Carries a title name as a command; the parameterless constructor gives CommandDto tick zero, the
 * other passes the caller's tick.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class SetPlayerTitleCommandDto : CommandDto
    {
        public string TitleName { get; set; }

        public SetPlayerTitleCommandDto() : base(0)
        {
        }

        public SetPlayerTitleCommandDto(long tickExecuted) : base(tickExecuted)
        {
        }
    }
}
