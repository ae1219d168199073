/*
 * Leaderboard settings: switches for enabling, the controller role and diagnostics; a list of
 * processor names; string key/value processor settings; and test results.
 */
using System.Collections.Generic;

namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class LeaderboardConfigDto : DtoBase
    {
        /// <summary>
        /// A fixed type tag with no setter, so it cannot be assigned.
        /// </summary>
        public string JsonType
        {
            get { return "LeaderboardConfig"; }
        }

        public bool IsEnabled { get; set; }
        public bool IsController { get; set; }
        public bool RunDiagnostics { get; set; }
        public List<string> Processors { get; set; }
        public Dictionary<string, string> ProcessorConfig { get; set; }
        /// <summary>
        /// client log only
        /// </summary>
        public List<Test> TestResults { get; set; }

        public class Test
        {
            public string Name { get; set; }
            public string Result { get; set; }
        }
    }
}
