/*
 * Request to join the guild named by GuildId, with an attached message, and a response whose int
 * code comes from the nested Respond enum.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlЪ§Он Пт
    /// </summary>
    public class GuildJoinByRequest
    {
        public GuildJoinByRequest() { }

        /// <summary>
        /// attempt to join !
        /// </summary>
        public string GuildId { get; set; }

        /// <summary>
        /// ЩъЧы
        /// </summary>
        public string Message { get; set; }
    }

    /// <summary>
    /// ЗўЮёЦї<Ctrlн№Л§дкНзЖУВЛЯрЭЌ Пт
    /// </summary>
    public class GuildJoinByRequestResponseDto
    {
        /// <summary>
        /// Starts at r_fail, which is 5, the last of six members; r_full is 4 here.
        /// </summary>
        public GuildJoinByRequestResponseDto() { RespondCode = (int)Respond.r_fail; }
        public int RespondCode { get; set; }

        public enum Respond
        {
            r_ok,
            r_no_guildfort,
            r_already_in_guild,
            r_already_request,
            r_full,
            r_fail,
        }
    }
}
