using System;
using System.Linq;
using TelreVo;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;
using Xunit;

/// <summary>Issue 14: shop, crystals and in-app purchase (J52-J55).</summary>
public class ShopJobs
{
    static InventoryDto ServerInventory()
    {
        return Account.Call<GetPlayerResponseDto>(cb => Connection.Instance.Server.GetPlayer(null, cb)).Inventory;
    }

    /// <summary>The item the shop's click handler sells for real money: a special item paid in US currency.</summary>
    static ShopData.ShopItem CrystalPack()
    {
        return GameData.Instance.data.ShopData.data[(int)eShop_CategoryId.SCT_SPECIAL]
            .Single(i => i.payType == eItemTypeId.ITY_US_CURRENCY);
    }

    [Fact]
    public void J52_ShopTabsListTheirItemsWithWhatThePanelsNeed()
    {
        Harness.Home();
        GameData.Data data = GameData.Instance.data;
        ShopData shop = data.ShopData;
        Assert.Equal(eItemTypeId.ITY_CRYSTAL, CrystalPack().typeId);
        Assert.Contains(shop.data[(int)eShop_CategoryId.SCT_SPECIAL], i => i.payType == eItemTypeId.ITY_CRYSTAL && i.itemPercent == 10);
        ShopData.ShopItem shield = shop.data[(int)eShop_CategoryId.SCT_IMMUNITY].Single();
        eSpellId spell;
        Assert.True(DrUtils.GetEnum(out spell, shield.itemId));
        Assert.True(SpellHelper.IsImmunitySpell(spell, data));

        foreach (ShopData.ShopItem item in shop.data.SelectMany(items => items).Where(i => i.typeId == eItemTypeId.ITY_BUILD))
        {
            eEntityAssetId building;
            Assert.True(DrUtils.GetEnum(out building, item.itemId), item.itemId);
            Assert.NotNull(data.BuildingData.GetProperties(building).GetLevelData(1));
            Assert.True(data.BuildingTreeData.GetNumAvailable(1, building) >= 0, item.itemId);
        }
    }

    [Fact]
    public void J53_CrystalsBuyTheMissingResourceAndTheServerAgrees()
    {
        World world = Harness.HomeWorld();
        PlayerState me = Player.Instance.UserState;
        InventoryDto inventory = me.Dto.Inventory;
        int crystals = inventory.Crystal, gold = inventory.GoldDust;

        // As UIPurchaser.OnUseCrystalClick covers a price 400 gold dust above what is held.
        int missing = 400;
        int crystal = CrystalHelper.CalculateResourceCost(eItemTypeId.ITY_GOLD_DUST, missing);
        Assert.True(InventoryHelper.CanAdd(me.Dto.Id, inventory, me.InventoryMax, eItemTypeId.ITY_CRYSTAL, -crystal));
        Assert.True(InventoryHelper.Add(me.Dto.Id, inventory, me.InventoryMax, eItemTypeId.ITY_CRYSTAL, -crystal, "UIPurchaser_OnUseCrystalClick"));
        Assert.True(InventoryHelper.Add(me.Dto.Id, inventory, me.InventoryMax, eItemTypeId.ITY_GOLD_DUST, missing, "UIPurchaser_OnUseCrystalClick", true));
        world.FlushCommands(new ConvertCrystalToResourceCommandDto
        {
            Crystal = crystal, ToItemTypeId = (int)eItemTypeId.ITY_GOLD_DUST, ToAmount = missing
        }, world.Clock.Ticks);
        Harness.RunUntil(() => world.IsCommandSynced());

        Assert.Equal(crystals - crystal, inventory.Crystal);
        Assert.Equal(gold + missing, inventory.GoldDust);
        InventoryDto stored = ServerInventory();
        Assert.Equal(inventory.Crystal, stored.Crystal);
        Assert.Equal(inventory.GoldDust, stored.GoldDust);
    }

    /// <summary>Below the first point the first price; on a point its price; between points the line, cut to whole crystals.</summary>
    [Fact]
    public void J53_CrystalPricesFollowEachResourcesCurve()
    {
        Assert.Equal(1, CrystalHelper.CalculateResourceCost(eItemTypeId.ITY_ESSENCE, 0));
        Assert.Equal(26, CrystalHelper.CalculateResourceCost(eItemTypeId.ITY_GOLD_DUST, 10000));
        Assert.Equal(2, CrystalHelper.CalculateResourceCost(eItemTypeId.ITY_GOLD_DUST, 400));
        Assert.Equal(26, CrystalHelper.CalculateResourceCost(eItemTypeId.ITY_RAINBOWESSENCE, 100));
        Assert.Equal(0, CrystalHelper.CalculateResourceCost(eItemTypeId.ITY_CRYSTAL, 100));
    }

    [Fact]
    public void J53_ConversionRefusedWithoutEnoughCrystalsOrRoom()
    {
        Harness.Home();
        PlayerState me = Player.Instance.UserState;
        me.RefreshInventoryMax();
        InventoryDto inventory = me.Dto.Inventory;
        Assert.False(InventoryHelper.CanAdd(me.Dto.Id, inventory, me.InventoryMax, eItemTypeId.ITY_CRYSTAL, -(inventory.Crystal + 1)));
        int room = me.InventoryMax.GoldDustMax - inventory.GoldDust;
        Assert.False(InventoryHelper.Add(me.Dto.Id, inventory, me.InventoryMax, eItemTypeId.ITY_GOLD_DUST, room + 1, "UIPurchaser_OnUseCrystalClick"));
        Assert.Equal(1000, inventory.GoldDust);
    }

    [Fact]
    public void J54_ImmunityShieldBoughtWithCrystalsProtectsForTheSpellsDuration()
    {
        World world = Harness.HomeWorld();
        GameData.Data data = GameData.Instance.data;
        PlayerState me = Player.Instance.UserState;
        ShopData.ShopItem shield = data.ShopData.data[(int)eShop_CategoryId.SCT_IMMUNITY].Single();
        eSpellId spell;
        DrUtils.GetEnum(out spell, shield.itemId);
        Assert.True(PlayerDtoHelper.HasImmunitySpellCooldowned(me.Dto, spell, world.Clock.Ticks, data));

        // As UIShop_ShopPanel.OnItemClick_PurchaseImmunitySpell_Check pays, asks, and applies the answer.
        long left = me.GetImmunityTicksLeft();
        Assert.True(InventoryHelper.Add(me.Dto.Id, me.Dto.Inventory, me.InventoryMax, shield.payType, -(int)shield.payAmount, "ShopPanel_OnItemClick_PurchaseImmunitySpell_Check"));
        var answer = Account.Call<MakePurchaseResponseDto>(cb => Connection.Instance.Server.MakePurchase(shield.category.ToString(), shield.id.ToString(), cb));
        Assert.Equal(OperationStatus.Success, answer.Status);
        me.Dto.Immunity = answer.Immunity;

        long duration = SpellHelper.GetImmunityDurationTicks(spell, 1, data);
        Assert.Equal(24, TimeSpan.FromTicks(duration).TotalHours);
        Assert.InRange(me.GetImmunityTicksLeft(), left + duration - TimeSpan.TicksPerMinute, left + duration + TimeSpan.TicksPerMinute);
        Assert.False(PlayerDtoHelper.HasImmunitySpellCooldowned(me.Dto, spell, world.Clock.Ticks, data));
        Assert.Equal(me.Dto.Inventory.Crystal, ServerInventory().Crystal);
    }

    [Fact]
    public void J55_StoreSellsNothingSoNoCrystalsAreCredited()
    {
        Harness.HomeWorld();
        int crystals = Player.Instance.UserState.Dto.Inventory.Crystal;
        UIShop.InitializeStoreKit();
        StandIn.RunFrame();
        Harness.TakeLog();

        UIShop.PurchaseProduct(CrystalPack().id.ToString());
        for (int i = 0; i < 5; i++)
        {
            StandIn.RunFrame();
        }
        string log = Harness.TakeLog();
        Assert.Contains("Unknown product: " + ShopData.ProductIdPrefix + "." + CrystalPack().id, log);
        Assert.DoesNotContain("verifypayment", log);
        Assert.Equal(crystals, Player.Instance.UserState.Dto.Inventory.Crystal);
    }

    [Fact]
    public void J55_PaidPurchaseRefusedByTheServerCreditsNothingAndFreesTheInput()
    {
        Harness.HomeWorld();
        SessionJobs.AddInputManager();
        GameStateManager.Instance.Flush(); // the shop is used over the home base, not over the login
        int crystals = Player.Instance.UserState.Dto.Inventory.Crystal;
        string product = ShopData.ProductIdPrefix + "." + CrystalPack().id;
        StoreKitBinding.StandInTestPurchase = new StoreKitTransaction { productIdentifier = product, base64EncodedTransactionReceipt = "cmVjZWlwdA==" };
        try
        {
            UIShop.InitializeStoreKit();
            StandIn.RunFrame();
            UIShop.PurchaseProduct(CrystalPack().id.ToString());
            StandIn.RunFrame();
            Assert.IsType<BlockInputGameState>(GameStateManager.Instance.CurrentGameState);

            string log = string.Empty;
            Harness.RunUntil(() => (log += Harness.TakeLog()).Contains("[Store] Verification Failed."));
            StandIn.RunFrame();
            Assert.Contains("[Server] verifypayment", log);
            Assert.IsNotType<BlockInputGameState>(GameStateManager.Instance.CurrentGameState);
            Assert.Equal(crystals, Player.Instance.UserState.Dto.Inventory.Crystal);
        }
        finally
        {
            StoreKitBinding.StandInTestPurchase = null;
        }
    }
}
