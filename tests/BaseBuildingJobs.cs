using System;
using System.Collections.Generic;
using System.Linq;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;
using Xunit;

/// <summary>
/// Base building: each job's rules on the player's DTOs as the entity and UI code call
/// them (BuildingEntity.Data is the entity's own rules object), the command built as that code builds it,
/// World.QueueCommand and the ProcessCommands round trip to the server stand-in.
/// </summary>
public class BaseBuildingJobs
{
    readonly World world;
    readonly PlayerDto player;
    readonly InventoryDto inv;
    readonly long now;
    readonly int gold, essence, crystal;

    /// <summary>The home base as World.Load leaves it for the rules.</summary>
    public BaseBuildingJobs()
    {
        world = Harness.HomeWorld();
        player = Player.Instance.MapState.Dto;
        inv = player.Inventory;
        now = world.Clock.Ticks;
        gold = inv.GoldDust;
        essence = inv.Essence;
        crystal = inv.Crystal;
    }

    /// <summary>The rules object of an entity, set up as BuildingEntity.SetDto does.</summary>
    static BuildingEntity.Data Rules(WorldEntityDto entity)
    {
        var data = new BuildingEntity.Data();
        Assert.True(data.SetDto(entity, Player.Instance.MapState.Dto, Player.Instance.UserState.Transaction));
        return data;
    }

    /// <summary>A new building's Dto at level 0 in the world, as World.CreateBuildingEntity makes it.</summary>
    BuildingEntity.Data Place(eEntityAssetId assetId, int x, int z)
    {
        var entity = new WorldEntityDto
        {
            Id = new IdGenerator().Generate(world.Dto.Entities),
            AssetId = assetId.ToString(),
            AssetType = GameData.Instance.data.BuildingData.GetProperties(assetId).Type.ToString(),
            GridX = x,
            GridZ = z,
            Param = new Dictionary<string, string>()
        };
        world.Dto.Entities.Add(entity);
        return Rules(entity);
    }

    /// <summary>Its timed event reached, as World.UpdateEvents hands it to BuildingEntity.OnEvent.</summary>
    static void Finish(BuildingEntity.Data data)
    {
        EventDto ev = data.FindEvent();
        Assert.True(data.OnEvent(ev.TicksTrigger, ev.TicksTrigger));
        EventDto.MarkInvalid(ev);
    }

    BuildingEntity.Data Build(eEntityAssetId assetId, int x, int z)
    {
        BuildingEntity.Data data = Place(assetId, x, z);
        Assert.True(data.OnBuild(now));
        Finish(data);
        return data;
    }

    long Seconds(double s)
    {
        return now + TimeSpan.FromSeconds(s).Ticks;
    }

    /// <summary>Queues the command as the game does and sends the queue; the server acknowledges it.</summary>
    void Send(CommandDto command, long ticks)
    {
        world.QueueCommand(command, ticks);
        Harness.Flush();
    }

    /// <summary>Whole seconds between two tick counts (the boost rules compute in float).</summary>
    static double SecondsFrom(long from, long to)
    {
        return System.Math.Round(TimeSpan.FromTicks(to - from).TotalSeconds);
    }

    InventoryMax Caps
    {
        get { return Player.Instance.UserState.InventoryMax; }
    }

    [Fact]
    public void ConstructBuildingPaysStartsItsTimerAndIsAcknowledged()
    {
        Scene.Home();
        BuildingEntity.Data pit = Place(eEntityAssetId.BBS_GOLD_DUST_PIT, 5, 5);
        // UIFairyChecker passes at once while a fairy's nest is free.
        UIFairyChecker checker = new GameObject("fairyChecker").AddComponent<UIFairyChecker>();
        bool? free = null;
        checker.Check(ok => free = ok);
        UnityEngine.Object.DestroyImmediate(checker.gameObject);
        Assert.True(free);
        int cost = WorldDtoHelper.GetBuildCost(world.Dto, eEntityAssetId.BBS_GOLD_DUST_PIT, GameData.Instance.data.BuildingData);
        Assert.Equal(150, cost);
        Assert.True(InventoryHelper.CanAdd(player.Id, inv, Caps, eItemTypeId.ITY_ESSENCE, -cost));

        Assert.True(pit.OnBuild(now));
        Send(new BuildingBuildCommandDto(pit.entity.AssetId, pit.entity.GridX, pit.entity.GridZ), now);

        Assert.Equal(essence - 150, inv.Essence);
        Assert.Equal(WorldEntityState.Busy, pit.entity.State);
        Assert.Equal(Seconds(10), pit.FindEvent().TicksTrigger);

        // The end handled 4 minutes late (a resume): World hands the event to the building, whose
        // production counts from the end.
        Scene.Building<BuildingEntity>(pit.entity);
        world.Clock.SetServerTime(Seconds(10 + 240));
        world.TickUpdate(0f);
        Assert.Equal(1, pit.entity.Level);
        Assert.Equal(WorldEntityState.Active, pit.entity.State);
        Assert.Equal(Seconds(10 + 5 * 3600), pit.FindEvent().TicksTrigger);

        // From the shop's Defenses page: the venom spitter deck's tile places one, of its prefab's own class; the
        // placement's OK pays and builds it.
        Scene.BuildingPrefab(eEntityAssetId.BBS_VENOM_SPITTER_DECK, typeof(VenomSpitter));
        UIShop shop = UIMain.Instance.shop;
        shop.PreLoad();
        shop.OpenCategory(eShop_CategoryId.SCT_DEFENSES);
        // Behind the tutorial's lock on another tile and back: the page opened again shows the tile's price and sells it.
        shop.OpenTutorialItem(eShop_CategoryId.SCT_DEFENSES, eEntityAssetId.BBS_ROCK_HURLER);
        shop.ResetTutorialItems(eShop_CategoryId.SCT_DEFENSES);
        shop.OpenCategory(eShop_CategoryId.SCT_DEFENSES);
        UIShop_ShopItem tile = shop.GetCurrentShopPanel().GetMenuItemByAssetId(eEntityAssetId.BBS_VENOM_SPITTER_DECK);
        Assert.True(tile.resourceLabel.gameObject.activeSelf && tile.canBuy);
        Scene.Click(tile);
        BuildingEntity deck = ((InputGame_ConstructEntity)InputManager.Instance.modeGame.currMode).selectedEntity;
        Assert.IsType<VenomSpitter>(deck);
        UIStatic.Instance.okCancelOption.okButton.OnClick();
        Assert.Equal(WorldEntityState.Busy, deck.Dto.State);
        Assert.Equal(gold - 1000, inv.GoldDust);
        Harness.Flush();

        // A rating decoration (the Legionnaire's) is refused below its rank and built at it: World.Load's influence
        // map then holds its aura over the pit beside it, and the player's raids take its 10% loot boost.
        BuildingEntity.Data deco = Place(eEntityAssetId.BBS_RATING_AOI_DECO00_LEGIONNAIRE, 8, 5);
        inv.GoldDust = gold; // its 2000 gold, after the deck's 1000
        player.RatingReadOnly = 1199;
        Assert.False(deco.OnBuild(now));
        player.RatingReadOnly = 1200;
        Assert.True(deco.OnBuild(now));
        Send(new BuildingBuildCommandDto(deco.entity.AssetId, deco.entity.GridX, deco.entity.GridZ), now);
        Finish(deco);
        world.InfluenceMap = DecorationHelper.CreateInfluenceMap(world.Dto, GameData.Instance.data);
        Assert.Contains(world.InfluenceMap.GetInfluence(pit.entity, GameData.Instance.data.BuildingData), n => n.entityId == deco.entity.Id);
        Assert.Equal(1.1f, PlayerDtoHelper.GetDecorationLootUp(player, GameData.Instance.data));
    }

    [Fact]
    public void ADueEventWhoseBuildingIsGoneDoesNotHoldUpTheOthers()
    {
        Scene.Home();
        BuildingEntity.Data pit = Place(eEntityAssetId.BBS_GOLD_DUST_PIT, 5, 5);
        Assert.True(pit.OnBuild(now));
        Scene.Building<BuildingEntity>(pit.entity);

        // An event stored for a building the world has no entity for, due together with the pit's
        // construction end (World walks the list from its end, so it comes first).
        world.Dto.Events.Add(new EventDto(Seconds(10), "gone", now));
        world.Clock.SetServerTime(Seconds(20));
        world.TickUpdate(0f);
        Assert.Equal(1, pit.entity.Level);
        Assert.Equal(WorldEntityState.Active, pit.entity.State);
    }

    [Fact]
    public void ConstructWithoutAFreeBuilderOrEnoughResourcesIsRefusedAndSpendsNothing()
    {
        BuildingEntity.Data pit = Place(eEntityAssetId.BBS_GOLD_DUST_PIT, 5, 5);
        Assert.True(pit.OnBuild(now));

        // The only nest's fairy is busy: the build is refused, and UIFairyChecker offers to finish the
        // earliest build for its speed-up price instead.
        BuildingEntity.Data pump = Place(eEntityAssetId.BBS_ESSENCE_PUMP, 10, 5);
        Assert.False(pump.OnBuild(now));
        int used, max;
        WorldDtoHelper.GetFairysNestInfo(world.Dto, out used, out max);
        Assert.Equal(new[] { 1, 1 }, new[] { used, max });
        WorldEntityDto earliest;
        EventDto ev;
        WorldDtoHelper.GetEarliestFinishBuilding(world.Dto, out earliest, out ev);
        Assert.Same(pit.entity, earliest);
        Assert.Equal(1, CrystalHelper.CalculateSpeedupCost(now, ev.TicksTrigger));
        Assert.Equal(gold, inv.GoldDust);
        Assert.Null(pump.FindEvent());

        // With the fairy free again, 999 gold does not pay for a 1000-gold building; the purchaser's
        // rule finds the shortfall and prices it in crystals.
        Finish(pit);
        inv.GoldDust = 999;
        BuildingEntity.Data rainbow = Place(eEntityAssetId.BBS_RAINBOW_ESSENCE_PUMP, 15, 5);
        Assert.False(InventoryHelper.CanAdd(player.Id, inv, Caps, eItemTypeId.ITY_GOLD_DUST, -1000));
        Assert.Equal(1, CrystalHelper.CalculateResourceCost(eItemTypeId.ITY_GOLD_DUST, 1000 - 999));
        Assert.False(rainbow.OnBuild(now));
        Assert.Equal(999, inv.GoldDust);
        Assert.Equal(WorldEntityState.NULL, rainbow.entity.State);
    }

    [Fact]
    public void ConstructUpToTheTreeOfLifeCapAndPayTheDoublingNestPrice()
    {
        // The first copy of a building allowed once is built; a second is refused.
        Build(eEntityAssetId.BBS_LIGHT_BEACON, 5, 5);
        Assert.False(Place(eEntityAssetId.BBS_LIGHT_BEACON, 7, 5).OnBuild(now));
        Assert.Equal(gold - 100, inv.GoldDust);

        // A second nest costs twice the first (250 crystals) and needs no free fairy; a third is over
        // the Tree of Life's cap of two.
        BuildingEntity.Data nest = Place(eEntityAssetId.BBS_FAIRYS_NEST, 10, 10);
        Assert.Equal(500, WorldDtoHelper.GetBuildCost(world.Dto, eEntityAssetId.BBS_FAIRYS_NEST, GameData.Instance.data.BuildingData));
        Assert.True(nest.OnBuild(now));
        Assert.Equal(crystal - 500, inv.Crystal);
        Finish(nest);
        inv.Crystal = 5000;
        Assert.False(Place(eEntityAssetId.BBS_FAIRYS_NEST, 14, 10).OnBuild(now));
        Assert.Equal(5000, inv.Crystal);
    }

    /// <summary>A command type the server does not know.</summary>
    class UnknownCommandDto : CommandDto
    {
        public UnknownCommandDto() : base(0)
        {
        }
    }

    [Fact]
    public void ACommandTheServerRefusesIsNotCountedAsAcknowledged()
    {
        // World.OnServerCommandResponse then asks for the error screen (whose state change needs the
        // scene's camera, so only the refusal is checked here).
        world.QueueCommand(new UnknownCommandDto(), now);
        world.FlushCommands();

        Harness.RunUntil(() => Harness.TakeLog().Contains("FailedToProcessCommands"));
        Assert.False(world.IsCommandSynced());
    }

    [Fact]
    public void UpgradeBuildingPaysAndRaisesTheLevelWhenItsTimerEnds()
    {
        UIMain main = Scene.Home();
        BuildingEntity.Data tree = Rules(WorldDtoHelper.Find(world.Dto, eEntityAssetId.BBS_TREE_OF_LIFE));
        Assert.True(tree.CanUpgrade());

        // UIMain.OnUpgradeCommand: the panel shows the tree's bars as storage (it harvests nothing);
        // UIUpgrade.OnUpgrade pays and starts the upgrade.
        Scene.Select(Scene.Building<BuildingEntity>(tree.entity));
        main.OnUpgradeCommand(main.btnUpgradeCommand);
        Assert.NotNull(main.upgrade.barGroup.transform.Find("UIUpgradeBar_" + eLocalizationId.MSG_GEN_RESOURCE_STORAGE_CAPACITY));
        main.upgrade.OnUpgrade(null);
        Harness.Flush();

        Assert.Equal(gold - 1000, inv.GoldDust);
        Assert.Equal(WorldEntityState.Busy, tree.entity.State);
        Assert.Equal(Seconds(600), tree.FindEvent().TicksTrigger);
        Finish(tree);
        Assert.Equal(2, tree.entity.Level);
        Player.Instance.UserState.RefreshInventoryMax();
        Assert.Equal(80000, Caps.GoldDustMax);
    }

    [Fact]
    public void UpgradeIsRefusedWhileBusyAtMaxLevelOrWithoutItsUnlock()
    {
        BuildingEntity.Data tree = Rules(WorldDtoHelper.Find(world.Dto, eEntityAssetId.BBS_TREE_OF_LIFE));
        Assert.True(tree.OnStartUpgrade(now));
        Assert.False(tree.CanUpgrade());
        Finish(tree);
        Assert.False(tree.CanUpgrade());

        // The nest's level 2 needs Tree of Life level 2: refused while the tree is at level 1.
        tree.entity.Level = 1;
        BuildingEntity.Data nest = Rules(WorldDtoHelper.Find(world.Dto, eEntityAssetId.BBS_FAIRYS_NEST));
        Assert.True(nest.CanUpgrade());
        Assert.False(nest.OnStartUpgrade(now));
        Assert.Equal(crystal, inv.Crystal);
        Assert.Equal(WorldEntityState.Idle, nest.entity.State);
    }

    [Fact]
    public void FinishUpgradeNowPaysItsCrystalPriceAndCompletesAtOnce()
    {
        BuildingEntity.Data tree = Rules(WorldDtoHelper.Find(world.Dto, eEntityAssetId.BBS_TREE_OF_LIFE));
        Assert.True(tree.OnStartUpgrade(now));
        // UIMain.CalcFinishNowCost: 600 s left lies between the 1-minute (1) and 1-hour (21) prices.
        int crystal = tree.ApplySpeedupCostMultiplier(tree.CalculateSpeedupCost(now));
        Assert.Equal(4, crystal);

        // BuildingEntity.FinishUpgradeNow: pay, send, then complete through a synthetic event now.
        Assert.True(tree.InventoryAdd(eItemTypeId.ITY_CRYSTAL, -crystal, "BuildingEntity_FinishUpgradeNow"));
        Send(new BuildingFinishUpgradeNowCommandDto(tree.entity.Id) { Crystal = crystal }, now);
        tree.InvalidateEvent();
        Assert.True(tree.OnEvent(now, now));

        Assert.Equal(2, tree.entity.Level);
        Assert.Equal(this.crystal - crystal, inv.Crystal);
        Assert.Equal(this.crystal - crystal, Harness.Reload().Inventory.Crystal);

        // Without the crystals nothing is paid.
        inv.Crystal = 3;
        Assert.False(tree.InventoryAdd(eItemTypeId.ITY_CRYSTAL, -crystal, "BuildingEntity_FinishUpgradeNow"));
        Assert.Equal(3, inv.Crystal);
    }

    [Fact]
    public void CancelConstructionRefundsHalfItsCost()
    {
        BuildingEntity.Data pit = Place(eEntityAssetId.BBS_GOLD_DUST_PIT, 5, 5);
        Assert.True(pit.OnBuild(now));
        EventDto ev = pit.FindEvent();

        Assert.True(pit.OnCancel(now));
        Send(new BuildingCancelCommandDto(pit.entity.Id), now);

        Assert.Equal(essence - 150 + 75, inv.Essence);
        Assert.Equal(WorldEntityState.Idle, pit.entity.State);
        Assert.Equal(0, pit.entity.Level);
        Assert.True(EventDto.IsInvalid(ev));
        Assert.False(pit.OnCancel(now));
    }

    [Fact]
    public void CancelAnUpgradeKeepsWhatTheBuildingHadProduced()
    {
        BuildingEntity.Data pit = Build(eEntityAssetId.BBS_GOLD_DUST_PIT, 5, 5);
        long t = Seconds(10 + 1800);
        Assert.Equal(100, pit.ProduceAmount(t));

        Assert.True(pit.OnStartUpgrade(t));
        Assert.Equal(essence - 150 - 300, inv.Essence);
        Assert.True(pit.OnCancel(t));

        Assert.Equal(essence - 150 - 300 + 150, inv.Essence);
        Assert.Equal(1, pit.entity.Level);
        Assert.Equal(WorldEntityState.Active, pit.entity.State);
        Assert.Equal(100, pit.ProduceAmount(t));
        Assert.Equal(t + TimeSpan.FromHours(4.5).Ticks, pit.FindEvent().TicksTrigger);
    }

    [Fact]
    public void AnUpgradeRefusedForWantOfResourcesKeepsTheBuildingProducing()
    {
        BuildingEntity.Data pit = Build(eEntityAssetId.BBS_GOLD_DUST_PIT, 5, 5);
        long t = Seconds(10 + 1800);
        EventDto ev = pit.FindEvent();
        inv.Essence = 299;

        Assert.False(pit.OnStartUpgrade(t));
        Assert.Equal(299, inv.Essence);
        Assert.Equal(WorldEntityState.Active, pit.entity.State);
        Assert.Same(ev, pit.FindEvent());
        Assert.Equal(100, pit.ProduceAmount(t));
    }

    [Fact]
    public void SellBuildingRefundsItsSellPercentOfTheFirstLevelCost()
    {
        BuildingEntity.Data beacon = Build(eEntityAssetId.BBS_LIGHT_BEACON, 5, 5);
        Assert.Equal(gold - 100, inv.GoldDust);
        Assert.True(beacon.CanSell());
        // The server stand-in only acknowledges a build: the beacon goes into the world it stores too.
        int storedGold;
        lock (Harness.Server.Store)
        {
            PlayerDto stored = Harness.Server.Store.FindPlayer(player.Id).Dto;
            stored.World.Entities.Add(new WorldEntityDto { Id = beacon.entity.Id, AssetId = beacon.entity.AssetId, AssetType = beacon.entity.AssetType,
                Level = beacon.entity.Level, GridX = beacon.entity.GridX, GridZ = beacon.entity.GridZ, State = beacon.entity.State, Param = new Dictionary<string, string>() });
            storedGold = stored.Inventory.GoldDust;
        }

        Assert.True(beacon.OnSell());
        Send(new BuildingSellCommandDto(beacon.entity.Id), now);

        Assert.Equal(gold - 50, inv.GoldDust);
        // The server pays the refund the client showed.
        Assert.Equal(storedGold + 50, Harness.Reload().Inventory.GoldDust);
        // Buildings with no sell percent, and buildings under construction, cannot be sold.
        Assert.False(Rules(WorldDtoHelper.Find(world.Dto, eEntityAssetId.BBS_TREE_OF_LIFE)).CanSell());
        beacon.entity.State = WorldEntityState.Busy;
        Assert.False(beacon.CanSell());
    }

    [Fact]
    public void BoostProductionPaysCrystalsAndHalvesTheTimeLeft()
    {
        BuildingEntity.Data pit = Build(eEntityAssetId.BBS_GOLD_DUST_PIT, 5, 5);
        long t0 = Seconds(10);
        Assert.True(pit.CanBoost());
        int cost = pit.GetBoostCost();

        // BuildingEntity.OnBoostApplied: pay, boost, send with the crystals paid.
        Assert.True(pit.InventoryAdd(eItemTypeId.ITY_CRYSTAL, -cost, "BuildingEntity_OnBoostApplied"));
        Assert.True(pit.OnBoostApplied(t0));
        Send(new BuildingBoostCommandDto(pit.entity.Id, true, t0) { Crystal = cost }, t0);

        Assert.Equal(crystal - 10, inv.Crystal);
        Assert.Equal(2.5 * 3600, SecondsFrom(t0, pit.FindEvent().TicksTrigger));
        Assert.Equal(2f, pit.GetBoostMultiplier(t0));
        Assert.Equal(TimeSpan.FromHours(1).Ticks, pit.GetBoostRemainTicks(t0));
        Assert.Equal(crystal - 10, Harness.Reload().Inventory.Crystal);
    }

    [Fact]
    public void AnEndedBoostCountsDoubleOnlyForItsHourAndIsRefusedWhileBusy()
    {
        BuildingEntity.Data pit = Build(eEntityAssetId.BBS_GOLD_DUST_PIT, 5, 5);
        long t0 = Seconds(10);
        Assert.True(pit.OnBoostApplied(t0));
        long t2h = t0 + TimeSpan.FromHours(2).Ticks;

        // One boosted hour (400) and one plain hour (200); the boost's float maths may cost a unit.
        Assert.InRange(pit.ProduceAmount(t2h), 599, 600);
        Assert.True(pit.OnBoostRemoved(t2h));
        Assert.Equal(4 * 3600, SecondsFrom(t0, pit.FindEvent().TicksTrigger));
        Assert.InRange(pit.ProduceAmount(t2h), 599, 600);
        Assert.Equal(1f, pit.GetBoostMultiplier(t2h));

        Assert.True(pit.OnStartUpgrade(t2h));
        Assert.False(pit.CanBoost());
        Assert.False(pit.OnBoostApplied(t2h));
    }

    [Fact]
    public void MoveBuildingIsStoredByTheServer()
    {
        WorldEntityDto tree = WorldDtoHelper.Find(world.Dto, eEntityAssetId.BBS_TREE_OF_LIFE);
        // InputGame_MoveEntity.OnMoveComplete: the command carries the new cell, the Dto takes it from
        // the dropped world position, and influence is resolved again.
        Vector3 dropped = TelreVo.Math.Isometric.GridToWorld(10, 12);
        Send(new BuildingMoveCommandDto(tree.Id, 10, 12), now);
        tree.GridX = TelreVo.Math.Isometric.WorldToGridX(dropped.x);
        tree.GridZ = TelreVo.Math.Isometric.WorldToGridZ(dropped.z);
        DecorationHelper.UpdateInfluence(world.Dto, GameData.Instance.data);

        Assert.Equal(new[] { 10, 12 }, new[] { tree.GridX, tree.GridZ });
        WorldEntityDto stored = WorldDtoHelper.Find(Harness.Reload().World, eEntityAssetId.BBS_TREE_OF_LIFE);
        Assert.Equal(new[] { 10, 12 }, new[] { stored.GridX, stored.GridZ });
    }

    [Fact]
    public void RotateBarrierRowTurnsItAboutItsAnchor()
    {
        UIMain ui = Scene.Home();
        Barrier left = Scene.Building<Barrier>(eEntityAssetId.BBS_BARRIERS, 5, 5);
        Barrier anchor = Scene.Building<Barrier>(eEntityAssetId.BBS_BARRIERS, 6, 5);
        Barrier right = Scene.Building<Barrier>(eEntityAssetId.BBS_BARRIERS, 7, 5);

        // The selected barrier's row button takes its connected neighbours; a quarter turn places each
        // at its rotated offset about the anchor.
        Scene.Select(anchor);
        ui.OnSelectBarrierRowClick(ui.btnSelectBarrierRow);
        ui.OnRotateBarrierClick(ui.btnRotateBarrier);
        Assert.Equal(new[] { 6, 6, 6, 4 }, new[] { left.Dto.GridX, left.Dto.GridZ, right.Dto.GridX, right.Dto.GridZ });
        Assert.Equal(new[] { 6, 5 }, new[] { anchor.Dto.GridX, anchor.Dto.GridZ });
        Assert.False(world.IsCommandSynced());
        Harness.Flush();
    }

    [Fact]
    public void CollectResourcesAddsWhatWasProducedAndRestartsTheTimer()
    {
        UIMain main = Scene.Home();
        BuildingEntity.Data pit = Build(eEntityAssetId.BBS_GOLD_DUST_PIT, 5, 5);
        long t = Seconds(10 + 1800);
        float amount;
        Assert.True(pit.IsCanCollect(t, out amount));
        Assert.Equal(100f, amount);

        // Selected, the Tree of Life (it produces nothing) offers no Collect; the pit does, and
        // UIMain.OnCollectCommand collects it.
        Scene.Select(Scene.Building<BuildingEntity>(WorldDtoHelper.Find(world.Dto, eEntityAssetId.BBS_TREE_OF_LIFE)));
        Assert.False(main.btnCollectCommand.gameObject.activeSelf);
        world.Clock.SetServerTime(t);
        Scene.Select(Scene.Building<BuildingEntity>(pit.entity));
        Assert.True(main.btnCollectCommand.gameObject.activeSelf);
        main.OnCollectCommand(main.btnCollectCommand);
        Harness.Flush();

        Assert.Equal(gold + 100, inv.GoldDust);
        Assert.Equal(0, pit.ProduceAmount(t));
        Assert.Equal(t + TimeSpan.FromHours(5).Ticks, pit.FindEvent().TicksTrigger);
    }

    [Fact]
    public void CollectingFillsStorageToItsCapAndLeavesTheRestInTheBuilding()
    {
        BuildingEntity.Data pit = Build(eEntityAssetId.BBS_GOLD_DUST_PIT, 5, 5);
        inv.GoldDust = 39950;
        long t = Seconds(10 + 1800);

        Assert.True(pit.CollectProduct(t));
        Assert.Equal(40000, inv.GoldDust);
        Assert.Equal(50, pit.ProduceAmount(t));
        Assert.True(InventoryHelper.IsResourceFull(eItemTypeId.ITY_GOLD_DUST, inv, Caps));

        // Left alone, the building fills up and stops: full production waits to be collected.
        Finish(pit);
        Assert.Equal(WorldEntityState.Idle, pit.entity.State);
        Assert.Equal(1000, pit.ProduceAmount(t));
        Assert.True(pit.IsCanCollect(t, out _));
    }

    int Held(eItemTypeId type)
    {
        return type == eItemTypeId.ITY_CRYSTAL ? inv.Crystal : InventoryHelper.GetInventoryByProduceType(inv, type);
    }

    [Fact]
    public void ClearTheObstacleTheServerPlacedPaysItsFeeAndGrantsItsReward()
    {
        // The obstacle of the default repop pack that the server placed for the new player, as World.Load
        // sets it up from its prefab, selected as a tap selects it.
        WorldEntityDto dto = world.Dto.Entities.Single(e => e.AssetType == eEntityTypeId.BTY_OBS_OBS.ToString());
        Scene.Home();
        Obstacle obstacle = Scene.Building<Obstacle>(dto);
        Scene.Select(obstacle);
        Assert.NotEqual(eItemTypeId.ITY_NULL, obstacle.RewardType);

        // UIMain's clear button: the fee of its level, a timed clearing and the command, which the server takes.
        BuildingLevelProperties fee = Rules(dto).GetBuildingLevelProp(dto.Level);
        int held = Held(fee.PayType), reward = Held(obstacle.RewardType);
        Scene.Click(UIMain.Instance.btnClear);
        Assert.Equal(held - fee.PayAmt, Held(fee.PayType));
        Assert.Equal(WorldEntityState.Building, dto.State);
        Harness.Flush();

        // World.UpdateEvents hands it the clearing's end: the reward named by the server, and it goes.
        obstacle.OnEvent(obstacle.data.FindEvent());
        Assert.Equal(reward + obstacle.Amount - (obstacle.RewardType == fee.PayType ? fee.PayAmt : 0), Held(obstacle.RewardType));
        Assert.True(obstacle.IsRemove());
    }

    [Fact]
    public void CollectSpectresGrantsTheirRewardAndClearsThem()
    {
        Scene.Home();
        PlayerDto me = Raided(new SpectreInfoDto { characterGridX = 3, characterGridZ = 4 }, new SpectreInfoDto { characterGridX = 5, characterGridZ = 4 });
        int essence = me.Inventory.Essence;

        // A tap on a spectre (BuildingEntity.Collect): World.RemoveAllSpectreBuildings adds the reward,
        // removes them all and sends the command; the server adds the same reward.
        world.SpectreBuildings[0].Collect();
        int reward = me.Inventory.Essence - essence;
        Assert.True(reward > 0);
        Assert.Empty(world.SpectreBuildings);
        Harness.Flush();
        GetPlayerResponseDto stored = Harness.Reload();
        Assert.Equal(essence + reward, stored.Inventory.Essence);
        Assert.Empty(stored.SpectreBuildingsInfo);

        // A hero spectre's rainbow essence needs storage for it: without, nothing is added, the
        // spectres stay and nothing is sent.
        me = Raided(new SpectreInfoDto(), new SpectreInfoDto { IsHero = true });
        essence = me.Inventory.Essence;
        world.SpectreBuildings[0].Collect();
        Assert.Equal(essence, me.Inventory.Essence);
        Assert.Equal(2, world.SpectreBuildings.Count);
        Assert.Equal(2, me.SpectreBuildingsInfo.Count);
        Assert.True(world.IsCommandSynced());
    }

    /// <summary>
    /// Another player's raid leaves these spectres; the next login loads them and World.Load makes
    /// their buildings (CreateSpectreBuildings).
    /// </summary>
    PlayerDto Raided(params SpectreInfoDto[] spectres)
    {
        Account.Engine.DropShield();
        Account.Create().Raid(player.Id, new EndBattle { DestroyedCharacters = new List<SpectreInfoDto>(spectres) });
        Player.Instance.InitializeFromServerLocal(Harness.Reload());
        PlayerDto me = Player.Instance.MapState.Dto;
        Scene.BuildingPrefab(eEntityAssetId.BBS_SPECTRE);
        Scene.BuildingPrefab(eEntityAssetId.BBS_HERO_SPECTRE);
        typeof(World).GetMethod("CreateSpectreBuildings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(world, new object[] { me });
        return me;
    }

    [Fact]
    public void SwitchAttackModeAndReloadAmmo()
    {
        BuildingEntity.Data shooter = Build(eEntityAssetId.BBS_BAMBOO_SHOOTER, 5, 5);
        Assert.True(shooter.HasAltMode());
        Assert.True(shooter.OnSwitchMode());
        Send(new BuildingSwitchModeCommandDto(shooter.entity.Id, now), now);
        Assert.True(AltModeParamData.IsAltMode(shooter.entity));

        // BuildingEntity.OnReload: pay for the missing rounds, fill up, send.
        Assert.True(shooter.CanReload());
        Assert.Equal(eItemTypeId.ITY_GOLD_DUST, shooter.GetReloadPayType());
        Assert.Equal(100, shooter.GetReloadCost());
        Assert.True(shooter.InventoryAdd(shooter.GetReloadPayType(), -shooter.GetReloadCost(), "BuildingEntity_OnReload"));
        Assert.True(shooter.OnReload());
        Send(new BuildingReloadCommandDto(shooter.entity.Id, now), now);

        Assert.Equal(gold - 500 - 100, inv.GoldDust);
        Assert.Equal(10, shooter.GetAmmoCount());
    }

    [Fact]
    public void ReloadPaysOnlyForMissingRoundsAndNeitherRuleAppliesWhereItCannot()
    {
        BuildingEntity.Data shooter = Build(eEntityAssetId.BBS_BAMBOO_SHOOTER, 5, 5);
        AmmoParamData.SetAmmoCount(shooter.entity, 7);
        Assert.Equal(30, shooter.GetReloadCost());
        Assert.True(shooter.OnReload());
        Assert.False(shooter.CanReload());
        Assert.False(shooter.OnReload());

        BuildingEntity.Data tree = Rules(WorldDtoHelper.Find(world.Dto, eEntityAssetId.BBS_TREE_OF_LIFE));
        Assert.False(tree.OnSwitchMode());
        Assert.True(tree.HasUnlimitedAmmo());
        Assert.False(tree.CanReload());
    }

    [Fact]
    public void InspectBuildingShowsTheValuesItsTablesGive()
    {
        UIMain main = Scene.Home();
        // UIInfo_PropProgressBarGroup.SetBuildingEntity: storage of a storage building, and rate and
        // stock of a producer (the rate against the highest level's).
        int gold, essence, rainbow;
        Assert.True(Player.Instance.MapState.InventoryHelper.GetBuildingMaxCapacity(1, "BBS_TREE_OF_LIFE", out gold, out essence, out rainbow));
        Assert.Equal(new[] { 40000, 40000, 0 }, new[] { gold, essence, rainbow });

        BuildingEntity.Data pit = Build(eEntityAssetId.BBS_GOLD_DUST_PIT, 5, 5);
        BuildingFunctionData.Data func = pit.GetBuildFunData();
        Assert.True(func.IsResourceProduction());
        Assert.Equal(50f, func.producePerHr / pit.GetBuildFunDataMaxLevel().producePerHr * 100);
        Assert.Equal(100, pit.ProduceAmount(Seconds(10 + 1800)));
        Assert.Equal(1000, func.produceAmtMax);
        Assert.Equal(400, func.buildBaseHP);

        // UIMain.OnInfoClick opens the panel of the selected pit, which has no spell.
        Scene.Select(Scene.Building<BuildingEntity>(pit.entity));
        main.OnInfoClick(main.btnInfo);
        Assert.True(main.info.gameObject.activeSelf);
        Assert.StartsWith(GameData.Instance.data.Localization.Get(eLocalizationId.MSG_NAME_BBS_GOLD_DUST_PIT), main.info.titleText.text);

        // A defence shows its spell.
        BuildingEntity.Data shooter = Build(eEntityAssetId.BBS_BAMBOO_SHOOTER, 10, 5);
        Assert.Equal(eSpellId.SPB_ATT00_BAMBOO_SHOOTER, shooter.GetBuildFunData().spellBaseID);
        Assert.Equal(10, shooter.GetMaxAmmoCount());
    }
}
