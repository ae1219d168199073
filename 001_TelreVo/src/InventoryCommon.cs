/*
 * Works out how much gold dust, essence and rainbow essence the player's buildings can hold, and
 * spreads the inventory across them. Calculate sums each building's capacity through
 * GetBuildingMaxCapacity and GetCapFromStorage, keeps one StorageTracker per storing building,
 * clamps the inventory to the totals, then calls DistributeResource for each type. The
 * per-building getters read those trackers, so they reflect the last Calculate. Static helpers
 * classify function data as storage and edit troop tables indexed from the first character asset
 * id.
 */
using System;
using System.Collections.Generic;

using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;


public class InventoryCommon
{
    /// <summary>
    /// Holds the fill and cap of one building; slots 0, 1 and 2 are gold dust, essence and rainbow
    /// essence throughout.
    /// </summary>
    public class StorageTracker
	{
		public string EntityId;
		public int[] RsAmt;
		public int[] RsMax;

		public StorageTracker(string id, int maxG, int maxE, int maxRE)
		{
			EntityId = id;
			RsMax = new int[] { maxG, maxE, maxRE };
			RsAmt = new int[3];
		}

		public int GoldDust { get { return RsAmt[0];} }
		public int Essence { get { return RsAmt[1];} }
		public int REssence { get { return RsAmt[2];} }

		public int AddGold(int amt)
		{
				return Add(0, amt);
		}

		public int AddEssence(int amt)
		{
				return Add(1, amt);
		}

		public int AddREssence(int amt)
		{
				return Add(2, amt);
		}

		/// <summary>
		/// Adds up to the free room in a slot and returns how much was taken; e.g. with cap 100 and
		/// 80 held, adding 50 leaves 100 and returns 20. A zero cap or a full slot takes nothing.
		/// </summary>
		private int Add(int index, int amt) {
			if (RsMax[index] == 0)
				return 0;

			if (RsMax[index] == RsAmt[index])
				return 0;

			if (RsAmt[index] + amt <= RsMax[index])
			{
				RsAmt[index] += amt;
				return amt;
			}

			int rest = RsAmt[index] + amt - RsMax[index];
			RsAmt[index] = RsMax[index];
			return amt - rest;
		}

		/// <summary>
		/// Fraction of combined capacity in use across the three types, e.g. 150 held of 600 gives
		/// 0.25.
		/// </summary>
		public float PercentFilled() {
			float total = RsAmt[0] + RsAmt[1] + RsAmt[2];
			float total_cap = RsMax[0] + RsMax[1] + RsMax[2];
			return total / total_cap;
		}

	}

	public InventoryCommon(BuildingFunctionData funcData) {
		storageData = new List<StorageTracker> ();
		BuildingFuncData = funcData;
	}

	public List<StorageTracker> storageData { get; private set; }

	public int MaxStorageGoldDust { get; private set; }
	public int MaxStorageEssence { get; private set; }
	public int MaxStorageRainbowEssence { get; private set; }

	private BuildingFunctionData BuildingFuncData;
	public void SetBuildingFuncData(BuildingFunctionData funcData) {
		BuildingFuncData = funcData;
	}

	public static bool IsStorage(BuildingFunctionData.Data.Storage data) {
		switch(data.type) {
			case eItemTypeId.ITY_ESSENCE:					return true;
			case eItemTypeId.ITY_GOLD_DUST:					return true;
			case eItemTypeId.ITY_RAINBOWESSENCE:			return true;
		}
		return false;
	}

	public static bool IsStorage(BuildingFunctionData.Data funcData) {
		if (IsStorage (funcData.storage1))			return true;
		if (IsStorage (funcData.storage2))			return true;
		if (IsStorage (funcData.storage3))			return true;

		return false;
	}

	public static bool IsStorage(eEntityAssetId assetId, int level, BuildingFunctionData data) {
		BuildingFunctionData.Data funcData = data.Get(assetId, level);
		if (funcData == null)
			return false;
		return IsStorage (funcData);
	}

    public static bool IsPureStorage(eEntityAssetId assetId, int level, BuildingFunctionData data)
    {
        BuildingFunctionData.Data funcData = data.Get(assetId, level);
        if (funcData == null)
            return false;
        // Buildings that also produce an item are not pure storage, though IsStorage may still
        // accept them.
        if (funcData.produceType != eItemTypeId.NULL)
            return false;
        return IsStorage(funcData);
    }

	public void Calculate(PlayerDto playerDto)
	{
		MaxStorageRainbowEssence = MaxStorageEssence = MaxStorageGoldDust = 0;

		storageData.Clear();

		WorldDto worldDto = playerDto.World;
		if (worldDto == null || worldDto.Entities == null)
			return;

		// Capacities come from World.Instance.Buildings; playerDto only supplies the world null
		// check and the inventory to clamp and spread. Totals and trackers are rebuilt from
		// scratch on each call.
		foreach (BuildingEntity eachBe in World.Instance.Buildings)
		{
			if (eachBe.Dto.State == WorldEntityState.DESTROYED) // dead building does not provide storage
				continue;
			int goldStorage;
			int eStorage;
			int reStorage = 0;
			bool hasMax = GetBuildingMaxCapacity(eachBe.Dto.Level, eachBe.Dto.AssetId, out goldStorage, out eStorage, out reStorage, eachBe.GetBuildFuncData());
			if (!hasMax)
				continue;

			MaxStorageGoldDust += goldStorage;
			MaxStorageEssence += eStorage;
			MaxStorageRainbowEssence += reStorage;
			storageData.Add(new StorageTracker(eachBe.Dto.Id, goldStorage, eStorage, reStorage));
		}

		int maxStorageCount = storageData.Count;
		// With no storing buildings there is nothing to clamp against or distribute into, and
		// DistributeResource would take a modulo by a zero count.
		if (maxStorageCount == 0)
			return;

		// constraint check
		if (playerDto.Inventory.GoldDust > MaxStorageGoldDust)
		{
			UniversalLogger.LogWarning("Player owns more gold dust than he can store!! Overflow : " + playerDto.Inventory.GoldDust + "/" + MaxStorageGoldDust);
			playerDto.Inventory.GoldDust = MaxStorageGoldDust;
		}
		if (playerDto.Inventory.Essence > MaxStorageEssence)
		{
			UniversalLogger.LogWarning("Player owns more essence than he can store!! Overflow : " + playerDto.Inventory.Essence + "/" + MaxStorageEssence);
			playerDto.Inventory.Essence = MaxStorageEssence;
		}
		if (playerDto.Inventory.RainbowEssence > MaxStorageRainbowEssence)
		{
			UniversalLogger.LogWarning("Player owns more rainbow essence than he can store!! Overflow : " + playerDto.Inventory.RainbowEssence + "/" + MaxStorageRainbowEssence);
			playerDto.Inventory.RainbowEssence = MaxStorageRainbowEssence;
		}

		// distribute GoldDust
		DistributeResource(eItemTypeId.ITY_GOLD_DUST, playerDto.Inventory.GoldDust, maxStorageCount);
		// distribute Essence
		DistributeResource(eItemTypeId.ITY_ESSENCE, playerDto.Inventory.Essence, maxStorageCount);
		// distribute RainbowEssence
		DistributeResource(eItemTypeId.ITY_RAINBOWESSENCE, playerDto.Inventory.RainbowEssence, maxStorageCount);
	}

	/// <summary>
	/// Hands out startAmt round-robin in steps of a tenth, so it spreads evenly; e.g. 1000 over two
	/// trackers goes 100 to each in turn. Amounts under 10 make the tenth 0, so the whole amount
	/// becomes one step. Full trackers return 0 and the next one is tried; the loop ends only once
	/// startAmt fits, which Calculate's clamp to the summed caps ensures.
	/// </summary>
	public void DistributeResource(eItemTypeId type, int startAmt, int storageCount)
	{
		int index = 0;
		int move_amt = (int)(0.1f * startAmt);
		int added_amt = 0;

		if (move_amt == 0) move_amt = startAmt;

		while(startAmt > 0)
		{
			int delta = System.Math.Min(move_amt, startAmt);
			switch(type) {
				case eItemTypeId.ITY_GOLD_DUST:
					added_amt = storageData[index].AddGold(delta);
					break;
				case eItemTypeId.ITY_ESSENCE:
					added_amt = storageData[index].AddEssence(delta);
					break;
				case eItemTypeId.ITY_RAINBOWESSENCE:
					added_amt = storageData[index].AddREssence(delta);
					break;
			}
			// Subtracts what was actually stored rather than delta, so the part a capped tracker
			// refused is retried at the next one.
			startAmt -= added_amt;

			++index;
			index = index % storageCount;
		}
	}


	/// <summary>
	/// Adds up the caps of the three storage slots; returns false for missing function data, for
	/// producing buildings, and when no slot holds a storable type.
	/// </summary>
	public bool GetBuildingMaxCapacity(int level, string assetId, out int outGoldDust, out int outEssence, out int outREssence, BuildingFunctionData.Data funcData) {
		bool retVal = false;
		outGoldDust = outEssence = outREssence = 0;

		if (funcData == null) return false;
		if (funcData.produceType != eItemTypeId.NULL) return false;

		int goldDust, essence, rainbowEssence;
		if (GetCapFromStorage(funcData.storage1, out goldDust, out essence, out rainbowEssence)) {
			outGoldDust += goldDust;
			outEssence += essence;
			outREssence += rainbowEssence;
			retVal = true;
		}
		if (GetCapFromStorage(funcData.storage2, out goldDust, out essence, out rainbowEssence)) {
			outGoldDust += goldDust;
			outEssence += essence;
			outREssence += rainbowEssence;
			retVal = true;
		}
		if (GetCapFromStorage(funcData.storage3, out goldDust, out essence, out rainbowEssence)) {
			outGoldDust += goldDust;
			outEssence += essence;
			outREssence += rainbowEssence;
			retVal = true;
		}

		return retVal;
	}

	/// <summary>
	/// Looks up function data in the table set by the constructor or SetBuildingFuncData.
	/// </summary>
	public bool GetBuildingMaxCapacity(int level, string assetId, out int outGoldDust, out int outEssence, out int outREssence) {
		return GetBuildingMaxCapacity (level, assetId, out outGoldDust, out outEssence, out outREssence, BuildingFuncData.Get (assetId, level));
	}
	/// <summary>
	/// Puts the slot's cap into the output matching its type and leaves the others at 0; any other
	/// type returns false.
	/// </summary>
	public bool GetCapFromStorage(BuildingFunctionData.Data.Storage storageData, out int g, out int e, out int r) {
		g = e = r = 0;
		switch (storageData.type)
		{
			case eItemTypeId.ITY_GOLD_DUST:
				g = storageData.cap;
				return true;

			case eItemTypeId.ITY_ESSENCE:
				e = storageData.cap;
				return true;

			case eItemTypeId.ITY_RAINBOWESSENCE:
				r = storageData.cap;
				return true;
		}

		return false;
	}

	/// <summary>
	/// The id must belong to a tracker from the last Calculate, since Find yields null otherwise.
	/// </summary>
	public int GetGoldStorage(string id)
	{
		var storage = storageData.Find(e => e.EntityId == id);
		return storage.GoldDust;
	}
	public int GetEssenceStorage(string id)
	{
		var storage = storageData.Find(e => e.EntityId == id);
		return storage.Essence;
	}
	public int GetRainbowEssenceStorage(string id)
	{
		var storage = storageData.Find(e => e.EntityId == id);
		return storage.REssence;
	}


	/// <summary>
	/// Troop tables are indexed by asset id minus CharactersFirst, so charId must be a character id
	/// within the table's length.
	/// </summary>
	public static void ModifyTroop(int[] troopTable, eEntityAssetId charId, int delta)
	{
		int index = (int)charId - (int)eEntityAssetIdEnums.CharactersFirst;
		troopTable[index] += delta;
	}

	public static void SetTroop(int[] troopTable, eEntityAssetId charId, int amount)
	{
		int index = (int)charId - (int)eEntityAssetIdEnums.CharactersFirst;
		troopTable[index] = amount;
	}
}
