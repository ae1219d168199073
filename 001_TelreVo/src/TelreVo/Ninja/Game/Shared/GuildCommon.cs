using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo.Ninja.Game.Shared {
	public static class GuildCommon {
		public static int kMaxSearchCount = 70;
		public static long kInviteExpireSec = 60 * 60 * 24; // 1 day for invited guy to accept
		public static long kJoinRequestExpireSec = 60 * 60 * 24; // 1 day for guild admin to accept
		/// <summary>
		/// Guild messages expire after 14 days, which is 60*60*24*14 = 1,209,600 seconds.
		/// </summary>
		public static long kMessageExpireSec = 60 * 60 * 24 * 14;
	}
}
