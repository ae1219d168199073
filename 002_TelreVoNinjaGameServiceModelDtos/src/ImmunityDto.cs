/*
 * Immunity end time in ticks, plus a list of spells, each with a level and its own cooldown end in
 * ticks.
 */
using System.Collections.Generic;

namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class ImmunityDto
    {
        public long EndTicks { get; set; }
        public List<Spell> Spells { get; set; }

        /// <summary>
        /// Creates Spells here, so a new instance starts with an empty list, not null.
        /// </summary>
        public ImmunityDto()
        {
            Spells = new List<Spell>();
        }

        public class Spell
        {
            public string Id { get; set; }
            public int Level { get; set; }
            public long CooldownEndTicks { get; set; }
        }
    } 
}
