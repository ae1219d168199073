/*
 * Response carrying a user id and the status of the lookup.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class GetUserIdResponseDto
    {
        public string UserId { get; set; }
        public OperationStatus status { get; set; }
    }
}
