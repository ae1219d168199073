/*
 * Request to delete an inbox message by MsgId, and a response carrying a success flag and a MsgId.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>Ctrl Пт
    /// </summary>
    public class DeleteInboxMessage
    {
        public long MsgId { get; set; }
        public DeleteInboxMessage() { }
    }

    /// <summary>
    /// ЗўЮёЦї<Res Ctrl Пт
    /// </summary>
    public class DeleteInboxMessageResponseDto
    {
        public bool IsOk { get; set; }
        public long MsgId { get; set; }

        /// <summary>
        /// Sets only IsOk; MsgId stays 0 unless it is assigned afterwards.
        /// </summary>
        public DeleteInboxMessageResponseDto(bool isok)
        {
            IsOk = isok;
        }

        public DeleteInboxMessageResponseDto()
        {

        }
    }
}
