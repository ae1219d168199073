/*
 * Empty login-reward claim request and its reply, which reports success, mail delivery, and item
 * type and count; IsOk starts false.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class ClaimLoginReward
    {
        public ClaimLoginReward()
        { }
    }

    public class ClaimLoginRewardResponseDto
    {
        public bool IsSentByMail { get; set; }
        public bool IsOk { get; set; }
        public int ItemType { get; set; }
        public int ItemNum { get; set; }

        public ClaimLoginRewardResponseDto()
        {
            IsOk = false;
        }
    }
}
