/*
 * Holds localization message keys for language names as public static string fields. Nothing in
 * this file reads them.
 */
using LumenWorks.Framework.IO.Csv;

namespace TelreVo.Ninja.Game.Shared
{
    public static class GameLanuague
    {
        /// <summary>
        /// Language Setting
        /// </summary>
        public static string GMF_ENGLISH = "MSG_GEN_LANGUAGE_ENG";
        /// <summary>
        /// Each key is the shared "MSG_GEN_LANGUAGE_" prefix plus a three-letter code. These fields
        /// are not readonly, so other code can reassign them at run time.
        /// </summary>
        public static string GMF_JAPANESE = "MSG_GEN_LANGUAGE_JPN";
        public static string GMF_CHINESE_SIMPLIFIED = "MSG_GEN_LANGUAGE_CHN";
        public static string GMF_CHINESE_TRADITIONAL = "MSG_GEN_LANGUAGE_TWN";
        public static string GMF_KOREAN = "MSG_GEN_LANGUAGE_KOR";
        public static string GMF_THAI = "MSG_GEN_LANGUAGE_THA";
        public static string GMF_RUSSIAN = "MSG_GEN_LANGUAGE_RUS";
        public static string GMF_ARABIC = "MSG_GEN_LANGUAGE_ARA";
        public static string GMF_HINDI = "MSG_GEN_LANGUAGE_HIN";
        public static string GMF_INDONESIA_BAHASA = "MSG_GEN_LANGUAGE_IND";
    }
}
