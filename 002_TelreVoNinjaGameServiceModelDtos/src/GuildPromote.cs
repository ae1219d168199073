namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlЪ§Он Пт
    /// </summary>
    public class GuildPromote
    {
        public GuildPromote() { }
        /// <summary>
        /// ЭцМвid
        /// </summary>
        public string PlayerId { get; set; }
        /// <summary>
        /// The role to assign travels as a plain int.
        /// </summary>
        public int GuildRoleId { get; set; }
    }

    /// <summary>
    /// ЗўЮёЦї<Res CtrlаХЯЂЗВЛи Пт
    /// </summary>
    public class GuildPromoteResponseDto
    {
        public GuildPromoteResponseDto() { }
        /// <summary>
        /// IsOk is false when the parameterless constructor is used, so an unset reply reads as a
        /// failure.
        /// </summary>
        public GuildPromoteResponseDto(bool isOk)
        {
            IsOk = isOk;
        }
        public bool IsOk { get; set; }
    }
}
