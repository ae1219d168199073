/*
 * Command that spends a crystal amount to get ToAmount of the item type ToItemTypeId, optionally
 * tied to a shop id or a mission id.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlИњ Пт
    /// </summary>
    public class ConvertCrystalToResourceCommandDto : CommandDto
    {
        /// <summary>
        /// Every field starts at its default value, and the tick passed to the base is 0.
        /// </summary>
        public ConvertCrystalToResourceCommandDto() : base(0)
        {
        }

        /// <summary>
        /// ЕЭ
        /// </summary>
        public string ShopeId { get; set; }
        public string MissionId { get; set; }


        public int Crystal { get; set; }

        /// <summary>
        /// флЕ=0:1/0/1
        /// </summary>
        public int ToItemTypeId { get; set; }

        public int ToAmount { get; set; }
    }
}
