/*
 * An empty response body; an instance carries no data beyond its type.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class PingResponseDto
    {
        public PingResponseDto() { }
    }
}
