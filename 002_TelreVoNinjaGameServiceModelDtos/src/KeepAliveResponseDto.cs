/*
 * Response to a keep-alive call; it carries only an operation status.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class KeepAliveResponseDto
    {
        public OperationStatus status { get; set; }

    }
}
