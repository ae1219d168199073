/*
 * Command naming a hero throne by Id; it carries no other data, and both constructors use tick 0.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlИњ Пт
    /// </summary>
    public class HeroStateCommandDto : CommandDto
    {
        public HeroStateCommandDto()
            : base(0)
        {
        }

        public HeroStateCommandDto(string heroThroneId)
            : base(0)
        {
            Id = heroThroneId;
        }
    }
}
