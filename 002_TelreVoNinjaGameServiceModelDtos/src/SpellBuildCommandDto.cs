/*
 * Command to build a spell at a spell forge or to cancel that build; the forge is the Id, and
 * CancelBuild chooses which.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlИњ Пт
    /// </summary>
    public class SpellBuildCommandDto : CommandDto
    {
        /// <summary>
        /// Spell ID
        /// </summary>
        public string SpellId { get; set; }
        /// <summary>
        /// жаАВ
        /// </summary>
        public bool CancelBuild { get; set; }

        public SpellBuildCommandDto()
            : base(0)
        {
        }

        /// <summary>
        /// Takes the forge id, spell id and cancel flag from the caller; the tick is fixed at 0.
        /// </summary>
        public SpellBuildCommandDto(string spellForgeId, string spellId, bool cancelBuild)
            : base(0)
        {
            Id = spellForgeId;
            SpellId = spellId;
            CancelBuild = cancelBuild;
        }
    }

}
