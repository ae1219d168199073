/*
 * Response to starting a battle; it carries only an operation status.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class StartBattleResponseDto
    {
        public OperationStatus Status { get; set; }
    }
}
