namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlЪ§Он£ЌЧыЧѓдіМг Пт
    /// </summary>
    public class GuildModify
    {
        /// <summary>
        /// Request to change guild settings. Crest, GuildType, MinPointToJoin and Langauge are
        /// plain ints whose meaning the server decides.
        /// </summary>
        public GuildModify() { }

        /// <summary>
        /// ЮхЪМЩњГЩgiergid
        /// </summary>
        public string GuildId { get; set; }

        /// <summary>
        /// ЮхЪМЩњГЩµФSid
        /// <para> Дњ</para>
        /// </summary>
        public int Crest { get; set; }

        /// <summary>
        /// Guild е 
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        ///GuildСПГЁБ
        /// </summary>
        public int GuildType { get; set; }
        /// <summary>
        /// МУ
        /// </summary>
        public int MinPointToJoin { get; set; }

        /// <summary>
        /// І
        /// </summary>
        public int Langauge { get; set; }
    }

    /// <summary>
    /// ЗўЮёЦї<Ctrlн№Л§дкНзЖУВЛЯрЭЌ Пт
    /// </summary>
    public class GuildModifyResponseDto
    {
        public GuildModifyResponseDto() { }
        /// <summary>
        /// Sets only IsOk; the returned Crest stays 0 unless assigned.
        /// </summary>
        public GuildModifyResponseDto(bool isOk)
        {
            IsOk = isOk;
        }
        /// <summary>
        /// A Crest of 0 may simply mean the handler never set it, not that crest 0 was chosen.
        /// </summary>
        public bool IsOk { get; set; }

        /// <summary>
        /// бЁжаЕФCrestЏ
        /// </summary>
        public int Crest { get; set; }
    }
}
