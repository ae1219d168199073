/*
 * Request and response pair for claiming resources linked to a message. The request names the
 * message by MsgId; the response carries a MsgId and an IsOk flag.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>Ctrl Пт
    /// </summary>
    public class ClaimResource
    {
        public long MsgId { get; set; }
        public ClaimResource() { }
    }

    /// <summary>
    /// ЗўЮёЦї<Res Ctrl Пт
    /// </summary>
    public class ClaimResourceResponseDto
    {
        public bool IsOk { get; set; }
        public long MsgId { get; set; }

        public ClaimResourceResponseDto(bool isok)
        {
            IsOk = isok;
        }

        /// <summary>
        /// Leaves IsOk false and MsgId 0.
        /// </summary>
        public ClaimResourceResponseDto()
        {

        }
    }
}
