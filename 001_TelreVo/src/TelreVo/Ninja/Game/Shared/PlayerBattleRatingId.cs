namespace TelreVo.Ninja.Game.Shared
{
	/// <summary>
	/// Each rating has a matching BBS_RATING_AOI_DECO00 asset in eEntityAssetId, but not at one
	/// fixed offset.
	/// </summary>
	public enum PlayerBattleRatingId
	{
		RTG_GRUNT_00=0,
		RTG_GUARD_00=1,
		RTG_KNIGHT_00=2,
		RTG_LEGIONNAIRE_00=3,
		RTG_CENTURION_00=4,
		RTG_CHAMPION_00=5,
		RTG_WARLORD_00=6,
		RTG_HIGH_WARLORD_00=7,
		COUNT=8,
		NULL=9,
		MAX=COUNT,
		// The top rating group, the one a rating above every range falls back to.
		DIAMOND=RTG_HIGH_WARLORD_00
	}
}
