/*
 * Gathers the game's data tables, one public field each, into a single object that building code
 * reaches through GetGameData. The class sets none of the fields itself; Version is a shared
 * static number kept alongside them.
 */
namespace TelreVo.Ninja.Game.Shared{
using System; 
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class GameDataCommon
{
	public static readonly int Version = 25;
	
	public BuildingData							BuildingData;
	public BuildingFunctionData             	BuildingFunctionData;
	public GameDefinitionData					GameDefinitionData;
	public BuildingTreeData 					BuildingTreeData;
	public PlayerData							PlayerData;
	public CharacterData						CharacterData;
	public SpellData							SpellData;
	public ProgressionData						ProgressionData;
	public HeroData								HeroData;
	public RewardPackData						RewardPackData;
	public ShopData								ShopData;
	public PlayerAchievementData				PlayerAchievementData;
    public PlayerMissionData                    PlayerMissionData;
    public RepopData                            RepopPackData;
    public LoginReward							LoginReward;
}
}
