// Stand-in for the game's server: a plain in-memory program that answers the calls of ServiceClient.
// It is NOT the real server. This file: the rules and tables that client and server share, the game's own
// TelreVo.Ninja.Game.Shared over 001_TelreVo/Resources/Data (copied beside the program), loaded once.
using System;
using System.IO;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

namespace TelreVo.Server
{
    /// <summary>
    /// Builds the shared game tables once, reading each named CSV from Resources/Data under the
    /// program's base directory into one GameDataCommon; GameDefinitionData is created empty and
    /// then filled from its own table after the rest.
    /// </summary>
    internal static class Rules
    {
        public static readonly GameDataCommon Data = Load();

        private static GameDataCommon Load()
        {
            Func<string, string> table = name => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Data", name + ".csv"));
            var data = new GameDataCommon
            {
                BuildingData = new BuildingData(table("buildingDataTable"), table("buildingRequireDataTable")),
                BuildingFunctionData = new BuildingFunctionData(table("buildingFunctionTable")),
                GameDefinitionData = ScriptableObject.CreateInstance<GameDefinitionData>(),
                BuildingTreeData = new BuildingTreeData(table("buildingTreeTable")),
                PlayerData = new PlayerData(table("playerBattleRatingTable"), table("playerLevelTable"), table("playerTitleTable")),
                CharacterData = new CharacterData(table("characterDataTable"), table("characterFunctionTable"), table("characterRequireTable")),
                SpellData = new SpellData(table("spellDataTable"), table("spellFunctionTable"), table("spellRequireTable")),
                ProgressionData = new ProgressionData(table("progressionTable"), table("progressionFunctionTable"),
                    table("progressionRequireTable"), table("matchCostTable")),
                HeroData = new HeroData(table("relicDataTable"), table("relicCollectionDataTable")),
                RewardPackData = new RewardPackData(table("gameRewardPackDataTable")),
                ShopData = new ShopData(table("shopTable")),
                PlayerAchievementData = new PlayerAchievementData(table("playerAchievementTable")),
                PlayerMissionData = new PlayerMissionData(table("playerMissionTable")),
                RepopPackData = new RepopData(table("repopPackDataTable")),
                LoginReward = new LoginReward(table("gameDailyRewardDataTable"))
            };
            data.GameDefinitionData.Initialize(table("gameDefinitionTable"));
            return data;
        }
    }
}
