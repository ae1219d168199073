using System.Collections.Generic;

namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// Troop levels use an array indexed by troop id to keep packets small; spell levels keep a
    /// string-keyed dictionary.
    /// </summary>
    public class ResearchStateDto
    {
        /// <summary>
        /// Troop id=АјЪО, low packet size by not use a Dictionary
        /// </summary>
        public int[] TroopsLevel { get; set; }

        /// <summary>
        /// Spell id= spell
        /// </summary>

        public Dictionary<string, int> SpellLevel { get; set; }
    }
}
