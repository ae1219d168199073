using System;
using System.Linq;
using TelreVo;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;
using Xunit;

/// <summary>Shop, crystals and in-app purchase.</summary>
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
            .First(i => i.payType == eItemTypeId.ITY_US_CURRENCY);
    }

    /// <summary>The immunity tab open on the home scene's HUD, its tiles started; the shield's tile.</summary>
    static UIShop_ShopItem ShieldTile(eShop_Id shieldId = eShop_Id.SHP_ONE_DAY_IMMUNITY)
    {
        UIShop shop = Scene.Home().shop;
        shop.PreLoad();
        shop.OpenCategory(eShop_CategoryId.SCT_IMMUNITY);
        StandIn.RunFrame();
        return shop.GetCurrentShopPanel().GetMenuItemByShopId(shieldId);
    }

    [Fact]
    public void ShopTabsListTheirItemsOnPricedTiles()
    {
        Harness.HomeWorld();

        // The shield's tile is priced from its spell's level-1 requirement: the shop's 100 crystals.
        UIShop_ShopItem shield = ShieldTile();
        UIShop shop = UIMain.Instance.shop;
        Assert.Equal(shield.data.payAmount.ToString(), shield.resourceLabel.label.GetText());
        Assert.True(shield.canBuy);
        // The 3-day and one-week shields beside it are priced the same way.
        foreach (eShop_Id id in new[] { eShop_Id.SHP_THREE_DAY_IMMUNITY, eShop_Id.SHP_ONE_WEEK_IMMUNITY })
        {
            UIShop_ShopItem tile = shop.GetCurrentShopPanel().GetMenuItemByShopId(id);
            Assert.Equal(tile.data.payAmount.ToString(), tile.resourceLabel.label.GetText());
        }

        // A resource pack costs the crystals of what it adds; a building its first level, while the tree allows one more.
        InventoryMax max = Player.Instance.UserState.InventoryMax;
        shop.OpenCategory(eShop_CategoryId.SCT_SPECIAL);
        Assert.All(new[] { eShop_Id.SHP_CRYSTAL_HANDFUL, eShop_Id.SHP_CRYSTAL_HEAP, eShop_Id.SHP_CRYSTAL_BAG, eShop_Id.SHP_CRYSTAL_SACK, eShop_Id.SHP_CRYSTAL_BOX, eShop_Id.SHP_CRYSTAL_CHEST },
            id => Assert.NotNull(shop.GetCurrentShopPanel().GetMenuItemByShopId(id)));
        UIShop_ShopItem gold = shop.GetCurrentShopPanel().GetMenuItemByShopId(eShop_Id.SHP_GOLDDUST_10_PERCENT);
        Assert.Equal(CrystalHelper.CalculateResourceCost(eItemTypeId.ITY_GOLD_DUST, max.GoldDustMax / 10), gold.crystalAmount);
        shop.OpenCategory(eShop_CategoryId.SCT_TROOP);
        UIShop_ShopItem shed = shop.GetCurrentShopPanel().GetMenuItemByAssetId(eEntityAssetId.BBS_TRAINING_SHED);
        Assert.Equal("200", shed.resourceLabel.label.GetText());
        Assert.Equal(GameData.Instance.data.ShopData.data[(int)eShop_CategoryId.SCT_TROOP].Count,
            shop.GetCurrentShopPanel().transform.Cast<Transform>().Count(t => t.GetComponent<UIShop_ShopItem>() != null && t.gameObject.activeSelf));

        // At the Legionnaire's rating the Decorations page sells its rating decoration, and counts it with the three
        // ranks below it as new.
        Player.Instance.UserState.Dto.RatingReadOnly = Player.Instance.UserState.Summary.Rating = 1200;
        shop.PreLoad();
        shop.OpenCategory(eShop_CategoryId.SCT_DECORATIONS);
        UIShop_ShopItem deco = shop.GetCurrentShopPanel().GetMenuItemByAssetId(eEntityAssetId.BBS_RATING_AOI_DECO00_LEGIONNAIRE);
        Assert.True(deco.canBuy);
        Assert.Equal("2000", deco.resourceLabel.label.GetText());
        Assert.Equal(4, shop.categoryPanel.NewItemCount(eShop_CategoryId.SCT_DECORATIONS));
    }

    [Fact]
    public void CrystalsBuyTheMissingResourceAndTheServerAgrees()
    {
        World world = Harness.HomeWorld();
        UIPurchaser purchaser = Scene.Home().purchaser;
        StandIn.RunFrame();
        InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
        int crystals = inventory.Crystal, gold = inventory.GoldDust;

        // A price 400 gold dust above what is held: the purchaser offers the missing dust for crystals.
        bool? paid = null;
        purchaser.Check(eItemTypeId.ITY_GOLD_DUST, gold + 400, ok => paid = ok);
        Assert.True(purchaser.gameObject.activeSelf);
        Scene.Click(purchaser.useCrystalButton);
        Harness.RunUntil(() => world.IsCommandSynced());

        Assert.True(paid);
        Assert.Equal(crystals - CrystalHelper.CalculateResourceCost(eItemTypeId.ITY_GOLD_DUST, 400), inventory.Crystal);
        Assert.Equal(gold + 400, inventory.GoldDust);
        InventoryDto stored = ServerInventory();
        Assert.Equal(inventory.Crystal, stored.Crystal);
        Assert.Equal(inventory.GoldDust, stored.GoldDust);
    }

    /// <summary>Below the first point the first price; on a point its price; between points the line, cut to whole crystals.</summary>
    [Fact]
    public void CrystalPricesFollowEachResourcesCurve()
    {
        Assert.Equal(1, CrystalHelper.CalculateResourceCost(eItemTypeId.ITY_ESSENCE, 0));
        Assert.Equal(26, CrystalHelper.CalculateResourceCost(eItemTypeId.ITY_GOLD_DUST, 10000));
        Assert.Equal(2, CrystalHelper.CalculateResourceCost(eItemTypeId.ITY_GOLD_DUST, 400));
        Assert.Equal(26, CrystalHelper.CalculateResourceCost(eItemTypeId.ITY_RAINBOWESSENCE, 100));
        Assert.Equal(0, CrystalHelper.CalculateResourceCost(eItemTypeId.ITY_CRYSTAL, 100));
    }

    [Fact]
    public void ConversionRefusedWithoutEnoughCrystalsOrRoom()
    {
        Harness.Home();
        PlayerState me = Player.Instance.UserState;
        me.RefreshInventoryMax();
        InventoryDto inventory = me.Dto.Inventory;
        Assert.False(InventoryHelper.CanAdd(me.Dto.Id, inventory, me.InventoryMax, eItemTypeId.ITY_CRYSTAL, -(inventory.Crystal + 1)));
        int gold = inventory.GoldDust, room = me.InventoryMax.GoldDustMax - gold;
        Assert.False(InventoryHelper.Add(me.Dto.Id, inventory, me.InventoryMax, eItemTypeId.ITY_GOLD_DUST, room + 1, "UIPurchaser_OnUseCrystalClick"));
        Assert.Equal(gold, inventory.GoldDust);
    }

    /// <summary>What the log tells of a shield of those hours bought: a new one, or one added to the immunity still left.</summary>
    static string ShieldNotice(long left, int hours = 24)
    {
        return string.Format(GameData.Instance.data.Localization.Get(left > 0 ? eLocalizationId.MSG_GEN_IMMUNITY_2 : eLocalizationId.MSG_GEN_IMMUNITY_1), hours);
    }

    [Fact]
    public void ImmunityShieldBoughtWithCrystalsProtectsForTheSpellsDuration()
    {
        Harness.HomeWorld();
        UIShop_ShopItem shield = ShieldTile(eShop_Id.SHP_THREE_DAY_IMMUNITY);
        PlayerState me = Player.Instance.UserState;
        int crystals = me.Dto.Inventory.Crystal;
        long left = me.GetImmunityTicksLeft(); // the freshman shield the tutorial gave

        // The tile asks first; OK pays through the purchaser and asks the server.
        Scene.Click(shield);
        Scene.Click(GUIController.Instance.ModalPopup.btnOkay);
        Harness.RunUntil(() => me.GetImmunityTicksLeft() > left);

        eSpellId spell;
        Assert.True(shield.IsImmunitySpell(out spell));
        long duration = SpellHelper.GetImmunityDurationTicks(spell, 1, GameData.Instance.data);
        Assert.Equal(72, TimeSpan.FromTicks(duration).TotalHours);
        Assert.InRange(me.GetImmunityTicksLeft(), left + duration - TimeSpan.TicksPerMinute, left + duration + TimeSpan.TicksPerMinute);
        Assert.Contains(ShieldNotice(left, 72), UIStatic.Instance.logger.ToString());
        Assert.False(shield.canBuy);
        Assert.Equal(crystals - (int)shield.data.payAmount, me.Dto.Inventory.Crystal);
        Assert.Equal(me.Dto.Inventory.Crystal, ServerInventory().Crystal);
    }

    /// <summary>A purchase the server refuses (here: it holds fewer crystals than the client shows) reboots the game, and nothing is granted.</summary>
    [Fact]
    public void RefusedPurchaseRebootsWithoutGrantingTheShield()
    {
        Harness.HomeWorld();
        UIShop_ShopItem shield = ShieldTile();
        PlayerState me = Player.Instance.UserState;
        long left = me.GetImmunityTicksLeft();
        Harness.Send(new ConvertCrystalToResourceCommandDto { Crystal = me.Dto.Inventory.Crystal });

        Scene.Click(shield);
        Scene.Click(GUIController.Instance.ModalPopup.btnOkay);
        string log = string.Empty;
        Harness.RunUntil(() => (log += Harness.TakeLog()).Contains("[Application] LoadLevel Boot"));
        Assert.Equal(0, me.GetImmunityTicksLeft());
        Assert.DoesNotContain(ShieldNotice(left), UIStatic.Instance.logger.ToString());
    }

    [Fact]
    public void StoreSellsNothingSoNoCrystalsAreCredited()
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
    public void PaidPurchaseRefusedByTheServerCreditsNothingAndFreesTheInput()
    {
        Harness.HomeWorld();
        Scene.Home();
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
