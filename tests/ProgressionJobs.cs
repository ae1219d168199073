using System;
using System.Collections.Generic;
using System.Linq;
using TelreVo;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 15, J56-J66: missions, achievements, login reward, titles, tutorial, help, camera,
/// notifications and what a raid leaves behind. The panels are scene content: each job runs its
/// rules on the player's DTOs, sends what the panel sends and reads the server's answer.
/// </summary>
public class ProgressionJobs
{
    static PlayerState Me { get { return Player.Instance.UserState; } }

    static void Send(World world, CommandDto command, long ticks)
    {
        world.QueueCommand(command, ticks);
        world.FlushCommands();
        Harness.RunUntil(() => world.IsCommandSynced());
    }

    static PlayerMissionItem Mission(PlayerMissionBaseId id)
    {
        return GameData.Instance.data.PlayerMissionData.data[(int)id];
    }

    static bool IsComplete(PlayerMissionItem item, World world)
    {
        return MissionHelper.IsComplete(item, Me.Dto, Me.Summary, world.Dto, GameData.Instance.data.ProgressionData);
    }

    [Fact]
    public void J56_MissionCompletesIsRewardedAndClaimedOnTheServer()
    {
        World world = ArmyJobs.Home();
        PlayerMissionItem item = Mission(PlayerMissionBaseId.PMB_TRAIN_START_CHAR_ANY);
        Assert.False(IsComplete(item, world));

        BuildingEntity.Data shed = ArmyJobs.Building(eEntityAssetId.BBS_TRAINING_SHED);
        var pd = TrainingShedParamData.Create(shed.entity);
        pd.SetData(shed);
        pd.OnBuildTroops(world.Clock.Ticks, eEntityAssetId.CBS_CHAR_T1_GLADIATOR, 1);
        Assert.True(IsComplete(item, world));

        // UIMissionPopup: Reward, then SendClaim with its command one tick on.
        int crystal = Me.Dto.Inventory.Crystal;
        Assert.True(InventoryHelper.Add(Me.Dto.Id, Me.Dto.Inventory, item, Me.InventoryMax, Me.Transaction));
        Assert.Equal(crystal + 5, Me.Dto.Inventory.Crystal);
        Me.Dto.Mission.Claim(item.baseId.ToString());
        Assert.Equal((int)PlayerMissionBaseId.COUNT - 1, MissionHelper.AvailableMissionCount(Me.Dto.Mission));
        Send(world, new MissionCompleteCommandDto { MissionBaseId = item.baseId.ToString() }, world.Clock.Ticks + 1L);
        Assert.True(ArmyJobs.Reload().Mission.IsClaim(item.baseId.ToString()));
    }

    [Fact]
    public void Missions_StartedUpgradeCompletesAndACollectCommandCarriesItsClaim()
    {
        World world = ArmyJobs.Home();
        BuildingEntity.Data shed = ArmyJobs.Building(eEntityAssetId.BBS_TRAINING_SHED);
        PlayerMissionItem upgrade = Mission(PlayerMissionBaseId.PMB_ENHANCE_START_TRAINING_SHED_LV2);
        Assert.False(IsComplete(upgrade, world));
        Assert.True(shed.OnStartUpgrade(world.Clock.Ticks));
        Assert.True(IsComplete(upgrade, world));

        // A collect mission sends no MissionCompleteCommandDto: its claim rides on the collect command.
        PlayerMissionItem collect = Mission(PlayerMissionBaseId.PMB_COLLECT_RES_GOLD_DUST_PIT);
        Assert.False(IsComplete(collect, world));
        BuildingEntity.Data pit = ArmyJobs.Building(eEntityAssetId.BBS_GOLD_DUST_PIT);
        Me.Dto.Mission.Claim(collect.baseId.ToString());
        Send(world, new BuildingCollectCommandDto(pit.entity.Id) { MissionId = collect.baseId.ToString() }, world.Clock.Ticks);
        Assert.True(ArmyJobs.Reload().Mission.IsClaim(collect.baseId.ToString()));
    }

    [Fact]
    public void J57_AchievementReachedIsClaimedWithItsCrystalsAndXP()
    {
        World world = ArmyJobs.Home();
        PlayerAchievementItem item = GameData.Instance.data.PlayerAchievementData.Get(PlayerAchievementFuncId.PFN_OBSTACLE_REMOVE_LV1);
        float current, required;
        Assert.True(AchievementHelper.GetProgress(Me.Dto, world.Dto, item, out current, out required));
        Assert.Equal(0f, current);

        AchievementHelper.RemoveStructureType(Me.Dto.Progression, Me.Dto.Achievement, eEntityTypeId.BTY_OBS_OBS.ToString());
        Assert.True(AchievementHelper.GetProgress(Me.Dto, world.Dto, item, out current, out required));
        Assert.True(current >= required);

        // UIAchievement.Claim.
        int crystal = Me.Dto.Inventory.Crystal;
        Assert.True(Me.Dto.Achievement.Claim(item.id.ToString()));
        Assert.True(InventoryHelper.Add(Me.Dto.Id, Me.Dto.Inventory, item, Me.InventoryMax, Me.Transaction));
        Me.AwardXP((int)item.reward2Amount);
        Assert.Equal(crystal + 5, Me.Dto.Inventory.Crystal);
        Assert.Equal(10, Me.Summary.XP);
        Send(world, new AchievementCompleteCommandDto { AchievementFuncId = item.id.ToString() }, world.Clock.Ticks);
        Assert.True(ArmyJobs.Reload().Achievement.IsClaim(item.id.ToString()));
    }

    [Fact]
    public void Achievements_NotCountedDuringTheTutorial()
    {
        ArmyJobs.Home();
        Me.Dto.Progression.TutorialStep = (int)eTutorialStep.UpgradeTOL;
        AchievementHelper.RemoveStructureType(Me.Dto.Progression, Me.Dto.Achievement, eEntityTypeId.BTY_OBS_OBS.ToString());
        Assert.True(string.IsNullOrEmpty(Me.Dto.Achievement.GetProgress(PlayerAchievementTypeId.PAT_BUILD_REMOVE_STRUCTURE.ToString())));
    }

    [Fact]
    public void J58_DailyLoginRewardClaimedOnceADay()
    {
        World world = ArmyJobs.Home();
        InventoryDto inventory = Me.Dto.Inventory;
        Assert.True(InventoryHelper.CanIncreaseLoginCounter(world.Clock.Ticks, inventory.LoginRewardLastRequestTicks));
        inventory.LoginRewardCounter = InventoryHelper.IncreaseLoginCounter(inventory.LoginRewardCounter, GameData.Instance.data.LoginReward);

        // UILoginReward.SendClaimCommand, then OnClose adds what the server granted.
        var reward = Account.Call<ClaimLoginRewardResponseDto>(cb => Connection.Instance.Server.ClaimLoginReward(new ClaimLoginReward(), cb));
        Assert.True(reward.IsOk);
        Assert.False(reward.IsSentByMail);
        Assert.Equal(eItemTypeId.ITY_CRYSTAL, (eItemTypeId)reward.ItemType);
        int crystal = inventory.Crystal;
        Assert.True(InventoryHelper.Add(Me.Dto.Id, inventory, Me.InventoryMax, (eItemTypeId)reward.ItemType, reward.ItemNum, "LoginReward"));
        Assert.Equal(crystal + reward.ItemNum, inventory.Crystal);

        Assert.False(Account.Call<ClaimLoginRewardResponseDto>(cb => Connection.Instance.Server.ClaimLoginReward(new ClaimLoginReward(), cb)).IsOk);
        InventoryDto stored = ArmyJobs.Reload().Inventory;
        Assert.Equal(inventory.Crystal, stored.Crystal);
        Assert.Equal(inventory.LoginRewardCounter, stored.LoginRewardCounter);
        Assert.False(InventoryHelper.CanIncreaseLoginCounter(world.Clock.Ticks, stored.LoginRewardLastRequestTicks));
    }

    [Fact]
    public void LoginCounter_TurnsAt3PmUtcAndWrapsAfterTheLastDay()
    {
        Harness.Home();
        long claimed = new DateTime(2030, 1, 1, 14, 59, 0, DateTimeKind.Utc).Ticks;
        Assert.True(InventoryHelper.CanIncreaseLoginCounter(new DateTime(2030, 1, 1, 15, 1, 0, DateTimeKind.Utc).Ticks, claimed));
        claimed = new DateTime(2030, 1, 1, 15, 1, 0, DateTimeKind.Utc).Ticks;
        Assert.False(InventoryHelper.CanIncreaseLoginCounter(new DateTime(2030, 1, 2, 14, 59, 0, DateTimeKind.Utc).Ticks, claimed));
        Assert.True(InventoryHelper.CanIncreaseLoginCounter(new DateTime(2030, 1, 2, 15, 0, 1, DateTimeKind.Utc).Ticks, claimed));
        Assert.Equal(8, InventoryHelper.IncreaseLoginCounter(7, GameData.Instance.data.LoginReward));
        Assert.Equal(1, InventoryHelper.IncreaseLoginCounter(15, GameData.Instance.data.LoginReward));
    }

    [Fact]
    public void J59_TitleUnlockedByAnUpgradeIsChosenAndKeptByTheServer()
    {
        World world = ArmyJobs.Home();
        Assert.True(PlayerDtoHelper.UnlockTitleOnUpgrade(eEntityTypeId.BTY_ARM_TREEOFLIFE, Me.Dto, GameData.Instance.data) > 0);
        string title = ePlayerTitleId.TBS_PLAYERRATING_GRUNT.ToString();
        Assert.True(PlayerDtoHelper.IsTitleUnlocked(title, Me.Dto));

        // UIPlayerTitle_Item.OnClicked.
        Send(world, new SetPlayerTitleCommandDto { TitleName = title }, world.Clock.Ticks);
        Me.Summary.Title = title;
        Assert.Equal(title, ArmyJobs.Reload().Summary.Title);
    }

    [Fact]
    public void Titles_UnlockOnceOnlyByTheirRequirementAndNeverForRankings()
    {
        ArmyJobs.Home();
        GameDataCommon data = GameData.Instance.data;
        Assert.Equal(0, PlayerDtoHelper.UnlockTitleOnUpgrade(eEntityTypeId.BTY_RES_GENERAL, Me.Dto, data));
        Assert.False(PlayerDtoHelper.UnlockTitle(ePlayerTitleId.TBS_TREELIFELV_9.ToString(), Me.Dto, data));
        Assert.True(PlayerDtoHelper.UnlockTitle(ePlayerTitleId.TBS_DEFAULT_TITLE.ToString(), Me.Dto, data));
        Assert.False(PlayerDtoHelper.UnlockTitle(ePlayerTitleId.TBS_DEFAULT_TITLE.ToString(), Me.Dto, data));
        Me.Summary.Rating = 0;
        Assert.False(PlayerDtoHelper.UnlockTitle(ePlayerTitleId.TBS_GLOBALRNK_ALL_1.ToString(), Me.Dto, data));
    }

    [Fact]
    public void J60_ChosenNamePassesTheChecksAndTheTutorialStepCarriesIt()
    {
        World world = ArmyJobs.Home();
        ProfanityDB checker = GameData.Instance.profanityChecker;
        string name = "player_407";
        Assert.InRange(name.Length, (int)GameDefinitions.DEF_GENERAL_MIN_PLAYER_NAME_MESSAGE_LENGTH, (int)GameDefinitions.DEF_GENERAL_MAX_PLAYER_NAME_MESSAGE_LENGTH);
        Assert.True(checker.IsValid(name));
        Assert.False(checker.IsValid("BigShitHead"));

        // SetName.OnSendName, then ConfirmSendName: TutorialController.AdvanceTutorial(name).
        Me.SetName(name);
        int next = (int)eTutorialStep.SetName + 1;
        Me.AdvanceTutorial(next);
        world.FlushCommands(new TutorialAdvanceCommandDto { Step = next, Name = name }, world.Clock.Ticks);
        Harness.RunUntil(() => world.IsCommandSynced());
        GetPlayerResponseDto stored = ArmyJobs.Reload();
        Assert.Equal(name, stored.Summary.Name);
        Assert.Equal(next, stored.ProgressionDto.TutorialStep);
    }

    [Fact]
    public void J61_HelpListsTheQuestionsAndARowOpensItsAnswer()
    {
        Harness.HomeWorld();
        UIMain ui = Harness.HomeScene();
        // The prefabs: the help window with its list and row template, and the answer's popup.
        ui.helpPrefab = Harness.Prefab<UIHelp>(3);
        UIHelp_Panel list = ui.helpPrefab.GetComponent<UIHelp>().panel;
        list.itemObject = Harness.Part<UIHelp_Item>(1, null, list.transform);
        list.itemObject.gameObject.SetActive(false);
        ui.helpPopupPrefab = Harness.Prefab<UIHelp_Popup>(1);

        ui.OnSettingClick(null);
        ui.setting.OnHelpClicked(ui.setting.helpBtn);
        Assert.False(ui.setting.gameObject.activeSelf);
        UIHelp_Item row = null;
        Harness.RunUntil(() =>
        {
            InputManager.Instance.GameStateUpdate(0.1f);
            return (row = ui.help.panel.GetComponentsInChildren<UIHelp_Item>().FirstOrDefault()) != null;
        });
        TelreVo.Ninja.GameData.Localization texts = GameData.Instance.data.Localization;
        HelpFAQ faq = GameData.Instance.data.HelpData.Get(0);
        Assert.Equal("1. " + texts.Get(faq.question), row.questionText.GetText());

        row.OnClicked(row);
        Assert.False(ui.help.gameObject.activeSelf);
        Assert.Equal(texts.Get(faq.desc), ui.helpPopup.descText.GetText());
        Assert.Equal(texts.Get(faq.pictureDesc), ui.helpPopup.picDescText.GetText());
    }

    [Fact]
    public void J62_PinchZoomStaysWithinTheCamerasLimitsAndIsKeptForTheNextStart()
    {
        Harness.HomeWorld();
        Harness.HomeScene();
        InputManager input = InputManager.Instance;
        DRCamera camera = input.drCamera;
        float unset = camera.TargetOrthoSize;
        Harness.RunUntil(() => camera.TargetOrthoSize != unset);

        Assert.InRange(Pinch(input, -10000f), camera.MinOrthoSize - 1f, camera.MinOrthoSize + 1f);
        Assert.Equal(camera.MaxOrthoSize, Pinch(input, 10000f));
        float zoom = Pinch(input, -300f);
        Assert.InRange(zoom, camera.MaxOrthoSize - 301f, camera.MaxOrthoSize - 299f);
        GameStateManager.OnApplicationWillResignActive(string.Empty);
        Assert.Equal(zoom.ToString(), Preferences.Instance.Get(Preferences.ePreferences.cameraZoom));

        // The next start's intro zooms in from the widest view to the kept zoom.
        UnityEngine.Object.Destroy(camera.gameObject);
        camera = new GameObject("Main Camera", typeof(Camera), typeof(DRCamera)).GetComponent<DRCamera>();
        camera.Init();
        unset = camera.TargetOrthoSize;
        Harness.RunUntil(() => camera.TargetOrthoSize != unset);
        Assert.InRange(camera.cacheCamera.orthographicSize, zoom - 1f, zoom + 1f);
    }

    /// <summary>A two-finger pinch as InputManager hands it to the camera mode, then its frames.</summary>
    static float Pinch(InputManager input, float delta)
    {
        input.modeCamera.OnZoom(delta, new InputManager.MyTouch[2]);
        for (int i = 0; i < 100; i++)
        {
            input.GameStateUpdate(0.1f);
        }
        return input.drCamera.cacheCamera.orthographicSize;
    }

    [Fact]
    public void J63_LocalNotificationsForImmunityAndComingBackMaintenanceInGameOnly()
    {
        World world = ArmyJobs.Home();
        // As the tutorial's end gives it: three days of freshman immunity.
        Assert.True(PlayerDtoHelper.SetImmunitySpell(Me.Dto, eSpellId.SPB_BASE_THREE_DAY_FRESHMAN_IMMUNITY, 1, world.Clock.Ticks, GameData.Instance.data));
        Player.Instance.HandleMaintenance(world.Clock.Ticks + TimeSpan.FromHours(1).Ticks);

        Notifier.Update();
        var scheduled = EtceteraTwoBinding.StandInScheduled;
        Assert.Equal(3, scheduled.Count);
        int threeDays = 3 * 24 * 3600;
        Assert.InRange(scheduled[0].secondsFromNow, threeDays - 300 - 2, threeDays - 300);
        Assert.InRange(scheduled[1].secondsFromNow, threeDays - 2, threeDays);
        Assert.Equal(eLocalizationId.MSG_GEN_LOCAL_NOTIFICATION_IMMUNITY_DISAPPEARS.ToString(), scheduled[1].text);
        Assert.InRange(scheduled[2].secondsFromNow, 24 * 3600 - 2, 24 * 3600);
        Assert.Equal(eLocalizationId.MSG_GEN_COME_BACK_NOTIFICATION.ToString(), scheduled[2].text);

        // Nothing changed since: the schedule is kept as it is.
        Notifier.Update();
        Assert.Equal(3, scheduled.Count);
    }

    [Fact]
    public void J66_RaidLeavesDestroyedBuildingsOnceAndSpectresUntilCollected()
    {
        GetPlayerResponseDto defender = Harness.Home();
        string device = StandIn.PersistentDataPath;

        Harness.Home();
        Assert.Equal(OperationStatus.Ok, Account.Call<FindOpponentResponseDto>(cb => Connection.Instance.Server.FindOpponent(cb, null, defender.PlayerId)).Status);
        var raid = new EndBattle
        {
            OpponentId = defender.PlayerId,
            NumStars = 1,
            PerDestroyed = 50,
            DamagedBuildings = new List<DamagedBuildingInfoDto> { new DamagedBuildingInfoDto { Id = "2", Health = 0 } },
            DestroyedCharacters = new List<SpectreInfoDto> { new SpectreInfoDto { characterGridX = 5, characterGridZ = 6 } }
        };
        Assert.Equal(OperationStatus.Ok, Account.Call<EndBattleResponseDto>(cb => Connection.Instance.Server.EndBattle(raid, cb, null)).Status);

        // The defender comes back: the login hands both to the player's state, which World.Load
        // reads (ApplyDamagedBuildingState, CreateSpectreBuildings).
        StandIn.PersistentDataPath = device;
        Harness.Home(keepDevice: true);
        PlayerDto mine = Player.Instance.MapState.Dto;
        Assert.Equal(new List<string> { "2" }, mine.DestroyedBuildingIds);
        Assert.Equal(6, Assert.Single(mine.SpectreBuildingsInfo).characterGridZ);

        GetPlayerResponseDto again = Account.Call<GetPlayerResponseDto>(cb => Connection.Instance.Server.GetPlayer(null, cb));
        Assert.Empty(again.DestroyedBuildingIds);
        Assert.Single(again.SpectreBuildingsInfo);
    }
}
