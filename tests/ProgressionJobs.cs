/*
 * Tests the player's progression rules against the local server: each test boots a home world,
 * drives the rules or a panel's handlers on the player's DTOs, then flushes the queued commands
 * and reloads the player to compare the server's copy with the local one. Me is read through
 * Player.Instance on each access, because the player's states can be replaced, as LoadScene's wait
 * relies on. Send queues one command and blocks until the server has acknowledged it. Mission and
 * IsComplete look up mission definitions and evaluate them against the current player, summary and
 * world DTOs, without a server round trip. LoadScene drives a load state up to the point where it
 * has set up the requested map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TelreVo;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;
using Xunit;

/// <summary>
/// Missions, achievements, login reward, titles, tutorial, help, camera,
/// notifications and what a raid leaves behind. The panels are scene content: each job runs its
/// rules on the player's DTOs, sends what the panel sends and reads the server's answer.
/// </summary>
public class ProgressionJobs
{
    /// <summary>
    /// UserState can be replaced during a load, so it is read here on each access rather than
    /// stored.
    /// </summary>
    static PlayerState Me { get { return Player.Instance.UserState; } }

    /// <summary>
    /// The command is queued with the given tick stamp, then flushed. The call returns only after
    /// the server has acknowledged everything queued, including commands the game queued earlier.
    /// </summary>
    static void Send(World world, CommandDto command, long ticks)
    {
        world.QueueCommand(command, ticks);
        Harness.Flush();
    }

    /// <summary>
    /// The enum's integer value is used as the row index in the mission table.
    /// </summary>
    static PlayerMissionItem Mission(PlayerMissionBaseId id)
    {
        return GameData.Instance.data.PlayerMissionData.data[(int)id];
    }

    /// <summary>
    /// Completion is evaluated locally from the player's DTO and summary, the world's DTO and the
    /// progression tables, so world.Dto must already hold the entities the mission counts.
    /// </summary>
    static bool IsComplete(PlayerMissionItem item, World world)
    {
        return MissionHelper.IsComplete(item, Me.Dto, Me.Summary, world.Dto, GameData.Instance.data.ProgressionData);
    }

    [Fact]
    public void MissionCompletesIsRewardedAndClaimedOnTheServer()
    {
        World world = ArmyJobs.Home();
        UIMain main = Scene.Home();
        StandIn.RunFrame();
        PlayerMissionItem item = Mission(PlayerMissionBaseId.PMB_TRAIN_START_CHAR_ANY);
        // A fresh home has trained nothing yet, so a later true result can come only from the
        // training call below.
        Assert.False(IsComplete(item, world));

        // The HUD's button opens the list of every mission the code counts; the GUI input refreshes it.
        main.OnMissionClick(null);
        // The list is opened, refreshed once by a one-second GUI update and closed again, so
        // main.mission has been set up before CharTrainStart is called on it further down.
        InputManager.Instance.modeGUI.OnUpdate(1f);
        main.mission.Close();

        BuildingEntity.Data shed = ArmyJobs.Building(eEntityAssetId.BBS_TRAINING_SHED);
        // The shed's parameter data is created from its entity and bound to its data.
        // OnBuildTroops then trains one gladiator at the current tick, which is the action this
        // mission counts.
        var pd = TrainingShedParamData.Create(shed.entity);
        pd.SetData(shed);
        pd.OnBuildTroops(world.Clock.Ticks, eEntityAssetId.CBS_CHAR_T1_GLADIATOR, 1);
        Assert.True(IsComplete(item, world));

        // UIBuildTroops_Panel reports the training: the popup claims the mission, its close pays the one reward.
        int crystal = Me.Dto.Inventory.Crystal;
        // CharTrainStart returns the base id of the mission the training completes, and it must be
        // the one looked up above.
        Assert.Equal(item.baseId, main.mission.CharTrainStart(eEntityAssetId.CBS_CHAR_T1_GLADIATOR));
        Harness.TakeLog();
        // Closing the popup claims the mission and pays it. The log must not report a reward type
        // it cannot add.
        Scene.Click(main.missionPopup.btnClose);
        Assert.DoesNotContain("not support add reward", Harness.TakeLog());
        Assert.Equal("+5", UIStatic.Instance.splashNotify.message.GetText());
        // Exactly five crystals are added, matching the +5 splash, so the reward is paid once.
        Assert.Equal(crystal + 5, Me.Dto.Inventory.Crystal);
        // The mission reward must not be announced with the guild stream's reward message.
        Assert.DoesNotContain(GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_GUILD_STREAM_REWARD), UIStatic.Instance.logger.ToString());
        // After one claim, the available count is the total number of missions minus one, so only
        // this mission left the list.
        Assert.Equal((int)PlayerMissionBaseId.COUNT - 1, MissionHelper.AvailableMissionCount(Me.Dto.Mission));
        // The flush comes before the reload so that the server has the claim. The reloaded DTO
        // then shows the mission claimed and the same crystal total.
        Harness.Flush();
        GetPlayerResponseDto stored = Harness.Reload();
        Assert.True(stored.Mission.IsClaim(item.baseId.ToString()));
        Assert.Equal(crystal + 5, stored.Inventory.Crystal);

        // A venom spitter deck started completes its build mission.
        PlayerMissionItem deck = Mission(PlayerMissionBaseId.PMB_BUILD_START_VENOM_SPITTER_DECK);
        Assert.False(IsComplete(deck, world));
        // OnBuild returns true when the start is accepted. The mission counts the started deck
        // without waiting for it to finish.
        Assert.True(ArmyJobs.Building(eEntityAssetId.BBS_VENOM_SPITTER_DECK, 0).OnBuild(world.Clock.Ticks));
        Assert.True(IsComplete(deck, world));
    }

    [Fact]
    public void ASecondTapOnTheMissionPopupsCloseStillLetsTheNextMissionBePaid()
    {
        ArmyJobs.Home();
        UIMain main = Scene.Home();
        StandIn.RunFrame();
        UIMissionPopup popup = main.missionPopup;
        int crystal = Me.Dto.Inventory.Crystal;

        // Two missions complete together: the popup shows the first and holds the second.
        popup.Show(Mission(PlayerMissionBaseId.PMB_TRAIN_START_CHAR_ANY));
        // Both Show calls happen before any frame runs, which is how two missions completing
        // together reach the popup.
        popup.Show(Mission(PlayerMissionBaseId.PMB_BUILD_GOLD_DUST_PIT));
        // A double tap on close pays the first once.
        Scene.Click(popup.btnClose);
        Scene.Click(popup.btnClose);
        // The balance is crystal + 5, not + 10, so the second tap paid nothing more for the first
        // mission.
        Assert.Equal(crystal + 5, Me.Dto.Inventory.Crystal);

        // After the pause the second is shown, and its close pays it; after the next pause the popup closes.
        StandIn.RunFrame(2.1f);
        StandIn.RunFrame();
        Assert.True(popup.gameObject.activeSelf);
        Scene.Click(popup.btnClose);
        // The second close adds another five, crystal + 10 in all, so the double tap did not
        // swallow the next mission's payment.
        Assert.Equal(crystal + 10, Me.Dto.Inventory.Crystal);
        StandIn.RunFrame(2.1f);
        StandIn.RunFrame();
        // With no mission left to hold, the popup hides after the same pause.
        Assert.False(popup.gameObject.activeSelf);
    }

    [Fact]
    public void Missions_StartedUpgradeCompletesAndACollectCommandCarriesItsClaim()
    {
        World world = ArmyJobs.Home();
        BuildingEntity.Data shed = ArmyJobs.Building(eEntityAssetId.BBS_TRAINING_SHED);
        PlayerMissionItem upgrade = Mission(PlayerMissionBaseId.PMB_ENHANCE_START_TRAINING_SHED_LV2);
        Assert.False(IsComplete(upgrade, world));
        // Starting the upgrade is enough for the ENHANCE_START mission, without its completion.
        Assert.True(shed.OnStartUpgrade(world.Clock.Ticks));
        Assert.True(IsComplete(upgrade, world));

        // A collect mission sends no MissionCompleteCommandDto: its claim rides on the collect command.
        PlayerMissionItem collect = Mission(PlayerMissionBaseId.PMB_COLLECT_RES_GOLD_DUST_PIT);
        Assert.False(IsComplete(collect, world));
        BuildingEntity.Data pit = ArmyJobs.Building(eEntityAssetId.BBS_GOLD_DUST_PIT);
        int crystal = Me.Dto.Inventory.Crystal;
        // The claim is marked on the local DTO first. The command's MissionId then tells the
        // server which claim to apply along with the collect.
        Me.Dto.Mission.Claim(collect.baseId.ToString());
        // The command carries the pit's entity id. Send stamps it with the world's current tick
        // and waits for the acknowledgement.
        Send(world, new BuildingCollectCommandDto(pit.entity.Id) { MissionId = collect.baseId.ToString() }, world.Clock.Ticks);
        GetPlayerResponseDto stored = Harness.Reload();
        Assert.True(stored.Mission.IsClaim(collect.baseId.ToString()));
        // The server adds the mission's reward1Amount to the crystals counted before the collect.
        Assert.Equal(crystal + (int)collect.reward1Amount, stored.Inventory.Crystal);
    }

    [Fact]
    public void AchievementReachedIsClaimedWithItsCrystalsAndXP()
    {
        World world = ArmyJobs.Home();
        UIMain main = Scene.Home();
        PlayerAchievementItem item = GameData.Instance.data.PlayerAchievementData.Get(PlayerAchievementFuncId.PFN_OBSTACLE_REMOVE_LV1);
        float current, required;
        // A fresh home has removed no obstacle, so the progress starts at 0.
        Assert.True(AchievementHelper.GetProgress(Me.Dto, world.Dto, item, out current, out required));
        Assert.Equal(0f, current);

        // This records one removal of an obstacle-type structure in the progression and
        // achievement DTOs, which is what this achievement counts.
        AchievementHelper.RemoveStructureType(Me.Dto.Progression, Me.Dto.Achievement, eEntityTypeId.BTY_OBS_OBS.ToString());
        Assert.True(AchievementHelper.GetProgress(Me.Dto, world.Dto, item, out current, out required));
        Assert.True(current >= required);

        // The HUD's button opens the list; the row the panel makes for the reached achievement claims it.
        main.OnAchieveClick(null);
        UIAchievement_Panel panel = main.achievement.panel;
        // The row is built for the achievement's index in the panel's item list, found by its base
        // id.
        var row = (UIAchievement_Item)panel.CreateItem(panel._items.FindIndex(i => i.baseData.baseId == item.baseId));
        StandIn.RunFrame();
        int crystal = Me.Dto.Inventory.Crystal, xp = Me.Summary.XP;
        Scene.Click(row.btnClaim);
        Assert.Equal("+5", UIStatic.Instance.splashNotify.message.GetText());
        Assert.Equal(crystal + 5, Me.Dto.Inventory.Crystal);
        // The claim pays 5 crystals and 10 XP locally at once. The flush and reload that follow
        // check that the server kept the same amounts.
        Assert.Equal(xp + 10, Me.Summary.XP);
        Harness.Flush();
        GetPlayerResponseDto stored = Harness.Reload();
        Assert.True(stored.Achievement.IsClaim(item.id.ToString()));
        Assert.Equal(crystal + 5, stored.Inventory.Crystal);
        Assert.Equal(xp + 10, stored.Summary.XP);

        // A spell forge upgraded to its third level, the one that unlocks Tranquility, reaches PFN_SPELLFORGE_UNLOCK_ORB_LV3.
        BuildingEntity.Data forge = ArmyJobs.Building(eEntityAssetId.BBS_SPELL_FORGE, 2);
        // OnEvent is given the upgrade event's own trigger tick as both arguments, so the upgrade
        // finishes without any time passing.
        Assert.True(forge.OnStartUpgrade(world.Clock.Ticks));
        long done = forge.FindEvent().TicksTrigger;
        Assert.True(forge.OnEvent(done, done));
        item = GameData.Instance.data.PlayerAchievementData.Get(PlayerAchievementFuncId.PFN_SPELLFORGE_UNLOCK_ORB_LV3);
        Assert.True(AchievementHelper.GetProgress(Me.Dto, world.Dto, item, out current, out required));
        // After the upgrade, current reads 3, which meets the requirement.
        Assert.Equal(3f, current);
        Assert.True(current >= required);
    }

    [Fact]
    public void Achievements_NotCountedDuringTheTutorial()
    {
        ArmyJobs.Home();
        // Setting the step to UpgradeTOL puts the player back inside the tutorial.
        Me.Dto.Progression.TutorialStep = (int)eTutorialStep.UpgradeTOL;
        AchievementHelper.RemoveStructureType(Me.Dto.Progression, Me.Dto.Achievement, eEntityTypeId.BTY_OBS_OBS.ToString());
        // An empty progress string means the removal recorded nothing for
        // PAT_BUILD_REMOVE_STRUCTURE.
        Assert.True(string.IsNullOrEmpty(Me.Dto.Achievement.GetProgress(PlayerAchievementTypeId.PAT_BUILD_REMOVE_STRUCTURE.ToString())));
    }

    [Fact]
    public void DailyLoginRewardClaimedOnceADay()
    {
        World world = ArmyJobs.Home();
        UIMain main = Scene.Home();
        UILoginReward calendar = main.loginReward;
        InventoryDto inventory = Me.Dto.Inventory;
        int crystal = inventory.Crystal;

        // Entering home offers the calendar; Go stamps today's tile, whose animation sends the claim; closing adds the reward.
        main.CheckLoginBonus();
        // On the first home entry of the day, the calendar must be shown.
        Assert.True(calendar.gameObject.activeSelf);
        StandIn.RunFrame();
        Scene.Click(calendar.btnGo);
        // The claim is sent from the tile's animation, so the test waits for the reward dialog
        // rather than for a fixed number of frames.
        Harness.RunUntil(() => calendar.dialogReward.activeSelf);
        // The amount is read from the label's first space-separated word, so the check holds for
        // whatever day the counter is on.
        int shown = int.Parse(calendar.resourceReward.label.GetText().Split(' ')[0]);
        Scene.Click(calendar.btnClose);
        Assert.False(calendar.gameObject.activeSelf);
        // Only closing adds the reward: the balance becomes crystal plus the shown amount.
        Assert.Equal(crystal + shown, inventory.Crystal);

        // Back on the home state later that day (e.g. after the shop's BlockInputGameState) it is not offered again.
        main.CheckLoginBonus();
        Assert.False(calendar.gameObject.activeSelf);
        // A direct second claim is refused by the server, so the once-a-day rule is kept there too
        // and not only by the calendar.
        Assert.False(Account.Call<ClaimLoginRewardResponseDto>(cb => Connection.Instance.Server.ClaimLoginReward(new ClaimLoginReward(), cb)).IsOk);
        InventoryDto stored = Harness.Reload().Inventory;
        Assert.Equal(inventory.Crystal, stored.Crystal);
        Assert.Equal(inventory.LoginRewardCounter, stored.LoginRewardCounter);
        // The server's inventory matches the local one, and its last-request ticks no longer allow
        // an increase at the world's current tick.
        Assert.False(InventoryHelper.CanIncreaseLoginCounter(world.Clock.Ticks, stored.LoginRewardLastRequestTicks));
    }

    [Fact]
    public void LoginCounter_TurnsAt3PmUtcAndWrapsAfterTheLastDay()
    {
        Harness.Home();
        long claimed = new DateTime(2030, 1, 1, 14, 59, 0, DateTimeKind.Utc).Ticks;
        // A claim one minute before 15:00 UTC can be followed by another two minutes later, once
        // the boundary has passed.
        Assert.True(InventoryHelper.CanIncreaseLoginCounter(new DateTime(2030, 1, 1, 15, 1, 0, DateTimeKind.Utc).Ticks, claimed));
        claimed = new DateTime(2030, 1, 1, 15, 1, 0, DateTimeKind.Utc).Ticks;
        // A claim just after 15:00 blocks any new claim until 15:00 the next day: 14:59 that day
        // is refused, one second past 15:00 is allowed.
        Assert.False(InventoryHelper.CanIncreaseLoginCounter(new DateTime(2030, 1, 2, 14, 59, 0, DateTimeKind.Utc).Ticks, claimed));
        Assert.True(InventoryHelper.CanIncreaseLoginCounter(new DateTime(2030, 1, 2, 15, 0, 1, DateTimeKind.Utc).Ticks, claimed));
        Assert.Equal(8, InventoryHelper.IncreaseLoginCounter(7, GameData.Instance.data.LoginReward));
        // The counter steps by one, from 7 to 8, and wraps from 15 back to 1.
        Assert.Equal(1, InventoryHelper.IncreaseLoginCounter(15, GameData.Instance.data.LoginReward));
    }

    [Fact]
    public void TitleUnlockedByAnUpgradeIsChosenAndKeptByTheServer()
    {
        World world = ArmyJobs.Home();
        // A positive return means that upgrading the tree of life unlocked a title.
        Assert.True(PlayerDtoHelper.UnlockTitleOnUpgrade(eEntityTypeId.BTY_ARM_TREEOFLIFE, Me.Dto, GameData.Instance.data) > 0);
        string title = ePlayerTitleId.TBS_PLAYERRATING_GRUNT.ToString();
        Assert.True(PlayerDtoHelper.IsTitleUnlocked(title, Me.Dto));

        // UIPlayerTitle_Item.OnClicked.
        Send(world, new SetPlayerTitleCommandDto { TitleName = title }, world.Clock.Ticks);
        // The local summary is set to match what the server now holds.
        Me.Summary.Title = title;
        Assert.Equal(title, Harness.Reload().Summary.Title);
    }

    [Fact]
    public void Titles_UnlockOnceOnlyByTheirRequirementAndNeverForRankings()
    {
        ArmyJobs.Home();
        GameDataCommon data = GameData.Instance.data;
        // A general resource building carries no title, so the call returns 0.
        Assert.Equal(0, PlayerDtoHelper.UnlockTitleOnUpgrade(eEntityTypeId.BTY_RES_GENERAL, Me.Dto, data));
        // The tree of life level 9 title stays locked while its requirement is unmet.
        Assert.False(PlayerDtoHelper.UnlockTitle(ePlayerTitleId.TBS_TREELIFELV_9.ToString(), Me.Dto, data));
        Assert.True(PlayerDtoHelper.UnlockTitle(ePlayerTitleId.TBS_DEFAULT_TITLE.ToString(), Me.Dto, data));
        // The default title unlocks the first time, and a second call returns false, so no title
        // is added twice.
        Assert.False(PlayerDtoHelper.UnlockTitle(ePlayerTitleId.TBS_DEFAULT_TITLE.ToString(), Me.Dto, data));
        Me.Summary.Rating = 0;
        // Even with the rating set to 0, the global-rank title is refused by UnlockTitle.
        Assert.False(PlayerDtoHelper.UnlockTitle(ePlayerTitleId.TBS_GLOBALRNK_ALL_1.ToString(), Me.Dto, data));
    }

    [Fact]
    public void TutorialFromItsFirstStepSkipsABuiltHurlerAndNamesThePlayer()
    {
        // A new account starts at the tutorial's first step, its campaign maps holding their tables' loot.
        GetPlayerResponseDto first = Harness.Home();
        // A new account reports BuildRockHurler as its step. The first loot slot holds the first
        // campaign map's normal-mode gold dust from the progression table.
        Assert.Equal((int)eTutorialStep.BuildRockHurler, first.ProgressionDto.TutorialStep);
        Assert.Equal(GameData.Instance.data.ProgressionData.GetFunc(eMapId.LBS_NPC_PVE_001, eMapModeId.LMT_NORMAL).GoldDust, first.ProgressionDto.Loot[0].GoldDust[0]);

        // SpeedupRockHurler: the hurler the first step built already stands (idle), so the step ends at once.
        World world = Harness.HomeWorld(eTutorialStep.SpeedupRockHurler);
        // The hurler is added by hand, idle, both to the world's DTO and to its Buildings list, so
        // the step finds it already built.
        var dto = new WorldEntityDto { Id = "5", AssetId = "BBS_ROCK_HURLER", AssetType = "BTY_DEF_GENERAL", Level = 1, GridX = 21, GridZ = 15, State = WorldEntityState.Idle, Param = new Dictionary<string, string>() };
        world.Dto.Entities.Add(dto);
        BuildingEntity hurler = new GameObject("BBS_ROCK_HURLER").AddComponent<BuildingEntity>();
        hurler.assetId = eEntityAssetId.BBS_ROCK_HURLER; // as its prefab has it
        hurler.OnReplicate(dto);
        world.Buildings.Add(hurler);
        TutorialController tutorial = Scene.Tutorial();
        tutorial.Initialize();
        // Each poll reloads the player from the server, so the loop ends only once the server
        // itself has advanced to EnemyThreatIncoming.
        Harness.RunUntil(() => Harness.Reload().ProgressionDto.TutorialStep == (int)eTutorialStep.EnemyThreatIncoming);

        // SetName: a tap past the greeting opens the name dialog; its Done button checks the name.
        Harness.HomeWorld(eTutorialStep.SetName);
        tutorial = Scene.Tutorial();
        tutorial.Initialize();
        Scene.Click(tutorial.Darkfield);
        Assert.True(tutorial.RequestNameDialog.activeSelf);
        // The names are the empty string, one character over the maximum length, and a name the
        // check rejects. None of them may reach the confirm dialog.
        foreach (string refused in new[] { string.Empty, new string('a', (int)GameDefinitions.DEF_GENERAL_MAX_PLAYER_NAME_MESSAGE_LENGTH + 1), "BigShitHead" })
        {
            tutorial.RequestGroup.label.SetText(refused);
            Scene.Click(tutorial.RequestNameDoneBtn);
            Assert.False(tutorial.ConfirmNameDialog.activeSelf);
        }
        string refusals = UIStatic.Instance.logger.ToString();
        Assert.Contains(GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_NAME_TOO_SHORT), refusals);
        Assert.Contains(GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_INVALID_NAME), refusals);
        tutorial.RequestGroup.label.SetText("player_407");
        Scene.Click(tutorial.RequestNameDoneBtn);
        Assert.True(tutorial.ConfirmNameDialog.activeSelf);
        // Sending flushes the SetName command with the chosen name. Once the command is synced,
        // the server holds the name and the next step, UpgradeTOL.
        Scene.Click(tutorial.ConfirmNameSendBtn);
        Harness.RunUntil(() => World.Instance.IsCommandSynced());
        GetPlayerResponseDto stored = Harness.Reload();
        Assert.Equal("player_407", stored.Summary.Name);
        Assert.Equal((int)eTutorialStep.UpgradeTOL, stored.ProgressionDto.TutorialStep);
    }

    /// <summary>Runs a load state until it has set up the map it asked the scene for, as BattleJobs does.</summary>
    static void LoadScene(Action push, string scene)
    {
        // Both states are remembered so that the wait below ends once the load state replaces
        // either of them.
        PlayerState map = Player.Instance.MapState, user = Player.Instance.UserState;
        Harness.TakeLog();
        push();
        Harness.RunUntil(() => GameStateManager.Instance.async != null);
        // The log must show an additive load of the requested scene, which proves that push asked
        // for the right one.
        Assert.Contains("[Application] LoadLevelAdditiveAsync " + scene, Harness.TakeLog());
        // Scene.Load supplies the scene's world so the load state can go on to set up the map.
        Scene.Load();
        Harness.RunUntil(() => Player.Instance.MapState != map || Player.Instance.UserState != user);
        // Clearing async lets the next wait on it see a new request rather than this one.
        GameStateManager.Instance.async = null;
    }

    [Fact]
    public void TutorialRaids_LoadTheirMapsAndTheAttackSelectionOpensAfterTheTutorial()
    {
        // AttackPVE01: Fefalas speaks, then her sorcerers need the scene's entity factory and prefabs (scene
        // content); the raid button they lead to starts the raid with BeginRaid.
        Harness.HomeWorld(eTutorialStep.AttackPVE01);
        TutorialController tutorial = Scene.Tutorial();
        tutorial.Initialize();
        Assert.True(tutorial.BubbleLeft.gameObject.activeSelf);
        object step = typeof(TutorialController).GetField("currentStep", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tutorial);
        // currentStep is a private field and BeginRaid a private method, so both are reached by
        // reflection. BeginRaid receives a single null argument.
        LoadScene(() => step.GetType().GetMethod("BeginRaid", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(step, new object[] { null }), "Battle");
        Assert.Equal("LBS_NPC_PVE_001", Player.Instance.MapState.Dto.Id);
        // After the load, the player holds five gladiators for the first tutorial raid.
        Assert.Equal(5, Player.Instance.UserState.GetTroopCount(eEntityAssetId.CBS_CHAR_T1_GLADIATOR));

        // The fight is scene content: its result, won, goes to the server, and the player comes home.
        var result = new BattleResult(World.Instance.Clock.Ticks, 0, 0, 0, eMapId.LBS_NPC_PVE_001, eMapModeId.LMT_NORMAL) { Stars = 3 };
        result.OnBattleEnd(true);
        // A won, three-star result for the first map is built by hand and packed with an empty
        // byte array.
        EndBattle battle = PvEResultGameState.CreateEndBattle(new byte[0], result);
        Assert.Equal(OperationStatus.Success, Account.Call<EndBattleResponseDto>(done => Connection.Instance.Server.EndBattle(battle, done, null)).Status);
        LoadScene(() => GameStateManager.Instance.LoadPvETransition("Main", true, eMapId.LBS_NULL, eMapModeId.NULL), "Main");
        // Back on Main, the tutorial's commands are sent up to AttackPVE02, and each entity is
        // kept again, as HomeWorld does after a boot.
        Harness.Tutorial(eTutorialStep.AttackPVE02);
        foreach (WorldEntityDto entity in World.Instance.Dto.Entities)
        {
            Harness.Keep(entity);
        }

        // AttackPVE02: the attack button opens the attack selection on the second map, whose attack
        // button starts the raid with the Ranger Queen at level 20.
        tutorial = Scene.Tutorial();
        tutorial.Initialize();
        Scene.Click(tutorial.Darkfield);
        Scene.Click(UIMain.Instance.btnAttack);
        UIAttackSelection selection = GUIController.Instance.AttackSelection.GetComponent<UIAttackSelection>();
        StandIn.RunFrame(); // the selection starts once shown
        UIButtonPVEMapNode node = selection.GetMapNode(eMapId.LBS_NPC_PVE_002);
        // The tutorial arrow moving onto the second map's cave or pit marks the selection as ready
        // for the click.
        Harness.RunUntil(() => TutorialController.Instance.Arrow.transform.parent == node.Cave.transform || TutorialController.Instance.Arrow.transform.parent == node.Pit.transform);
        Scene.Click(node);
        // Clicking the node raises the Ranger Queen to level 20 before the raid starts.
        Assert.Equal(20, Player.Instance.UserState.Dto.Inventory.Heroes.Single(h => h.Id == "CBS_CHAR_HERO_RANGER_QUEEN").Level);
        LoadScene(() => Scene.Click(node.AttackButton), "Battle");
        Assert.Equal("LBS_NPC_PVE_002", Player.Instance.MapState.Dto.Id);
        // Loading the second raid takes the tutorial to TeachDeploymentFinal.
        Assert.Equal((int)eTutorialStep.TeachDeploymentFinal, Player.Instance.UserState.GetTutorialProgression());

        // Home again with the tutorial finished, the attack selection opens on the stars the first raid left.
        LoadScene(() => GameStateManager.Instance.LoadPvETransition("Main", true, eMapId.LBS_NULL, eMapModeId.NULL), "Main");
        Harness.Tutorial(eTutorialStep.Complete);
        // With the tutorial finished, the server's player is taken again and its entities kept
        // before the selection is opened.
        Player.Instance.InitializeFromServerLocal(Account.Call<GetPlayerResponseDto>(done => Connection.Instance.Server.GetPlayer(null, done)));
        foreach (WorldEntityDto entity in World.Instance.Dto.Entities)
        {
            Harness.Keep(entity);
        }
        Scene.Tutorial();
        Scene.Click(UIMain.Instance.btnAttack);
        selection = GUIController.Instance.AttackSelection.GetComponent<UIAttackSelection>();
        // The label must reach 3 / 150, the three stars the first raid left.
        Harness.RunUntil(() => selection.progress.GetText() == "3 / 150");
        Assert.Equal(eMapModeId.LMT_NORMAL, UIAttackSelection.MapMode);

        // Heroic: its warning names the last campaign map, not cleared yet.
        Scene.Click(selection.btnHeroic);
        Assert.Equal(eMapModeId.LMT_HEROIC, UIAttackSelection.MapMode);
        Assert.Contains(GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_CAMPAIGN_CLEAR_LAST_NODE_SWITCH_MODE), UIStatic.Instance.logger.ToString());
    }

    [Fact]
    public void HelpListsTheQuestionsAndARowOpensItsAnswer()
    {
        Harness.HomeWorld();
        UIMain ui = Scene.Home();
        ui.OnSettingClick(null);
        ui.setting.OnHelpClicked(ui.setting.helpBtn);
        // Opening help from the settings hides the settings window.
        Assert.False(ui.setting.gameObject.activeSelf);
        UIHelp_Item row = null;
        Harness.RunUntil(() =>
        {
            // Each poll runs a 0.1-second game-state update before looking for the first help row.
            InputManager.Instance.GameStateUpdate(0.1f);
            return (row = ui.help.panel.GetComponentsInChildren<UIHelp_Item>().FirstOrDefault()) != null;
        });
        TelreVo.Ninja.GameData.Localization texts = GameData.Instance.data.Localization;
        HelpFAQ faq = GameData.Instance.data.HelpData.Get(0);
        // The first FAQ entry is numbered from 1 and shows its localized question.
        Assert.Equal("1. " + texts.Get(faq.question), row.questionText.GetText());

        row.OnClicked(row);
        Assert.False(ui.help.gameObject.activeSelf);
        // Clicking a row hides the list and fills the popup with the entry's localized description
        // and picture caption.
        Assert.Equal(texts.Get(faq.desc), ui.helpPopup.descText.GetText());
        Assert.Equal(texts.Get(faq.pictureDesc), ui.helpPopup.picDescText.GetText());
    }

    [Fact]
    public void PinchZoomStaysWithinTheCamerasLimitsAndIsKeptForTheNextStart()
    {
        Harness.HomeWorld();
        Scene.Home();
        InputManager input = InputManager.Instance;
        DRCamera camera = input.drCamera;
        float unset = camera.TargetOrthoSize;
        // The wait lasts until the camera has set its target size, so the pinches start from a
        // settled camera.
        Harness.RunUntil(() => camera.TargetOrthoSize != unset);

        // A huge inward pinch clamps to the minimum, within one unit. A huge outward pinch clamps
        // exactly to the maximum.
        Assert.InRange(Pinch(input, -10000f), camera.MinOrthoSize - 1f, camera.MinOrthoSize + 1f);
        Assert.Equal(camera.MaxOrthoSize, Pinch(input, 10000f));
        float zoom = Pinch(input, -300f);
        // Starting from the maximum, a -300 pinch lands 300 below it, within one unit either way.
        Assert.InRange(zoom, camera.MaxOrthoSize - 301f, camera.MaxOrthoSize - 299f);
        GameStateManager.OnApplicationWillResignActive(string.Empty);
        // Resigning active saves the zoom to preferences in its string form.
        Assert.Equal(zoom.ToString(), Preferences.Instance.Get(Preferences.ePreferences.cameraZoom));

        // The next start's intro zooms in from the widest view to the kept zoom.
        UnityEngine.Object.Destroy(camera.gameObject);
        // A new camera is built from scratch, and Init starts its intro. Once the target changes,
        // the shown size must be within one unit of the saved zoom.
        camera = new GameObject("Main Camera", typeof(Camera), typeof(DRCamera)).GetComponent<DRCamera>();
        camera.Init();
        unset = camera.TargetOrthoSize;
        Harness.RunUntil(() => camera.TargetOrthoSize != unset);
        Assert.InRange(camera.cacheCamera.orthographicSize, zoom - 1f, zoom + 1f);
    }

    /// <summary>A two-finger pinch as InputManager hands it to the camera mode, then its frames.</summary>
    static float Pinch(InputManager input, float delta)
    {
        // OnZoom receives the delta together with a two-element touch array.
        input.modeCamera.OnZoom(delta, new InputManager.MyTouch[2]);
        // 100 updates of 0.1 s give the camera ten seconds to settle before its size is read.
        for (int i = 0; i < 100; i++)
        {
            input.GameStateUpdate(0.1f);
        }
        return input.drCamera.cacheCamera.orthographicSize;
    }

    [Fact]
    public void LocalNotificationsForImmunityAndComingBackMaintenanceInGameOnly()
    {
        World world = ArmyJobs.Home();
        // The tutorial's end gave three days of freshman immunity.
        Player.Instance.HandleMaintenance(world.Clock.Ticks + TimeSpan.FromHours(1).Ticks);

        Notifier.Update();
        var scheduled = EtceteraTwoBinding.StandInScheduled;
        Assert.Equal(3, scheduled.Count);
        int threeDays = 3 * 24 * 3600;
        // The three notifications fire 300 s before the immunity ends, when it ends, and a day
        // later as a come-back reminder. Each range allows two seconds for time already passed.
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
    public void RaidLeavesDestroyedBuildingsOnceAndSpectresUntilCollected()
    {
        Harness.HomeWorld();
        GetPlayerResponseDto defender = Harness.LastPlayer;
        string device = StandIn.PersistentDataPath;
        // The defender's answer and device path are kept for its later login. DropShield is called
        // before the raid.
        Account.Engine.DropShield();

        // This boots on a new device, which plays the attacker.
        Harness.Home();
        Assert.Equal(OperationStatus.Ok, Account.Call<FindOpponentResponseDto>(cb => Connection.Instance.Server.FindOpponent(cb, null, defender.PlayerId)).Status);
        // The raid leaves the building with id "2" at zero health and one spectre at grid 5,6,
        // with one star and 50 percent destroyed.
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
        World world = Harness.HomeWorld(keepDevice: true);
        Scene.Home();
        PlayerDto mine = Player.Instance.MapState.Dto;
        Assert.Equal(new List<string> { "2" }, mine.DestroyedBuildingIds);
        Assert.Equal(6, Assert.Single(mine.SpectreBuildingsInfo).characterGridZ);
        BuildingEntity nest = Scene.Building<BuildingEntity>(WorldDtoHelper.Find(world.Dto, eEntityAssetId.BBS_FAIRYS_NEST));
        // ApplyDamagedBuildingState is private, so it is run by reflection. Afterwards the nest
        // must be regenerating and show a timer.
        typeof(World).GetMethod("ApplyDamagedBuildingState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(world, null);
        Assert.True(nest.IsRegenerating());
        Assert.NotNull(UIStatic.Instance.GetTimer(nest));

        GetPlayerResponseDto again = Account.Call<GetPlayerResponseDto>(cb => Connection.Instance.Server.GetPlayer(null, cb));
        // A second GetPlayer returns no destroyed buildings but still the spectre: destroyed
        // buildings are handed over once, spectres until they are collected.
        Assert.Empty(again.DestroyedBuildingIds);
        Assert.Single(again.SpectreBuildingsInfo);
    }
}
