/*
 * Command to start research in a lab: Id names the lab, Type is an int category and ItemId is the
 * item researched. Both constructors pass tick 0.
 */
using System;

namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlИњ Пт
    /// </summary>
    public class ResearchLabStartResearchCommandDto : CommandDto
    {
        public int Type { get; set; }
        public string ItemId { get; set; }

        public ResearchLabStartResearchCommandDto()
            : base(0)
        {
        }

        public ResearchLabStartResearchCommandDto(string researchLabId, int type,string itemId)
            : base(0)
        {
            Id = researchLabId;
            Type = type;
            ItemId = itemId;
        }
    }

}
