using LumenWorks.Framework.IO.Csv;

namespace TelreVo.Ninja.Game.Shared
{
    /// <summary>
    /// This is hard coded mapId enum.
    /// </summary>
    public static class eMapIdEnums
    {

        /// <summary>
        /// Event Feature
        /// Events: Daily Event website fix
        /// for some reason the Daily Mission map Id doesnt seem to update
        /// this is a lazy work around on the client
        /// </summary>		
        public static int DailyStartIndex = 60;
        public static int DailyEndIndex = 80;

        /// <summary>
        /// PVE ends at 59, one below DailyStartIndex 60. The two ranges adjoin without overlapping
        /// if end values are inclusive.
        /// </summary>
        public static int PVEStartIndex = 10;
        public static int PVEEndIndex = 59;
    }
}
