/*
 * Request to accept a guild invite, named by its inbox message id. The response carries a result
 * code plus the guild's id, name and crest, which SetGuildInfo fills in.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlЪ§Он Пт
    /// </summary>
    public class GuildInviteAccept
    {
        public GuildInviteAccept() { }
        /// <summary>
        /// Msg id
        /// </summary>
        public long InboxMsgId { get; set; }
        
    }

    /// <summary>
    /// ЗўЮёЦї<Ctrlн№Л§дкНзЖУВЛЯрЭЌ Пт
    /// </summary>
    public class GuildInviteAcceptResponseDto
    {
        /// <summary>
        /// Starts at r_fail, which is 4 in this enum.
        /// </summary>
        public GuildInviteAcceptResponseDto() { RespondCode = (int)Respond.r_fail; }
        /// <summary>
        /// GuildInviteAcceptResponseDto::Respond
        /// </summary>
        public int RespondCode { get; set; }
        public string Id { get; set; }
        public int Crest { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// жїЖСscience ИшВмЫЂаТ
        /// </summary>
        public void SetGuildInfo(GuildInfo info)
        {
            Id = info.Id;
            Name = info.Name;
            Crest = info.Crest;
        }

        /// <summary>
        /// Numbering differs from GuildInviteResponseDto.Respond: here r_full is 3 and r_fail is 4,
        /// so codes cannot be swapped between the two.
        /// </summary>
        public enum Respond
        {
            r_ok,
            r_no_guild_fort,
            r_already_have_guild,
            r_full,
            r_fail
        }
    }
}
