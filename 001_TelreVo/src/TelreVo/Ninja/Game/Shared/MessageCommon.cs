/*
 * Holds shared chat and message settings: a country code list, blacklist counts and days, and a
 * welcome message lifetime of seven days in seconds.
 */
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo.Ninja.Game.Shared {
	public static class ChatSetting {
		public static string[] CountryFilter = { "ph", "jp", "cn", "tw", "kr", "th", "ru", "in", "sa" };
		public static long BlackList_DailyReportCount = 10;
		public static long BlackList_RequestCount = 5;
		public static long BlackList_Day = 7;
	}

	public static class MessageCommon {
		public static long kWelcomeMessageExpireSec = 60 * 60 * 24 * 7;
	}
}
