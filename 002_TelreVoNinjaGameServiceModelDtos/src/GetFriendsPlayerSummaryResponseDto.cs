/*
 * Response listing friends' player summaries, with an operation status and the next leaderboard
 * reset date as a string.
 */
using System.Collections.Generic;

namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class GetFriendsPlayerSummaryResponseDto
    {
        public OperationStatus Status { get; set; }
        public string NextLeaderboardResetDate { get; set; }
        public List<PlayerSummaryDto> PlayerSummaries { get; set; }
    }
}
