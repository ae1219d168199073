/*
 * Works out how much gold dust, essence and rainbow essence an attacker can loot from the
 * defender's buildings and how much each hit yields. Initialize must run first. For PVE it spreads
 * the defender's inventory evenly over the health of every loot-holding building. For PVP it sums
 * per-building amounts by source (tree of life, storage, production), applies steal percentages,
 * caps and a tree-of-life level multiplier, and writes the totals back into the defender's
 * inventory. It then records each building's loot per hitpoint in StructureLootTracker. Deduct
 * converts the damage dealt to a building into looted amounts using the per-hitpoint ratios for
 * PVE or the tracker for PVP.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using System.Collections.Generic;

public class LootCalculator
{
    /// <summary>
    /// Indices into the per-source arrays. COUNT sizes those arrays and also marks "no source",
    /// which GatherAvailableLoot returns only for buildings that callers have already filtered out
    /// with HasLoot.
    /// </summary>
    private enum eLootSource
    {
        eTreeOfLife = 0,
        eStorage,
        eProduction,
        COUNT
    };

    private long BattleStartTicks;
    private float TreeOfLifeMultiplier;
    private bool TreeOfLifeAdvantage;
    private int[] GoldAvailable = new int[(int)eLootSource.COUNT];
    private int[] EssenceAvailable = new int[(int)eLootSource.COUNT];
    private int[] REssenceAvailable = new int[(int)eLootSource.COUNT];
    /// <summary>
    /// Loot per hitpoint across all buildings able to hold that resource; Deduct's PVE path
    /// multiplies by these.
    /// </summary>
    private float GoldDustLootRatio;
    private float EssenceLootRatio;
    private float REssenceLootRatio;
    private bool IsPVE;

    public int AvailableGoldDust { get; private set;  }
    public int AvailableEssence { get; private set; }
    public int AvailableREssence { get; private set; }

    /// <summary>
    /// StructureLootTracker exists only for PVP; Deduct's PVE path never reads it.
    /// </summary>
    public void Initialize(long battleStartTicks, bool isPVE)
    {
        BattleStartTicks = battleStartTicks;
        IsPVE = isPVE;

        if (isPVE)
        {
            StructureLootTracker = null;
            InitializePVE();
        }
        else
        {
            StructureLootTracker = new Dictionary<string, StructureLoot>();
            InitializePVP();
        }
    }

    private void InitializePVE()
    {
        // pve battles have a set availalbe, since defender loss doesnt matter
        float totalGolddust = 0;
        float totalEssence = 0;
        float totalREssence = 0;

        // PVE makes the defender's whole inventory available, with no steal percentage or cap
        // applied.
        AvailableGoldDust = Player.Instance.MapState.Dto.Inventory.GoldDust;
        AvailableEssence = Player.Instance.MapState.Dto.Inventory.Essence;
        AvailableREssence = Player.Instance.MapState.Dto.Inventory.RainbowEssence;

        foreach (BuildingEntity bd in World.Instance.Buildings)
        {
            if (!HasLoot(bd)) continue;

            float golddust = 0;
            float essence = 0;
            float ressence = 0;

            GetResourceLootByEntity(bd, out golddust, out essence, out ressence);

            totalGolddust = totalGolddust + (bd.Health.Amount * golddust);
            totalEssence = totalEssence + (bd.Health.Amount * essence);
            totalREssence = totalREssence + (bd.Health.Amount * ressence);
        }

        // With 1000 gold dust available and two gold-capable buildings at 300 and 200 health, the
        // ratio is 1000 / 500 = 2 gold per hitpoint.
        GoldDustLootRatio = totalGolddust > 0 ? AvailableGoldDust / totalGolddust : 0;
        EssenceLootRatio = totalEssence > 0 ? AvailableEssence / totalEssence : 0;
        REssenceLootRatio = totalREssence > 0 ? AvailableREssence / totalREssence : 0;
    }

    /// <summary>
    /// Per-building loot still left (g, e, re) and loot per hitpoint (ratg, rate, ratre), fixed
    /// when the entry is created.
    /// </summary>
    class StructureLoot
    {
        public float g, e, re;
        public float ratg, rate, ratre;
    }

    private Dictionary<string,StructureLoot> StructureLootTracker;

    /// <summary>
    /// Runs in two passes. The first computes the capped totals and stores them in the defender's
    /// inventory. The second reads per-building amounts after the inventory helper recalculates, so
    /// each building's loot reflects those totals. CalculateTreeOfLifeMultiplier must run first,
    /// because CalculateProduction reads TreeOfLifeMultiplier.
    /// </summary>
    private void InitializePVP()
    {
        CalculateTreeOfLifeMultiplier();

        InventoryDto inv = Player.Instance.MapState.Dto.Inventory;

        // Get the pillage params
        float maxStealAsPercentage = GameDefinitions.DEF_PLAYER_BATTLE_MAX_RES_STORAGE_STEAL_PERCENT / 100f;
        float maxStealAsPercentageOfREssence = GameDefinitions.DEF_PLAYER_BATTLE_MAX_RES_STORAGE_STEAL_PERCENT_RAINBOW_ESSENCE / 100f;
        int maxStealAmt = (int)GameDefinitions.DEF_PLAYER_BATTLE_MAX_RES_STORAGE_STEAL_AMT;
        int maxStealAmtOfREssence = (int)GameDefinitions.DEF_PLAYER_BATTLE_MAX_RES_STORAGE_STEAL_AMT_RAINBOW_ESSENCE;

        // Calculate Tree of Life's percentage
        float toLStealAsPercentage = GameDefinitions.DEF_PLAYER_BATTLE_MAX_TREE_OF_LIFE_STEAL_PERCENT / 100f;
        // The tree-of-life share is scaled by the multiplier only when the attacker's tree is
        // higher-level; the storage share below is always scaled.
        toLStealAsPercentage *= TreeOfLifeAdvantage ? TreeOfLifeMultiplier : 1;

        // Fill values of loots
        foreach (BuildingEntity bd in World.Instance.Buildings)
        {
            int golddust = 0;
            int essence = 0;
            int ressence = 0;

            if (!HasLoot(bd)) continue;

            eLootSource lootSource;
            GatherAvailableLoot(bd, out golddust, out essence, out ressence, out lootSource);

            GoldAvailable[(int)lootSource] += golddust;
            EssenceAvailable[(int)lootSource] += essence;
            REssenceAvailable[(int)lootSource] += ressence;
        }

        // Storage is capped before the multiplier. If the percentage were 20% of 10000 stored
        // (2000) and the cap 1500, then 1500 times a 1.1 multiplier gives 1650. Production is
        // added whole because CalculateProduction already applied its percentage.
        AvailableGoldDust = (int)(GoldAvailable[(int)eLootSource.eTreeOfLife] * toLStealAsPercentage) +
                            (int)(Mathf.Clamp(maxStealAsPercentage * GoldAvailable[(int)eLootSource.eStorage], 0, maxStealAmt) * TreeOfLifeMultiplier) +
                            GoldAvailable[(int)eLootSource.eProduction];

        AvailableEssence = (int)(EssenceAvailable[(int)eLootSource.eTreeOfLife] * toLStealAsPercentage) +
                            (int)(Mathf.Clamp(maxStealAsPercentage * EssenceAvailable[(int)eLootSource.eStorage], 0, maxStealAmt) * TreeOfLifeMultiplier) +
                            EssenceAvailable[(int)eLootSource.eProduction];

        AvailableREssence = (int)(REssenceAvailable[(int)eLootSource.eTreeOfLife] * toLStealAsPercentage) +
                            (int)(Mathf.Clamp(maxStealAsPercentageOfREssence * REssenceAvailable[(int)eLootSource.eStorage], 0, maxStealAmtOfREssence) * TreeOfLifeMultiplier) +
                            REssenceAvailable[(int)eLootSource.eProduction];


        // The per-building storage getters read from this inventory, so writing the capped totals
        // here changes what the second pass gathers for each building.
        inv.GoldDust = AvailableGoldDust;
        inv.Essence = AvailableEssence;
        inv.RainbowEssence = AvailableREssence;

        // Recalculate this for the building entities.
        Player.Instance.MapState.InventoryHelper.Calculate(Player.Instance.MapState.Dto);

        float totalGolddust = 0;
        float totalEssence = 0;
        float totalREssence = 0;

        // Recalculates the rates for entities' rates only
        foreach (BuildingEntity bd in World.Instance.Buildings)
        {
            int golddust = 0;
            int essence = 0;
            int ressence = 0;

            if (!HasLoot(bd)) continue;

            eLootSource lootSource;
            GatherAvailableLoot(bd, out golddust, out essence, out ressence, out lootSource);

            // A building holding 200 gold dust at 400 health gets ratg 0.5, so each hitpoint
            // yields half a gold dust.
            StructureLootTracker.Add(bd.Dto.Id, new StructureLoot
            {
                g = golddust,
                e = essence,
                re = ressence,
                ratg = (float)golddust / bd.Health.Amount,
                rate = (float)essence / bd.Health.Amount,
                ratre = (float)ressence / bd.Health.Amount
            });

            float golddustRate = 0;
            float essenceRate = 0;
            float ressenceRate = 0;

            GetResourceLootByEntity(bd, out golddustRate, out essenceRate, out ressenceRate);

            totalGolddust += bd.Health.Amount * golddustRate;
            totalEssence += bd.Health.Amount * essenceRate;
            totalREssence += bd.Health.Amount * ressenceRate;
        }

        //only assign the rates if they are valid
        if (totalGolddust > 0) GoldDustLootRatio = AvailableGoldDust / totalGolddust;
        if (totalEssence > 0) EssenceLootRatio = AvailableEssence / totalEssence;
        if (totalREssence > 0) REssenceLootRatio = AvailableREssence / totalREssence;
    }

    /// <summary>
    /// diff is defender level minus attacker level. Attacker 7 and defender 5 give -2, which
    /// selects PBL_TREELV_DIFF_LOWER_2 / 100. Differences beyond -4 or 3 share the end values, and
    /// any diff that matches no branch keeps 1.
    /// </summary>
    private void CalculateTreeOfLifeMultiplier()
    {
        int townHallLvl = GetTreeOfLifeLevel(Player.Instance.UserState.Dto.World);
        int homeHallLvl = GetTreeOfLifeLevel(Player.Instance.MapState.Dto.World);

        int diff = homeHallLvl - townHallLvl;

        TreeOfLifeMultiplier = 1;

        if (diff <= -4)
        {
            TreeOfLifeMultiplier = PlayerBattleLoot.PBL_TREELV_DIFF_LOWER_4 / 100.0f; 
        }
        else if (diff == -3)
        {
            TreeOfLifeMultiplier = PlayerBattleLoot.PBL_TREELV_DIFF_LOWER_3 / 100.0f;
        }
        else if (diff == -2)
        {
            TreeOfLifeMultiplier = PlayerBattleLoot.PBL_TREELV_DIFF_LOWER_2 / 100.0f;
        }
        else if (diff == -1)
        {
            TreeOfLifeMultiplier = PlayerBattleLoot.PBL_TREELV_DIFF_LOWER_1 / 100.0f;
        }
        else if (diff == 0)
        {
            TreeOfLifeMultiplier = PlayerBattleLoot.PBL_TREELV_DIFF_HIGHER_0 / 100.0f;
        }
        else if (diff == 1)
        {
            TreeOfLifeMultiplier = PlayerBattleLoot.PBL_TREELV_DIFF_HIGHER_1 / 100.0f;
        }
        else if (diff == 2)
        {
            TreeOfLifeMultiplier = PlayerBattleLoot.PBL_TREELV_DIFF_HIGHER_2 / 100.0f;
        }
        else if (diff >= 3)
        {
            TreeOfLifeMultiplier = PlayerBattleLoot.PBL_TREELV_DIFF_HIGHER_3 / 100.0f;
        }

        // True only when the attacker's tree outranks the defender's.
        TreeOfLifeAdvantage = townHallLvl > homeHallLvl;
    }

    /// <summary>
    /// Returns the level of the first tree-of-life entity found, or 1 with a warning when none
    /// exists.
    /// </summary>
    private int GetTreeOfLifeLevel(WorldDto dto)
    {
        string treeId = eEntityAssetId.BBS_TREE_OF_LIFE.ToString();

        foreach (WorldEntityDto ed in dto.Entities)
        {
            if (ed.AssetId != treeId) continue;
            return ed.Level;
        }

        UniversalLogger.LogWarning("All maps should ALWAYS have a tree of life unless its the PVE map");
        return 1;
    }

    /// <summary>
    /// Level-0 and removed buildings never have loot. Otherwise a building qualifies when its first
    /// or second storage slot holds any of the three resources; the third slot is not checked here.
    /// </summary>
    public bool HasLoot(BuildingEntity target)
    {
        if (target.Level == 0) return false;
        BuildingFunctionData.Data fd = target.GetBuildFuncData();
        // A storage or production building is destroyed, or does not have loot
        return (target.Dto.State != WorldEntityState.Removed &&
                (fd.storage1.type == eItemTypeId.ITY_GOLD_DUST || fd.storage1.type == eItemTypeId.ITY_ESSENCE || fd.storage1.type == eItemTypeId.ITY_RAINBOWESSENCE ||
                fd.storage2.type == eItemTypeId.ITY_GOLD_DUST || fd.storage2.type == eItemTypeId.ITY_ESSENCE || fd.storage2.type == eItemTypeId.ITY_RAINBOWESSENCE));
    }

    /// <summary>
    /// Checked in order: a tree of life counts as tree-of-life loot even if it also produces, then
    /// any producer, then storage.
    /// </summary>
    private void GatherAvailableLoot(BuildingEntity target, out int golddust, out int essence, out int ressence, out eLootSource source)
    {
        golddust = 0;
        essence = 0;
        ressence = 0;
        source = eLootSource.COUNT;

        if (!HasLoot(target)) return;

        // Tree of Life
        if (target.assetId == eEntityAssetId.BBS_TREE_OF_LIFE)
        {
            source = eLootSource.eTreeOfLife;
            CalculateTreeOfLife(target, out golddust, out essence, out ressence);
            return;
        }

        // Resource Generator, Significantly better than a storage
        if (target.GetBuildFuncData().produceType != eItemTypeId.NULL)
        {
            source = eLootSource.eProduction;
            CalculateProduction(target, out golddust, out essence, out ressence);
            return;
        }

        // Storage building
        source = eLootSource.eStorage;
        CalculateStorage(target, out golddust, out essence, out ressence);
    }

    /// <summary>
    /// Reads the defender's per-building storage, which in PVP's second pass reflects the totals
    /// written back into the inventory.
    /// </summary>
    private void CalculateTreeOfLife(BuildingEntity target, out int golddust, out int essence, out int ressence)
    {
        golddust = Player.Instance.MapState.InventoryHelper.GetGoldStorage(target.Uid);
        essence = Player.Instance.MapState.InventoryHelper.GetEssenceStorage(target.Uid);
        ressence = Player.Instance.MapState.InventoryHelper.GetRainbowEssenceStorage(target.Uid);
    }

    private void CalculateStorage(BuildingEntity target, out int golddust, out int essence, out int ressence)
    {
        InventoryCommon InventoryHelper = Player.Instance.MapState.InventoryHelper;
        golddust = InventoryHelper.GetGoldStorage(target.Uid);
        essence = InventoryHelper.GetEssenceStorage(target.Uid);
        ressence = InventoryHelper.GetRainbowEssenceStorage(target.Uid);
    }

    /// <summary>
    /// Loot is a share of what was produced. If the percentage were 50 and the multiplier 1.2, 400
    /// produced gives 400 * 0.6 = 240; the int cast drops any fraction.
    /// </summary>
    private void CalculateProduction(BuildingEntity target, out int golddust, out int essence, out int ressence)
    {
        float productionAsIndividualStealPercentage =  GameDefinitions.DEF_PLAYER_BATTLE_MAX_RES_PRODUCE_STEAL_PERCENT / 100.0f * TreeOfLifeMultiplier;
        float productionAsIndividualREssenceStealPercentage = GameDefinitions.DEF_PLAYER_BATTLE_MAX_RES_PRODUCE_STEAL_PERCENT_RAINBOW_ESSENCE / 100.0f * TreeOfLifeMultiplier;

        // dont leave anything
        golddust = essence = ressence = 0;

        //produce amount for the time between battle start and last save 
        int produced = target.data.ProduceAmount(BattleStartTicks);

        // add produced to application
        if (target.data.GetBuildFunData().produceType == eItemTypeId.ITY_ESSENCE)
        {
            essence = (int)(produced * productionAsIndividualStealPercentage);
        }
        else if (target.data.GetBuildFunData().produceType == eItemTypeId.ITY_GOLD_DUST)
        {
            golddust = (int)(produced * productionAsIndividualStealPercentage);
        }
        else if (target.data.GetBuildFunData().produceType == eItemTypeId.ITY_RAINBOWESSENCE)
        {
            ressence = (int)(produced * productionAsIndividualREssenceStealPercentage);
        }
    }

    /// <summary>
    /// Outputs 1 or 0 per resource, so health times this value sums the health of only the
    /// buildings able to hold that resource.
    /// </summary>
    private void GetResourceLootByEntity(BuildingEntity building, out float golddust, out float essence, out float ressence)
    {
        golddust = CanStoreResource(eItemTypeId.ITY_GOLD_DUST, building) ? 1 : 0;
        essence = CanStoreResource(eItemTypeId.ITY_ESSENCE, building) ? 1 : 0;
        ressence = CanStoreResource(eItemTypeId.ITY_RAINBOWESSENCE, building) ? 1 : 0;
    }

    // damage has been applied to this target, calculate amount that was looted
    public void Deduct(BuildingEntity building, float hitpoints, out float golddust, out float essence, out float ressence)
    {
        // Every output starts at 0, so null or loot-less buildings yield nothing.
        golddust = essence = ressence = 0;

        if (building == null) return;

        if (!HasLoot(building)) return;

        float lootGoldDust = 0;
        float lootEssence = 0;
        float lootREssence = 0;

        if (IsPVE)
        {
            // Two gold dust per hitpoint and a 50-hitpoint hit give 100 gold dust.
            GetResourceLootByEntity(building, out lootGoldDust, out lootEssence, out lootREssence);
            golddust = lootGoldDust * hitpoints * GoldDustLootRatio;
            essence = lootEssence * hitpoints * EssenceLootRatio;
            ressence = lootREssence * hitpoints * REssenceLootRatio;
        }
        else
        {
            // PVP reads the building's own entry created in InitializePVP.
            StructureLoot loot = StructureLootTracker[building.Dto.Id];

            if (loot != null)
            {
                // Each hit rounds up. With ratg 0.5 and 30 hitpoints, 15 is returned and 200 left
                // drops to 185. The returned amount is not limited to what remains: g 5 and a 15
                // result returns 15 and leaves g at 0. Once g reaches 0, later hits yield 0.
                golddust = Mathf.Ceil(loot.g > 0 ? hitpoints * loot.ratg : 0);
                loot.g = Mathf.Clamp(loot.g - golddust, 0, loot.g);

                essence = Mathf.Ceil(loot.e > 0 ? hitpoints * loot.rate : 0);
                loot.e = Mathf.Clamp(loot.e - essence, 0, loot.e);

                ressence = Mathf.Ceil(loot.re > 0 ? hitpoints * loot.ratre : 0);
                loot.re = Mathf.Clamp(loot.re - ressence, 0, loot.re);
            }
        }
    }

    /// <summary>
    /// Checks all three storage slots for the given resource.
    /// </summary>
    bool CanStoreResource(eItemTypeId type, BuildingEntity building)
    {
        BuildingFunctionData.Data fd = building.GetBuildFuncData();
        return (fd.storage1.type == type || fd.storage2.type == type ||fd.storage3.type == type);
    }
}
