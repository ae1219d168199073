using System;
using System.Collections.Generic;
using System.Linq;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Net;
using UnityEngine;
using Xunit;

/// <summary>
/// Battles, replays and visits. The load states run against the server stand-in up
/// to the scene they ask for; the fight is scene content, so its result is built by the result
/// states' own CreateEndBattle.
/// </summary>
public class BattleJobs
{
    static string MyId { get { return Player.Instance.UserState.Dto.Id; } }

    /// <summary>
    /// The Loader scene's loading screen (engine content): the object tagged "Loader" whose status
    /// line the PvP load state writes to. Kept across loads like a scene the state destroys itself.
    /// </summary>
    static UILoadingScreenMinor LoadingScreen()
    {
        var loader = new GameObject("Loader") { tag = "Loader" };
        UnityEngine.Object.DontDestroyOnLoad(loader);
        var screen = loader.AddComponent<UILoadingScreenMinor>();
        screen.enabled = false; // nothing to animate here
        screen.status = new GameObject("Status").AddComponent<TextMesh>();
        screen.status.transform.parent = loader.transform;
        return screen;
    }

    /// <summary>
    /// Pushes a load state and runs it until it asks for <paramref name="scene"/>. With
    /// <paramref name="players"/>, the scene's World and camera (Scene.Load, without buildings) appear and the
    /// state runs until it has set up the player it loaded; building that world needs the scene's
    /// prefabs, so the load is ended there, as the state ends it.
    /// </summary>
    static void Load(Action push, string scene, bool players = true)
    {
        PlayerState map = Player.Instance.MapState, user = Player.Instance.UserState;
        Harness.TakeLog();
        push();
        Harness.RunUntil(() => GameStateManager.Instance.async != null);
        Assert.Contains("[Application] LoadLevelAdditiveAsync " + scene, Harness.TakeLog());
        if (players)
        {
            Scene.Load();
            Harness.RunUntil(() => Player.Instance.MapState != map || Player.Instance.UserState != user);
        }
        GameStateManager.Instance.async = null;
    }

    static void FindMatch(string opponentId = "")
    {
        GameStateManager.Instance.LoadPvPTransition("Battle",
            new BattleGameState(null, false, eMapId.LBS_NULL, eMapModeId.LMT_NULL, 0, 0, -1), false, opponentId);
    }

    static GetPlayerResponseDto GetPlayer()
    {
        return Account.Call<GetPlayerResponseDto>(done => Connection.Instance.Server.GetPlayer(null, done));
    }

    static EndBattleResponseDto Send(EndBattle battle)
    {
        return Account.Call<EndBattleResponseDto>(done => Connection.Instance.Server.EndBattle(battle, done, null));
    }

    /// <summary>
    /// A won PvE battle as the load and result states run it: the map loaded in its mode, a one-star result
    /// that destroyed <paramref name="building"/> sent, the map's reward pack added on the client
    /// (PvEResultGameState), then home through GetPlayer. Returns the player as the client had it before.
    /// </summary>
    static PlayerDto Win(eMapId mapId, string building)
    {
        Load(() => GameStateManager.Instance.LoadPvETransition("Battle", false, mapId, eMapModeId.LMT_NORMAL), "Battle");
        var result = new BattleResult(World.Instance.Clock.Ticks, Player.Instance.MapState.Dto.Inventory.GoldDust, 0, 0, mapId, eMapModeId.LMT_NORMAL) { Stars = 1 };
        result.DamagedBuildings.Add(new DamagedBuildingInfoDto { Id = building, Health = 300, HealthRemain = 0 });
        result.OnBattleEnd(true);
        Assert.Equal(OperationStatus.Success, Send(PvEResultGameState.CreateEndBattle(new byte[0], result)).Status);
        PlayerDto played = Player.Instance.UserState.Dto;
        PlayerDtoHelper.AddRewardPack(played, played.Inventory, mapId, eMapModeId.LMT_NORMAL, result.Stars, GameData.Instance.data);
        Load(() => GameStateManager.Instance.LoadPvETransition("Main", true, eMapId.LBS_NULL, eMapModeId.NULL), "Main");
        return played;
    }

    [Fact]
    public void PvEAttackLoadsTheMapWithItsProgressionLootAndTheResultOpensTheNextModes()
    {
        Harness.HomeWorld();
        ProgressionData data = GameData.Instance.data.ProgressionData;
        // Every node's map as LoadOpponent reads it, each building with its table row.
        foreach (var node in data.Nodes)
        {
            var template = Resources.Load("Maps/" + node.TemplateId, typeof(TextAsset)) as TextAsset;
            Assert.True(template != null, node.TemplateId);
            foreach (var entity in JsonFx.Json.JsonReader.Deserialize<PlayerDto>(template.text).World.Entities)
            {
                Assert.NotNull(GameData.Instance.data.BuildingFunctionData.Get((eEntityAssetId)Enum.Parse(typeof(eEntityAssetId), entity.AssetId), entity.Level));
            }
        }
        ProgressionDto progression = Player.Instance.UserState.Dto.Progression;
        Assert.False(ProgressionDtoHelper.HasDailyMap(Player.Instance.UserState.Dto, data, eMapModeId.LMT_NORMAL));
        // What LBS_NPC_PVE_001 holds in NORMAL, as the server gave it (its table's loot).
        int gold = Player.Instance.UserState.Dto.Inventory.GoldDust, loot = progression.Loot[0].GoldDust[0];
        Assert.Equal(data.GetFunc(eMapId.LBS_NPC_PVE_001, eMapModeId.LMT_NORMAL).GoldDust, loot);
        Assert.False(ProgressionDtoHelper.IsAvailable(eMapId.LBS_NPC_PVE_001, eMapModeId.LMT_HEROIC, progression, data));

        Load(() => GameStateManager.Instance.LoadPvETransition("Battle", false, eMapId.LBS_NPC_PVE_001, eMapModeId.LMT_NORMAL), "Battle");
        PlayerDto map = Player.Instance.MapState.Dto;
        Assert.Equal("LBS_NPC_PVE_001", map.Id);
        Assert.Equal(8, map.World.Entities.Count); // Resources/Maps/NPC_PVE_001
        Assert.Equal(loot, map.Inventory.GoldDust);
        Assert.Equal(World.eMode.PVE, World.Instance.mode);

        var result = new BattleResult(World.Instance.Clock.Ticks, loot, 0, 0, eMapId.LBS_NPC_PVE_001, eMapModeId.LMT_NORMAL)
        {
            Stars = 1,
            StolenGoldDust = 299.5f
        };
        result.DamagedBuildings.Add(new DamagedBuildingInfoDto { Id = "3", Health = 300, HealthRemain = 0 });
        result.OnBattleEnd(true);
        Assert.Equal(OperationStatus.Success, Send(PvEResultGameState.CreateEndBattle(new byte[0], result)).Status);
        // PvEResultGameState adds the map's reward pack on the client, rolled with the player's seed, which moves on.
        PlayerDto played = Player.Instance.UserState.Dto;
        PlayerDtoHelper.AddRewardPack(played, played.Inventory, eMapId.LBS_NPC_PVE_001, eMapModeId.LMT_NORMAL, result.Stars, GameData.Instance.data);

        // PvEResultGameState, once the server and the player agree: home again, through GetPlayer. The map
        // keeps its stars, the loot left and the storage destroyed.
        Load(() => GameStateManager.Instance.LoadPvETransition("Main", true, eMapId.LBS_NULL, eMapModeId.NULL), "Main");
        PlayerDto home = Player.Instance.UserState.Dto;
        Assert.Equal(World.eMode.normalonline, World.Instance.mode);
        Assert.Equal(gold + 300, home.Inventory.GoldDust);
        Assert.Equal(new[] { 1, -1, -1 }, home.Progression.Loot[0].StarCount);
        Assert.True(ProgressionDtoHelper.IsAvailable(eMapId.LBS_NPC_PVE_001, eMapModeId.LMT_HEROIC, home.Progression, data));
        Assert.True(ProgressionDtoHelper.IsAvailable(eMapId.LBS_NPC_PVE_002, eMapModeId.LMT_NORMAL, home.Progression, data));

        // The next attack on the map offers what is left, without the storage destroyed before.
        Load(() => GameStateManager.Instance.LoadPvETransition("Battle", false, eMapId.LBS_NPC_PVE_001, eMapModeId.LMT_NORMAL), "Battle");
        Assert.Equal(loot - 300, Player.Instance.MapState.Dto.Inventory.GoldDust);
        Assert.Equal(new[] { "3" }, Player.Instance.MapState.Dto.DestroyedBuildingIds);

        // The server added the same reward pack with the same seed, and keeps the seed it moved on to.
        Assert.Equal(played.RandomSeed, home.RandomSeed);
        Assert.Equal(played.Inventory.Crystal, home.Inventory.Crystal);
        Assert.Equal(played.Inventory.Relics, home.Inventory.Relics);

        // The campaign goes on: PVE_003 opens once PVE_002 has its star.
        Win(eMapId.LBS_NPC_PVE_002, "3");
        Load(() => GameStateManager.Instance.LoadPvETransition("Battle", false, eMapId.LBS_NPC_PVE_003, eMapModeId.LMT_NORMAL), "Battle");
        Assert.Equal("LBS_NPC_PVE_003", Player.Instance.MapState.Dto.Id);

        // The daily node, now that PVE_001 has its star: a won raid keeps nothing destroyed there, and the
        // relic its pack gives counts for the daily mission on both sides.
        eMapId daily = (eMapId)Enum.Parse(typeof(eMapId), home.Progression.NextDailyMap[0]);
        Assert.True(ProgressionDtoHelper.IsDailyMap(daily) && daily < eMapId.LBS_NPC_DAILY_PVE_MEDIUM_001); // MEDIUM waits for PVE_018
        Assert.True(ProgressionDtoHelper.HasDailyMap(home, data, eMapModeId.LMT_NORMAL));
        played = Win(daily, "3");
        home = Player.Instance.UserState.Dto;
        // Won, the day's slot is cleared: the map is offered no more until the next reset.
        Assert.True(ProgressionDtoHelper.HasClearedDaily(home, eMapModeId.LMT_NORMAL));
        Assert.False(ProgressionDtoHelper.HasDailyMap(home, data, eMapModeId.LMT_NORMAL));
        foreach (var player in new[] { played, home })
        {
            Assert.True(MissionHelper.IsComplete(GameData.Instance.data.PlayerMissionData.data[(int)PlayerMissionBaseId.PMB_PVE_DAILY_ITEM_GET_RELIC],
                player, Player.Instance.UserState.Summary, home.World, data));
        }
        Load(() => GameStateManager.Instance.LoadPvETransition("Battle", false, daily, eMapModeId.LMT_NORMAL), "Battle");
        Assert.Empty(Player.Instance.MapState.Dto.DestroyedBuildingIds);
        Assert.Equal(data.GetFunc(daily, eMapModeId.LMT_NORMAL).GoldDust, Player.Instance.MapState.Dto.Inventory.GoldDust);
    }

    [Fact]
    public void PvELootOfAResourceThatNoLootBuildingOfTheMapHoldsIsZeroPerHit()
    {
        // NPC_PVE_001's gold dust storage holds gold dust only, and the map has no essence or rainbow essence.
        Harness.HomeWorld();
        Load(() => GameStateManager.Instance.LoadPvETransition("Battle", false, eMapId.LBS_NPC_PVE_001, eMapModeId.LMT_NORMAL), "Battle");
        World world = World.Instance;
        Scene.Home(); // the battle scene's entity factory, collision map and health bars
        BuildingEntity storage = Scene.Building<BuildingEntity>(Player.Instance.MapState.Dto.World.Entities.Single(e => e.AssetId == "BBS_GOLD_DUST_STORAGE"));

        // BattleController: Initialize at the start of the fight, Deduct on every hit on a building.
        var loot = new LootCalculator();
        loot.Initialize(world.Clock.Ticks, true);
        float goldDust, essence, rEssence;
        loot.Deduct(storage, 100, out goldDust, out essence, out rEssence);
        Assert.Equal(100f * loot.AvailableGoldDust / storage.Health.Amount, goldDust);
        Assert.Equal(0f, essence);
        Assert.Equal(0f, rEssence);
    }

    [Fact]
    public void DailyMapsOfAHigherTierAreOfferedOnceTheCampaignReachesThem()
    {
        ProgressionData data = TelreVo.Server.Rules.Data.ProgressionData; // the shipped tables, as the game parses them
        ProgressionDto progression = PlayerDtoHelper.CreateDefaultProgressionDto(data);
        Func<HashSet<eMapId>> picks = () => new HashSet<eMapId>(Enumerable.Range(eMapIdEnums.PVEStartIndex, 50).Select(after =>
        {
            progression.DailyMapAppearAfter[0] = ((eMapId)after).ToString();
            eMapId daily, next;
            ProgressionDtoHelper.PickDailyMap(progression, data, eMapModeId.LMT_NORMAL, out daily, out next);
            return daily;
        }));
        Assert.All(picks(), daily => Assert.True(daily <= eMapId.LBS_NPC_DAILY_PVE_EASY_007));
        progression.Loot[eMapId.LBS_NPC_PVE_018 - eMapId.LBS_NPC_PVE_001].StarCount[0] = 1;
        progression.Loot[eMapId.LBS_NPC_PVE_036 - eMapId.LBS_NPC_PVE_001].StarCount[0] = 1;
        Assert.Contains(eMapId.LBS_NPC_DAILY_PVE_HARD_007, picks());

        // A progression stored without the slot arrays gets its slots drawn at the next roll.
        var player = new PlayerDto { Progression = progression };
        progression.NextDailyMap = progression.DailyMapAppearAfter = null;
        ProgressionDtoHelper.ResolveDailyMap(DateTime.UtcNow.Ticks, player, data);
        Assert.True(ProgressionDtoHelper.IsDailyMap((eMapId)Enum.Parse(typeof(eMapId), progression.NextDailyMap[0])));
    }

    [Fact]
    public void PvPMatchmakingFindsAnOpponentAndTheResultMovesRatingAndLoot()
    {
        // The one opponent there is has won a raid (and the XP of what it destroyed), so its rating is above the player's.
        Harness.NewServer();
        World world = Harness.HomeWorld();
        Account rival = Account.Create(), beaten = Account.Create(), hit = Account.Create();
        rival.Raid(beaten.Id, new EndBattle { NumStars = 3, XPOnDestroyed = 5 });
        rival.Raid(hit.Id, new EndBattle { NumStars = 1 });
        // Each defender is shielded by the PvP immunity its stars give, for its spell row's length.
        foreach (var shielded in new[] { (beaten, eSpellId.SPB_BASE_PVP_SECOND_IMMUNITY), (hit, eSpellId.SPB_BASE_PVP_FIRST_IMMUNITY) })
        {
            ImmunityDto immunity = Account.Call<GetPlayerResponseDto>(done => shielded.Item1.Client.GetPlayer(null, done)).Immunity;
            Assert.Equal(shielded.Item2.ToString(), Assert.Single(immunity.Spells).Id);
            long length = SpellHelper.GetImmunityDurationTicks(shielded.Item2, 1, GameData.Instance.data);
            Assert.InRange(immunity.EndTicks - TelreVo.Server.Store.Now, length - TimeSpan.TicksPerMinute, length);
        }
        // A shield bought before (UIShop_ShopPanel) is lost by attacking, as OnMatchCostCheck warns.
        var shield = Account.Call<MakePurchaseResponseDto>(done => Connection.Instance.Server.MakePurchase("SCT_IMMUNITY", "SHP_ONE_DAY_IMMUNITY", done));
        Assert.True(shield.Immunity.EndTicks > World.Instance.Clock.Ticks);
        LoadingScreen();
        PvPLoadGameState.excludedSummaryIds.Clear();
        int gold = Player.Instance.UserState.Dto.Inventory.GoldDust, cost;
        eItemTypeId pay;
        Assert.True(GameData.Instance.data.ProgressionData.GetMatchCost(WorldDtoHelper.TreeOfLifeLevel(world.Dto), out pay, out cost));
        Load(() => FindMatch(), "Battle");
        string opponent = Player.Instance.MapState.Dto.Id;
        Assert.Equal(rival.Id, opponent);
        Assert.Equal(new[] { "s_" + opponent }, PvPLoadGameState.excludedSummaryIds);
        Assert.Equal(World.eMode.PVP, World.Instance.mode);
        Assert.False(World.Instance.RevengeFlag);

        int rating = Player.Instance.UserState.Summary.Rating, rivalRating = Player.Instance.MapState.Summary.Rating;
        Assert.True(rivalRating > rating);
        var result = new BattleResult(World.Instance.Clock.Ticks, 500, 500, 0, eMapId.LBS_PLAYER_BASE_000, eMapModeId.LMT_NULL)
        {
            Stars = 2,
            StolenGoldDust = 120,
            DefenderLostGoldDust = 100
        };
        result.OnBattleEnd(false);
        Assert.True(result.RatingDelta > 0);
        EndBattle battle = PvPResultGameState.CreateEndBattle(new byte[0], result);
        Assert.Equal(OperationStatus.Success, Send(battle).Status);

        GetPlayerResponseDto home = GetPlayer();
        Assert.Equal(rating + result.RatingDelta, home.Summary.Rating);
        PlayerSummaryDto defended = Account.Call<GetPlayerResponseDto>(done => rival.Client.GetPlayer(null, done)).Summary;
        Assert.Equal(rivalRating - result.RatingDelta, defended.Rating);
        Assert.Equal(5, defended.XP);
        Assert.Equal(gold - cost + 120, home.Inventory.GoldDust);
        Assert.Equal(1, home.Summary.AttacksWon);
        Assert.Equal(0, home.Immunity.EndTicks);
    }

    [Fact]
    public void FindMatchRefusedAtTheShieldWarningKeepsTheMatchCost()
    {
        World world = Harness.HomeWorld();
        UIMain ui = Scene.Home();
        PlayerState me = Player.Instance.UserState;
        Assert.True(me.GetImmunityTicksLeft() > 0); // the freshman shield the tutorial gave
        int gold = me.Dto.Inventory.GoldDust, cost;
        eItemTypeId pay;
        Assert.True(GameData.Instance.data.ProgressionData.GetMatchCost(WorldDtoHelper.TreeOfLifeLevel(world.Dto), out pay, out cost));
        Assert.True(gold >= cost);
        me.Dto.Progression.Loot[0].StarCount[0] = 3; // the first raid of the tutorial
        me.Dto.Progression.NextDailyMap[0] = eMapId.LBS_NULL.ToString(); // today's daily map won

        // UIAttackSelection.OnFindMatch warns that attacking ends the shield; Cancel starts no search.
        Scene.Click(ui.btnAttack);
        UIAttackSelection selection = GUIController.Instance.AttackSelection.GetComponent<UIAttackSelection>();
        Harness.RunUntil(() => selection.matchCost.GetText() == cost.ToString());
        Scene.Click(selection.btnFindMatch);
        UIMessageBox warning = GUIController.Instance.ModalPopup;
        Assert.True(warning.activeSelf());
        Scene.Click(warning.btnCancel);
        Assert.Null(GameStateManager.Instance.async);
        Assert.Equal(gold, me.Dto.Inventory.GoldDust);
        Assert.Equal(gold, GetPlayer().Inventory.GoldDust);
    }

    [Fact]
    public void ABattleResultNeverClaimsMoreLootThanTheBaseOffered()
    {
        Harness.HomeWorld();
        var result = new BattleResult(World.Instance.Clock.Ticks, 100, 40, 0, eMapId.LBS_PLAYER_BASE_000, eMapModeId.LMT_NULL)
        {
            StolenGoldDust = 130.2f,
            StolenEssence = 12.2f,
            DefenderLostGoldDust = 99.1f
        };
        EndBattle battle = PvPResultGameState.CreateEndBattle(new byte[0], result);
        Assert.Equal(100, battle.GoldDustGained);
        Assert.Equal(13, battle.EssenceGained);
        Assert.Equal(100, battle.GoldDustTaken);
        Assert.Equal(0, result.GoldDustLeft);
    }

    [Fact]
    public void PvPNextMapLeavesOutTheOpponentsAlreadyMet()
    {
        Harness.HomeWorld();
        Account.Create();
        Account.Create();
        LoadingScreen();
        PvPLoadGameState.excludedSummaryIds.Clear();
        Load(() => FindMatch(), "Battle");
        string first = Player.Instance.MapState.Dto.Id;

        // In battle, "next map" loads the same transition again (BattleGameState.OnMatchCostCheck).
        Load(() => FindMatch(), "Battle");
        string second = Player.Instance.MapState.Dto.Id;
        Assert.NotEqual(MyId, second);
        Assert.Equal(new[] { "s_" + first, "s_" + second }, PvPLoadGameState.excludedSummaryIds);
    }

    [Fact]
    public void PvPBattleCancelledInPreparationCanNoLongerBeEnded()
    {
        Harness.HomeWorld();
        Account.Create();
        LoadingScreen();
        Load(() => FindMatch(), "Battle");

        // BattleGameState.EndBattle: cancel while preparing.
        var cancel = new CancelBattle { OpponentId = Player.Instance.MapState.Dto.Id };
        Assert.Equal(OperationStatus.Success, Account.Call<EndBattleResponseDto>(done => Connection.Instance.Server.CancelBattle(cancel, done)).Status);

        var result = new BattleResult(World.Instance.Clock.Ticks, 0, 0, 0, eMapId.LBS_PLAYER_BASE_000, eMapModeId.LMT_NULL);
        Assert.Equal(OperationStatus.FailedInvalidState, Send(PvPResultGameState.CreateEndBattle(new byte[0], result)).Status);
    }

    [Fact]
    public void RevengeFromTheBattleLogFindsThatAttacker()
    {
        Harness.HomeWorld();
        var attacker = Account.Create();
        Account.Engine.DropShield();
        attacker.Raid(MyId, new EndBattle());
        Player.Instance.InitializeFromServerLocal(GetPlayer());
        AttackInfoDto row = Player.Instance.UserState.BattleLog[0];
        Assert.Equal(attacker.Id, row.AttackerId);
        Assert.True(row.CanRevenge);

        LoadingScreen();
        PvPLoadGameState.excludedSummaryIds.Clear();
        // UIBattleLog_ListItem.LoadRevengeState
        Load(() => FindMatch(row.AttackerId), "Battle");
        Assert.Equal(attacker.Id, Player.Instance.MapState.Dto.Id);
        Assert.True(World.Instance.RevengeFlag);
        Assert.Empty(PvPLoadGameState.excludedSummaryIds);
    }

    [Fact]
    public void RevengeOnAShieldedOrBusyAttackerSaysWhyAndGoesHome()
    {
        Harness.HomeWorld();
        var attacker = Account.Create();
        Account.Engine.DropShield();
        attacker.Raid(MyId, new EndBattle());
        UILoadingScreenMinor screen = LoadingScreen();
        var texts = GameData.Instance.data.Localization;

        // Raided for three stars since, the attacker is shielded.
        Account.Create().Raid(attacker.Id, new EndBattle { NumStars = 3 });
        Load(() => FindMatch(attacker.Id), "Main", false);
        Assert.Equal(texts.Get(eLocalizationId.MSG_GEN_ATTACK_FAIL_IMMUNITY), screen.status.text);

        // Someone else is attacking the target right now.
        var busy = Account.Create();
        Account.Create().Find(busy.Id);
        Load(() => FindMatch(busy.Id), "Main", false);
        Assert.Equal(texts.Get(eLocalizationId.MSG_GEN_ATTACK_FAIL_ALREADY_UNDER_ATTACK), screen.status.text);

        // Nobody by that id: no match, and the exclusions start over.
        PvPLoadGameState.excludedSummaryIds.Add("s_p0");
        Load(() => FindMatch("nobody"), "Main", false);
        Assert.Equal(texts.Get(eLocalizationId.MSG_GEN_ATTACK_FAIL_NO_MATCHES), screen.status.text);
        Assert.Empty(PvPLoadGameState.excludedSummaryIds);
    }

    [Fact]
    public void ReplayFromTheBattleLogBringsBackBothBasesAndTheAttackersActions()
    {
        Harness.HomeWorld();
        string me = MyId;
        var attacker = Account.Create();
        // What InputGame_Battle records while the attacker plays: a select and the first deploy in
        // one frame.
        var recorded = new BattleActionBuffer(null);
        recorded.WriteSelect(eItemTypeId.ITY_CHAR, (int)eEntityAssetId.CBS_CHAR_T1_GLADIATOR, 40);
        recorded.WriteDeploy(new Vector3(-3.6f, 0f, 12.2f), 40);
        Account.Engine.DropShield();
        attacker.Raid(me, new EndBattle { Actions = Convert.ToBase64String(recorded.GetBuffer()), Seed = 77, BattleEndFrame = 900 });
        Player.Instance.InitializeFromServerLocal(GetPlayer());
        Assert.True(Player.Instance.UserState.BattleLog[0].ReplayAvailable);

        // UIBattleLog_ListItem.OnReplay: the row's index is the replay id.
        Load(() => GameStateManager.Instance.LoadReplayTransition(0), "Battle");
        Assert.Equal(attacker.Id, Player.Instance.UserState.Dto.Id);
        Assert.Equal(me, Player.Instance.MapState.Dto.Id);

        AttackReplayDto replay = Account.Call<GetReplayResponseDto>(done => Connection.Instance.Server.GetReplay(0, done)).Replay;
        Assert.Equal(77, replay.Seed);
        byte[] actions = Convert.FromBase64String(replay.Actions);
        var battle = new BattleGameState(actions, false, eMapId.LBS_NULL, eMapModeId.LMT_NULL, replay.StartTicks, replay.EndFrame, 0);
        Assert.True(battle.IsReplay);
        Assert.Equal(40, battle.GetFirstDeployFrame());

        var played = new BattleActionBuffer(actions);
        Assert.Equal(BattleActionType.SelectUnit, played.GetNextAction(40));
        eItemTypeId type;
        int index;
        played.ReadSelect(out type, out index);
        Assert.Equal(eItemTypeId.ITY_CHAR, type);
        Assert.Equal((int)eEntityAssetId.CBS_CHAR_T1_GLADIATOR, index);
    }

    [Fact]
    public void ActionBufferReadsBackEveryActionAtItsFrameLittleEndian()
    {
        var written = new BattleActionBuffer(null);
        written.WriteSelect(eItemTypeId.ITY_CHAR, 100, 3);
        written.WriteDeploy(new Vector3(-7.9f, 5f, 300.5f), 3);
        written.WriteDeploy(new Vector3(12f, 0f, -1f), 9); // same type again: no marker
        written.WriteSelect(eItemTypeId.ITY_SPELL, 9, 9);
        byte[] bytes = written.GetBuffer();
        Assert.Equal(new byte[] { 3, 0, 0, 0 }, bytes.Take(4));

        var read = new BattleActionBuffer(bytes);
        var seen = new List<string>();
        for (int frame = 0; frame < 12; frame++)
        {
            // As InputGame_Battle.ProcessActionBuffer drains a frame.
            for (var action = read.GetNextAction(frame); action != BattleActionType.None; action = read.GetNextAction(frame))
            {
                if (action == BattleActionType.Deploy)
                {
                    Vector3 pos;
                    read.ReadDeploy(out pos);
                    seen.Add(frame + ": deploy " + pos.x + "," + pos.y + "," + pos.z);
                }
                else
                {
                    eItemTypeId type;
                    int index;
                    read.ReadSelect(out type, out index);
                    seen.Add(frame + ": select " + (int)type + " " + index);
                }
            }
        }
        Assert.Equal(new[] { "3: select " + (int)eItemTypeId.ITY_CHAR + " 100", "3: deploy -7,0,300", "9: deploy 12,0,-1",
            "9: select " + (int)eItemTypeId.ITY_SPELL + " 9" }, seen);
    }

    [Fact]
    public void VisitLoadsTheOtherPlayersBaseReadOnly()
    {
        Harness.HomeWorld();
        var other = Account.Create();
        LoadingScreen();
        PvPLoadGameState.excludedSummaryIds.Clear();
        // ActionList.OnVisit
        Load(() => GameStateManager.Instance.LoadVisitMapTransition(other.Id, false), "Visit");
        Assert.Equal(other.Id, Player.Instance.MapState.Dto.Id);
        Assert.True(World.Instance.VisitFlag);
        Assert.Equal("BBS_TREE_OF_LIFE", Player.Instance.MapState.Dto.World.Entities[0].AssetId);
        Assert.Empty(PvPLoadGameState.excludedSummaryIds);
    }

    [Fact]
    public void RaidsReachTheBattleLogAndTheRaidAlertOpensItOnce()
    {
        Harness.HomeWorld();
        Scene.Home();
        var first = Account.Create();
        Account.Engine.DropShield();
        first.Raid(MyId, new EndBattle());
        var second = Account.Create();
        second.Raid(MyId, new EndBattle { GoldDustTaken = 50 });
        int gold = Player.Instance.UserState.Dto.Inventory.GoldDust;

        GetPlayerResponseDto home = GetPlayer();
        Player.Instance.InitializeFromServerLocal(home);
        List<AttackInfoDto> log = Player.Instance.UserState.BattleLog;
        Assert.Equal(new[] { second.Id, first.Id }, log.Select(a => a.AttackerId));
        Assert.Equal(gold - 50, home.Inventory.GoldDust);

        // On entering home the alert tells of the newest raid once, and its OK opens the battle log.
        UIMessageBox alert = GUIController.Instance.ModalPopup;
        CheckNewRaids();
        Assert.Equal(log[0].TimeOfAttackTicks.ToString(), Preferences.Instance.Get(Preferences.ePreferences.lastBattleLogCheckTime));
        Assert.True(alert.gameObject.activeSelf);
        alert.OnOK(alert.btnOkay);
        Assert.True(GUIController.Instance.BattleLog.gameObject.activeSelf);
        CheckNewRaids();
        Assert.False(alert.gameObject.activeSelf);
    }

    static void CheckNewRaids()
    {
        typeof(GamePlayGameState).GetMethod("CheckNewRaids", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(new GamePlayGameState(), null);
    }
}

/// <summary>
/// Another player beside the one the engine runs: an account created and signed in through the game's
/// own ServiceClient on a component of its own (so with its own session), as Connection holds one.
/// </summary>
public class Account
{
    public ServiceClient Client { get; private set; }
    public string Id { get; private set; }

    /// <summary>The player the engine runs, on Connection's client.</summary>
    public static Account Engine
    {
        get { return new Account { Client = Connection.Instance.Server, Id = Player.Instance.UserState.Dto.Id }; }
    }

    public static Account Create()
    {
        string name = Guid.NewGuid().ToString("N");
        var holder = new GameObject("Account");
        UnityEngine.Object.DontDestroyOnLoad(holder);
        var account = new Account { Client = holder.AddComponent<ServiceClient>() };
        account.Client.Initialize(Harness.Server.BaseUrl, 0, error => false, TimeSpan.FromHours(1));
        Call<object>(done => account.Client.CreateUser(name, name, string.Empty, "SG", done, null));
        Call<object>(done => account.Client.Authenticate(name, string.Empty, name, 0, done, null));
        account.Id = Call<GetPlayerResponseDto>(done => account.Client.GetPlayer(null, done)).PlayerId;
        return account;
    }

    /// <summary>Sends one request and runs frames until its answer.</summary>
    public static T Call<T>(Action<ResponseCallback> send) where T : class
    {
        T answer = null;
        send(response => answer = (T)response.Object);
        Harness.RunUntil(() => answer != null);
        return answer;
    }

    /// <summary>Finds that player to attack (as revenge names one).</summary>
    public void Find(string playerId)
    {
        var found = Call<FindOpponentResponseDto>(done => Client.FindOpponent(done, new List<string>(), playerId));
        Assert.Equal(OperationStatus.Success, found.Status);
    }

    /// <summary>Ends the freshman shield the tutorial gave, as a search ends it.</summary>
    public void DropShield()
    {
        Find(Create().Id);
    }

    /// <summary>Attacks that player and sends the result.</summary>
    public void Raid(string playerId, EndBattle battle)
    {
        Find(playerId);
        battle.OpponentId = playerId;
        battle.PvEMapMode = eMapModeId.LMT_NULL.ToString();
        Assert.Equal(OperationStatus.Success, Call<EndBattleResponseDto>(done => Client.EndBattle(battle, done, null)).Status);
    }
}
