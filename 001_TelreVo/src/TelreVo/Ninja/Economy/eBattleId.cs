namespace TelreVo.Ninja.Economy
{
	/// <summary>
	/// An entity's OwnerId in a battle: Player1 (0) is the local player, Player2 (1) the other side.
	/// </summary>
	public enum eBattleId
	{
		Player1 = 0,
		Player2 = 1,
	}
}
