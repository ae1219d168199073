/*
 * Request to invite a player to a guild by PlayerId, and a response whose int RespondCode holds a
 * value from the nested Respond enum.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlЪ§Он£ЌЧыЧѓдіМг Пт
    /// </summary>
    public class GuildInvite
    {
        public GuildInvite() { }

        /// <summary>
        /// ЭцМвid
        /// </summary>
        public string PlayerId { get; set; }
    }

    /// <summary>
    /// ЗўЮёЦї<Res CtrlаХЯЂЗВЛи Пт
    /// </summary>
    public class GuildInviteResponseDto
    {
        /// <summary>
        /// Sets RespondCode to r_fail, which is 4 as the last member of the enum, so a response
        /// whose code is never assigned reports failure.
        /// </summary>
        public GuildInviteResponseDto()
        {
            RespondCode = (int)Respond.r_fail;
        }
        /// <summary>
        /// ЗХЛяДњТы(¼ћGuildInviteResponseDto::Respond)
        /// </summary>
        public int RespondCode { get; set; }

        /// <summary>
        /// Member order fixes the numeric codes, so reordering members changes what a stored
        /// RespondCode means.
        /// </summary>
        public enum Respond
        {
            r_ok,
            r_no_guildfort,
            r_already_in_guild,
            r_already_invite,
            r_fail,
        }
    }
}
