/*
 * Request carrying a list of message ids, and a response with one success flag.
 */
using System.Collections.Generic;

namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class GuildRefershTroops
    {
        /// <summary>
        /// A public field, not a property, initialised to an empty list, so a newly built instance
        /// holds a non-null list.
        /// </summary>
        public List<long> msgIds = new List<long>();
    }

    public class GuildRefershTroopsResponseDto
    {
        public GuildRefershTroopsResponseDto() { }
        public GuildRefershTroopsResponseDto(bool isOK)
        {
            IsOk = isOK;
        }

        public bool IsOk { get; set; }
    }
}
