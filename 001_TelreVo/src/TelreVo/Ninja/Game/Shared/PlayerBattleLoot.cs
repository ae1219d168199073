/*
 * Keeps eight public static float values. The LOWER group rises 10, 25, 50, 90 as its suffix falls
 * from 4 to 1, and the HIGHER group rises 100, 110, 150, 200 as its suffix climbs from 0 to 3.
 */
using LumenWorks.Framework.IO.Csv;

namespace TelreVo.Ninja.Game.Shared
{
    // Make sure unchecked <project>\GameAssets\Data\Debug\Metadata\GameRulesDefinition.tsv is located in the update file\Data\Debug\Metadata 
    // after compile. 
    public static class PlayerBattleLoot
    {
        public static float PBL_TREELV_DIFF_LOWER_4 = 10;
        public static float PBL_TREELV_DIFF_LOWER_3 = 25;
        public static float PBL_TREELV_DIFF_LOWER_2 = 50;
        public static float PBL_TREELV_DIFF_LOWER_1 = 90;

        /// <summary>
        /// Suffix 0 holds 100, the base value the other higher entries scale up from.
        /// </summary>
        public static float PBL_TREELV_DIFF_HIGHER_0 = 100;
        public static float PBL_TREELV_DIFF_HIGHER_1 = 110;
        public static float PBL_TREELV_DIFF_HIGHER_2 = 150;
        public static float PBL_TREELV_DIFF_HIGHER_3 = 200;
    }
}
