namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlЪ§Он Пт
    /// </summary>
    public class GuildInviteReject
    {
        public GuildInviteReject() { }

        /// <summary>
        /// Msg id
        /// </summary>
        public long InboxMsgId { get; set; }
    }

    /// <summary>
    /// ЗўЮёЦї<ClientNtfн№Л§ЛЕчПЯ Пт
    /// </summary>
    public class GuildInviteRejectResponseDto
    {
        public GuildInviteRejectResponseDto() { }
        /// <summary>
        /// False unless set, so a response built with the parameterless constructor reports
        /// failure.
        /// </summary>
        public bool IsOk { get; set; }
    }
}
