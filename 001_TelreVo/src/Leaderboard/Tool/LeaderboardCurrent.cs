/*
 * A board that keeps every base behaviour unchanged; the daily and weekly league boards derive
 * from it.
 */
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using UnityEngine;

namespace Leaderboard.Tool
{
    public class LeaderboardCurrent : Leaderboard
    {
        public LeaderboardCurrent(LeaderboardDto prevLeaderboard, string nextResetDate, int maxEntries)
            : base(prevLeaderboard, nextResetDate, maxEntries)
        {
        }
    }
}
