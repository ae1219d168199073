/*
 * Holds one player's game data as a PlayerDto plus a summary, battle log, transaction record and
 * inventory helpers. The constructor builds placeholder data with Id "Client" and a world holding
 * a single level-1 BBS_TREE_OF_LIFE entity. InitializeFromServer later overwrites those fields
 * with a server response, creates InventoryHelper and refreshes the main UI. The other methods
 * read or change the inventory, tutorial step, XP and titles in place. Troops live in an array
 * indexed by asset id minus CharactersFirst; spells are keyed by the spell enum's name.
 */
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

using System.Collections.Generic;

using TelreVo.Ninja;
using TelreVo.Ninja.Animation;

using UnityEngine;

public class PlayerState
{
    public PlayerState()
    {
        Dto = new PlayerDto();
        Dto.Id = "Client";
        Dto.Inventory = new InventoryDto();
        Dto.World = new WorldDto();
        Dto.World.Entities = new List<WorldEntityDto>();
        Dto.World.Entities.Add(new WorldEntityDto() { Level = 1, AssetId = TelreVo.Ninja.Game.Shared.eEntityAssetId.BBS_TREE_OF_LIFE.ToString() });
        Dto.Immunity = new ImmunityDto();

        // Transaction starts with the same "Client" player id as Dto; InitializeFromServer resets
        // it to the server player id and GameCenterId.
        Transaction = new TransactionData();
        Transaction.UserId = string.Empty;
        Transaction.PlayerId = "Client";
        Transaction.GameCenterId = string.Empty;
    }

    #region Server Data Properties

    public PlayerDto Dto { get; set; }
    /// <summary>
    /// Null until InitializeFromServer runs, so RedistributeResource needs that call first.
    /// </summary>
    public InventoryCommon InventoryHelper { get; set; }
    public List<AttackInfoDto> BattleLog { get; set; }

    public PlayerSummaryDto Summary { get; set; }
    public string GameCenterId { get; private set; }
    public TransactionData Transaction { get; private set; }
    public InventoryMax InventoryMax { get; private set; }
    #endregion

    /// <summary>
    /// Recomputes storage fill levels, then shows each storage building's fill as its Idle
    /// animation frame; the tree of life and buildings that are regenerating keep their current
    /// frame.
    /// </summary>
    public void RedistributeResource()
    {
        InventoryHelper.Calculate(Dto);

        var list = InventoryHelper.storageData;

        foreach (var sdata in list)
        {
            if (World.Instance.TreeOfLife.Dto.Id == sdata.EntityId) continue;

            var building = World.Instance.FindEntity(sdata.EntityId);
            if (building.IsRegenerating()) continue;

            // Fill is scaled by three and rounded up, with 0.5 or less giving frame 0: a
            // PercentFilled of 0.4 gives 1.2 and frame 2, while 0.1 gives 0.3 and frame 0.
            float percent = (sdata.PercentFilled() * 3.0f);
            int frame = 0;
            if (percent > 0.5f)
            {
                frame = Mathf.CeilToInt(percent);
            }

            building.Representation.SetAnimationFrame(eAnimation.Idle, frame);
        }
    }

    public void InitializeFromServer(GetPlayerResponseDto dto)
    {
        InventoryHelper = new InventoryCommon(GameData.Instance.data.BuildingFunctionData);

        Dto.Id = dto.PlayerId;
        Dto.Inventory = dto.Inventory;
        Dto.Achievement = dto.Achievement;
        Dto.Mission = dto.Mission;
        Dto.World = dto.World;
        Dto.Immunity = dto.Immunity;
        Dto.DestroyedBuildingIds = dto.DestroyedBuildingIds;
        Dto.SpectreBuildingsInfo = dto.SpectreBuildingsInfo;
        BattleLog = dto.AttackInfoList;
        GameCenterId = dto.GameCenterId;

        Dto.Progression = dto.ProgressionDto;

        Dto.NextDailyMap = dto.NextDailyMap;
        Dto.UnlockedTitles = dto.UnlockedTitles;
        Dto.NewUnlockedTitleCount = dto.NewUnlockedTitleCount;
        Dto.RandomSeed = dto.RandomSeed;
        Dto.RatingReadOnly = dto.RatingReadOnly;

        // RatingReadOnly was set from the response just above; when a summary is present, its name
        // and rating take precedence.
        Summary = dto.Summary;

        if (Summary != null)
        {
            Dto.Name = Summary.Name;
            Dto.RatingReadOnly = Summary.Rating;
        }

        Transaction.PlayerId = Dto.Id;
        Transaction.GameCenterId = GameCenterId;

        if (UIMain.Instance != null)
        {
            UIMain.Instance.Refresh();

            // The name is pushed to the UI only once the tutorial has passed the SetName step; a
            // missing Progression skips it.
            if (Dto.Progression != null && Dto.Progression.TutorialStep > (int)eTutorialStep.SetName)
            {
                UIMain.Instance.UpdatePlayerName(Summary);
            }
        }

        InventoryHelper.SetBuildingFuncData(GameData.Instance.data.BuildingFunctionData);
    }

    public void RefreshInventoryMax()
    {
        // InventoryMax stays null until this is called, and InitializeFromServer does not update
        // it.
        InventoryMax = WorldDtoHelper.GetInventoryMax(Dto.World, GameData.Instance.data.BuildingFunctionData);
    }

    #region Local Actions
    public void ConsumeTroop(eEntityAssetId assetId, int amt)
    {
        // Troops are indexed from the first character id, so an asset id two past CharactersFirst
        // reads slot 2.
        int index = (int)assetId - (int)eEntityAssetIdEnums.CharactersFirst;
        Dto.Inventory.Troops[index] -= amt;
    }

    public void ConsumeSpell(eSpellId spellId, int amt)
    {
        Dto.Inventory.Spells[spellId.ToString()] -= amt;
    }

    public int GetTroopCount(eEntityAssetId assetId)
    {
        int index = (int)assetId - (int)eEntityAssetIdEnums.CharactersFirst;
        return Dto.Inventory.Troops[index];
    }

    public int GetSpellCount(eSpellId id)
    {
        return Dto.Inventory.Spells[id.ToString()];
    }

    public bool HaveAnySpells()
    {
        foreach (KeyValuePair<string, int> kv in Dto.Inventory.Spells)
        {
            if (kv.Value > 0)
                return true;
        }

        return false;
    }

    public bool HaveAnyTroops()
    {
        // Heroes that HeroHelper says cannot deploy are skipped even with a positive count; any
        // guild troop alone makes the result true.
        for (int i = (int)eEntityAssetIdEnums.CharactersFirst; i <= (int)eEntityAssetIdEnums.CharactersLast; i++)
        {
            eEntityAssetId id = (eEntityAssetId)i;
            if (eEntityAssetIdEnums.IsHeroes(id) && !HeroHelper.CanDeploy(this.Dto.Inventory, id))
            {
                continue;
            }

            if (Dto.Inventory.Troops[(int)id - (int)eEntityAssetIdEnums.CharactersFirst] > 0)
            {
                return true;
            }
        }

        if (Dto.Inventory.GuildTroops.Count > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Get how long left, from now, that
    /// the player has Immunity from attacks from other players.
    /// </summary>
    /// <returns></returns>
    public long GetImmunityTicksLeft()
    {
        // Returns 0 when data or the world is missing, and a negative value once the immunity end
        // time has passed.
        if (Dto == null || Dto.Immunity == null || null == World.Instance)
        {
            return 0;
        }

        return Dto.Immunity.EndTicks - World.Instance.Clock.Ticks;
    }

    /// <summary>
    /// Use value from eTutorialStep.
    /// </summary>
    /// <returns></returns>
    public int GetTutorialProgression()
    {
        // A player without progression data is treated as having finished the tutorial.
        if (Dto.Progression == null)
        {
            return (int)eTutorialStep.Complete;
        }

        return Dto.Progression.TutorialStep;
    }

    /// <summary>
    /// Check whether the tutorial stage of the player is completed or not.
    /// </summary>
    /// <returns></returns>
    public bool IsTutorialComplete()
    {
        return GetTutorialProgression() >= (int)eTutorialStep.Complete;
    }

    public void AdvanceTutorial(int step)
    {
        Dto.Progression.TutorialStep = step;
    }

    public void AwardXP(int amount)
    {
        // Grants at most one level per call and carries the remainder: with 100 required, 90
        // current and 30 awarded, Level rises by one and XP becomes 20. Any surplus beyond the
        // next level's requirement is only checked on a later award.
        int requiredXP = GameData.Instance.data.PlayerData.GetLevelRequiredXP(Summary.Level);

        int xp = Summary.XP + amount;
        if (xp >= requiredXP)
        {
            Summary.Level += 1;

            UIStatic.Instance.splashNotify.ShowXP(Summary.Level);

            MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(TelreVo.Ninja.Game.Shared.eEntityAssetId.NULL, SFXResource.eEvent.LvUp));

            Summary.XP = xp - requiredXP;
        }
        else
        {
            Summary.XP = xp;
        }
    }

    public void CheckUnlockedTitles()
    {
        // The tutorial check reads Player.Instance.UserState, not this instance, so titles are
        // announced only once the signed-in user has finished the tutorial.
        TelreVo.Ninja.Game.Shared.eTutorialStep curStep = (TelreVo.Ninja.Game.Shared.eTutorialStep)Player.Instance.UserState.GetTutorialProgression();
        if (curStep != TelreVo.Ninja.Game.Shared.eTutorialStep.Complete)
        {
            return;
        }

        if (Dto.UnlockedTitles == null || Dto.NewUnlockedTitleCount == 0)
        {
            return;
        }

        int c = Dto.UnlockedTitles.Count;
        // New titles are the last NewUnlockedTitleCount entries: with 5 titles and 2 new, indices
        // 3 and 4 are announced; a count larger than the list starts from 0.
        int index = c - Dto.NewUnlockedTitleCount;
        if (index < 0)
        {
            index = 0;
        }

        TelreVo.Ninja.GameData.Localization tbLoc = GameData.Instance.data.Localization;
        PlayerData tbPlayer = GameData.Instance.data.PlayerData;
        for (; index < c; index++)
        {
            string id = Dto.UnlockedTitles[index];
            // Enum.Parse throws ArgumentException for a title id that is not an ePlayerTitleId
            // name.
            TelreVo.Ninja.Game.Shared.ePlayerTitleId rankId = (TelreVo.Ninja.Game.Shared.ePlayerTitleId)System.Enum.Parse(typeof(TelreVo.Ninja.Game.Shared.ePlayerTitleId), id);
            TelreVo.Ninja.Game.Shared.TitleProperties titleProperty = tbPlayer.GetTitleProperties(rankId);
            
            string msg = tbLoc.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_PLAYER_TITLE_UNLOCKED_TXT);

            msg = string.Format(msg, tbLoc.Get(titleProperty.name));
            UIStatic.Instance.logger.LogInfo(msg);

        }

        // Cleared so the same titles are not announced again on the next call.
        Dto.NewUnlockedTitleCount = 0;
    }

    /// <summary>
    /// Sets player name.
    /// </summary>
    /// <param name="name"></param>
    public void SetName(string name)
    {
        // Summary must be non-null here, unlike in InitializeFromServer, which checks it.
        Dto.Name = name;
        Summary.Name = name;
    }
}
#endregion
