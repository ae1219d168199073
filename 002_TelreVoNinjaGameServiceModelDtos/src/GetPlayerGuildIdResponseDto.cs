/*
 * Request naming a player, and a response with that player's id, guild id, guild name, role and
 * crest.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class GetPlayerGuildId
    {
        public GetPlayerGuildId() { }

        public string PlayerId { get; set; }
    }

    public class GetPlayerGuildIdResponseDto
    {
        public GetPlayerGuildIdResponseDto() { }

        //дЭ
        public string PlayerId { get; set; }
        public string GuildId { get; set; }
        public string GuildName { get; set; }
        /// <summary>
        /// Role and crest are plain int codes.
        /// </summary>
        public int GuildRole { get; set; }
        public int GuildCrest { get; set; }
    }
}
