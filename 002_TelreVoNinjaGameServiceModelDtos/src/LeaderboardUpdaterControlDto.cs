/*
 * Control message for leaderboard updaters: a ProcessorCommand to run, stop for player reset or
 * reset leaderboards, a list of updater names, and a friends reset date kept as a string.
 */
using System.Collections.Generic;

namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class LeaderboardUpdaterControlDto
    {
        public string JsonType { get { return "LeaderboardUpdaterControl"; } }

        public ProcessorCommand Command { get; set; }
        public List<string> Updaters { get; set; }

        public string FriendsNextResetDate { get; set; }
    }

    public enum ProcessorCommand
    {
        Run = 0,
        StopForPlayerReset = 1,
        ResetLeaderboards = 2,
    }
}
