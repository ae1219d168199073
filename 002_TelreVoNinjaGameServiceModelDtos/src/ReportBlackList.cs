/*
 * Request and reply types for reporting a player to the blacklist and for asking for blacklist
 * info. The report reply stores a Respond value as an int, and the info reply returns an end tick
 * count and a number of days.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class ReportBlackList
    {
        public string PlayerId { get; set; }
        public string Subject { get; set; }
        public string Message { get; set; }

        public ReportBlackList()
        { }
    }

    public class ReportBlackListResponseDto
    {
        public enum Respond
        {
              r_ok
            , r_reported
            , r_tooManySent
            , r_fail
        };

        /// <summary>
        /// RespondCode starts as r_fail, which is 3, and stays that way until a handler assigns
        /// another Respond cast to int.
        /// </summary>
        public ReportBlackListResponseDto() { RespondCode = (int)Respond.r_fail; }
        public int RespondCode { get; set; }
    }

    public class RequestBlackListInfo
    {
        public RequestBlackListInfo()
        { }
    }

    public class RequestBlackListInfoResponseDto
    {
        public RequestBlackListInfoResponseDto()
        {
        }

        public long EndTicks { get; set; }
        public int Days { get; set; }
    }
}
