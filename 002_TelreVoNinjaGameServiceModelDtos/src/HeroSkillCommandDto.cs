/*
 * Command naming a hero throne and the skill to use; both constructors pass tick 0 to the base.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlИњ Пт
    /// </summary>
    public class HeroSkillCommandDto : CommandDto
    {
        public string SkillId { get; set; }

        public HeroSkillCommandDto()
            : base(0)
        {
        }

        public HeroSkillCommandDto(string heroThroneId, string skillId)
            : base(0)
        {
            Id = heroThroneId;
            SkillId = skillId;
        }
    }

}
