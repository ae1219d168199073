/*
 * A reply to a join request, naming the request by channel message id and saying whether it is
 * accepted; the response reports an int code.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlЪ§Он Пт
    /// </summary>
    public class GuildJoinByRequestReply
    {
        public GuildJoinByRequestReply() { }

        public long ChannelMsgId { get; set; }
        public bool IsAccept { get; set; }
    }

    /// <summary>
    /// ЗўЮёЦї<Res CtrlЗДЛиНсЙћ Пт
    /// </summary>
    public class GuildJoinByRequestReplyResponseDto
    {
        /// <summary>
        /// Starts at r_fail, which is 4 in this enum, until another code is assigned.
        /// </summary>
        public GuildJoinByRequestReplyResponseDto() { RespondCode = (int)Respond.r_fail; }
        public int RespondCode { get; set; }

        public enum Respond
        {
            r_ok,
            r_already_reply,
            r_already_in_other_guild,
            r_full,
            r_fail
        }

    }
}
