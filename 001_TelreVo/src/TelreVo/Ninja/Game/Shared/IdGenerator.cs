/*
 * Produces the next free numeric id as one more than the highest id among the given entities, so
 * ids "3" and "7" give "8" and an empty list gives "1". Every Id must parse as uint, or uint.Parse
 * throws.
 */
using System.Collections.Generic;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo.Ninja.Game.Shared
{
    public class IdGenerator
    {
        public static string InvalidId = "0";

        public IdGenerator()
        {

        }

        public string Generate(List<WorldEntityDto> entities)
        {
            const uint startId = 1;
            uint nextId = startId;

            foreach (WorldEntityDto obj in entities)
            {
                uint serverId = uint.Parse(obj.Id);
                if (serverId >= nextId)
                    nextId = serverId + 1;
            }
            return nextId.ToString();
        }
    }
}
