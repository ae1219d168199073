/*
 * Loads per-level building function rows from a CSV table and answers lookups by asset id and
 * level. The constructor first maps each required header name to its column index. If any column
 * is absent, it stops with an empty list. Otherwise it turns each record into a Data object,
 * skipping records whose enum columns don't resolve. Data holds one level's storage slots,
 * production, boost, unlock, spell and combat values, plus small helpers for derived rates and
 * capacities. Get and GetMaxLevel scan the loaded list linearly, so rows for an asset and its
 * levels may appear in any order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using LumenWorks.Framework.IO.Csv;
using JsonFx.Json;


namespace TelreVo.Ninja.Game.Shared
{
	/// <summary>
	/// Holds the parsed rows in the order of the CSV. Nothing is sorted or indexed, so each lookup
	/// costs a pass over all rows.
	/// </summary>
	public class BuildingFunctionData
	{
		/// <summary>
		/// One row of the table: the function values of one building asset at one level. It is a
		/// class, so Get hands out the stored instance itself, and a caller's changes to it show in
		/// later lookups.
		/// </summary>
		public class Data
		{
			public eEntityAssetId	assetID;
		
			public int				level;
			/// <summary>
			/// Storage is a struct, so each of the three slots is stored inline in Data. Its fields
			/// can be set in place, as the constructor and the parser do through storage1.type and
			/// similar.
			/// </summary>
			public struct Storage	{
				public eItemTypeId	type;
				public int			cap;
				/// <summary>
				/// queue and defend come from the "Queue Flag" and "Defend Flag" columns and are
				/// kept as the plain ints parsed from them.
				/// </summary>
				public int			queue;
				public int			defend;
			}
			public Storage		storage1;
			public Storage		storage2;
			public Storage		storage3;
		
			public eItemTypeId	produceType;
			public float		producePerHr;
			public int			produceAmtMax;
			public int			produceIconAmt;
		
			public int			boostCrystalsAmt;
			public float		boostMultiplier;
			public int			boostTotalSec;
			public int			speedupCostPercent;
		
			public eItemTypeId	unlockItemType;
			public string		unlockItemID;
			public int			unlockItemLv;
		
		 	public eSpellId 	spellBaseID;
		 	public int 			spellBaseLv;
		 	public eSpellId 	altSpellBaseID;
		 	public int 			altSpellBaseLv;
		 	public float		triggerRadius;
		 	public int 			buildXp;
		 	public int 			destroyXp;
		 	public GameRewardPackId destoryRewardID;
		 	public int			buildBaseHP;
		 	public int			regenTotalSec;
		
			/// <summary>
			/// Marks all three slots as typed NULL, so a Data built outside the parser has no slot
			/// matching a real item type in GetStorageCapacity. The parser overwrites these types
			/// for every row it stores.
			/// </summary>
			public Data()
			{
				storage1.type = eItemTypeId.NULL;
				storage2.type = eItemTypeId.NULL;
				storage3.type = eItemTypeId.NULL;
			}
			
			/// <summary>
			/// Converts the hourly rate to a per-second rate; for example, 360 per hour gives 0.1
			/// per second.
			/// </summary>
			public float	producePerSec()	{
				return producePerHr/3600f;
			}
			
			/// <summary>
			/// Seconds needed to fill produceAmtMax from empty at the base rate, truncated by the
			/// int cast. For example, a cap of 10 at 7 per hour is 10 / (7/3600) ≈ 5142.86,
			/// returned as 5142.
			/// </summary>
			public int ProduceMaxAmtTimeInSec()
			{
				return (int)((float)produceAmtMax/(float)producePerSec()); // rounding down
			} 
			
			/// <summary>
			/// True only for the three produce types listed; any other produceType, including NULL,
			/// counts as not resource production.
			/// </summary>
			public bool IsResourceProduction()
			{
				return produceType == eItemTypeId.ITY_ESSENCE ||
					produceType == eItemTypeId.ITY_GOLD_DUST ||
					produceType == eItemTypeId.ITY_RAINBOWESSENCE;
			}
			
			/// <summary>
			/// Sums the caps of every slot whose type equals the requested one, so a type
			/// configured in more than one slot adds up. For example, slot 1 of type A with cap 100
			/// and slot 3 of type A with cap 50 give 150, and a type held in no slot gives 0.
			/// </summary>
			public int GetStorageCapacity(eItemTypeId type)
			{
				int capacity = 0;
				if (storage1.type == type) capacity += storage1.cap;
				if (storage2.type == type) capacity += storage2.cap;
				if (storage3.type == type) capacity += storage3.cap;
				return capacity;
			}
		}
		
		public List<Data> 		data = new List<Data>();

		/// <summary>
		/// Reads csvContent with its first line as headers. Column positions are found by header
		/// text, so columns may come in any order and extra columns are ignored.
		/// </summary>
		public BuildingFunctionData(string csvContent)
		{
			var csv = new CsvReader(new StringReader(csvContent),true);
			int fieldCount = csv.FieldCount;
		 	string[] headers = csv.GetFieldHeaders();

			// Each index stays -1 until its header is seen; -1 marks a missing column for the
			// checks below.
			int idxBuildBaseId = -1;
		 	int idxBuildBaseLv = -1;
		 	int idxStorageType1 = -1;
		 	int idxStorageCap1 = -1;
		 	int idxStorageQueue1 =  -1;
		 	int idxStorageDefend1 = -1;
		 	int idxStorageType2 = -1;
		 	int idxStorageCap2 =  -1;
		 	int idxStorageQueue2 = -1;
		 	int idxStorageDefend2 = -1;
		 	int idxStorageType3 = -1;
		 	int idxStorageCap3 = -1;
		 	int idxStorageQueue3 = -1;
		 	int idxStorageDefend3 = -1;
		 	int idxProduceType = -1;
		 	int idxProducePerHr = -1;
		 	int idxProduceAmtMax = -1;
		 	int idxProduceIconAmt = -1;
		 	int idxBoostCrystalsAmt = -1;
		 	int idxBoostMultiplier = -1;
		 	int idxBoostTotalSec = -1;
		 	int idxSpeedupCostPercent = -1;
		 	int idxUnlockItemType = -1;
		 	int idxUnlockItemID = -1;
		 	int idxUnlockItemLv = -1;
		 	int idxSpellBaseID = -1;
		 	int idxSpellBaseLv = -1;
		 	int idxAltSpellBaseID = -1;
		 	int idxAltSpellBaseLv = -1;
		 	int idxTriggerRadius = -1;
		 	int idxBuildXp = -1;
		 	int idxDestroyXp = -1;
		 	int idxDestoryRewardID = -1;
		 	int idxBuildBaseHP = -1;
		 	int idxRegenTotalSec = -1;


			for (int i = 0; i < fieldCount; ++ i)
			{
				// Matching is exact and case-sensitive. If a header appears twice, the later
				// column wins, because its index overwrites the earlier one.
				switch (headers[i])
				{
					case "Belong Build Base ID": idxBuildBaseId = i; break;
					case "Build Base Lv": idxBuildBaseLv = i; break;
					case "Storage Item Type 1": idxStorageType1 = i; break;
					case "Max Storage Capacity 1": idxStorageCap1 = i; break;
					case "Storage 1 Queue Flag": idxStorageQueue1 = i; break;
					case "Storage 1 Defend Flag": idxStorageDefend1 = i; break;
					case "Storage Item Type 2": idxStorageType2 = i; break;
					case "Max Storage Capacity 2": idxStorageCap2 = i; break;
					case "Storage 2 Queue Flag": idxStorageQueue2 = i; break;
					case "Storage 2 Defend Flag": idxStorageDefend2 = i; break;
					case "Storage Item Type 3": idxStorageType3 = i; break;
					case "Max Storage Capacity 3": idxStorageCap3 = i; break;
					case "Storage 3 Queue Flag": idxStorageQueue3 = i; break;
					case "Storage 3 Defend Flag": idxStorageDefend3 = i; break;
					case "Produce Type ID": idxProduceType = i; break;
					case "Produce Per Hr": idxProducePerHr = i; break;
					case "Produce Amt Max": idxProduceAmtMax = i; break;
					case "Produce Icon Show Amt": idxProduceIconAmt = i; break;
					case "Boost Crystals Amt": idxBoostCrystalsAmt = i; break;
					case "Boost Multiplier": idxBoostMultiplier = i; break;
					case "Total Boost Time Sec": idxBoostTotalSec = i; break;
					case "Speedup Cost Percent": idxSpeedupCostPercent = i; break;
					case "Unlock Item Type ID": idxUnlockItemType = i; break;
					case "Unlock Item ID": idxUnlockItemID = i; break;
					case "Unlock Item Lv": idxUnlockItemLv = i; break;
					case "Spell Base ID": idxSpellBaseID = i; break;
					case "Spell Base Lv": idxSpellBaseLv = i; break;
					case "Alt Spell Base ID": idxAltSpellBaseID = i; break;
					case "Alt Spell Base Lv": idxAltSpellBaseLv = i; break;
					case "Trigger Radius": idxTriggerRadius = i; break;
					case "Build XP": idxBuildXp = i; break;
					case "Destroy XP": idxDestroyXp = i; break;
					case "Destroy Reward Pack ID": idxDestoryRewardID = i; break;
					case "Build Base HP": idxBuildBaseHP = i; break;
					case "Total Regen Time Secs": idxRegenTotalSec = i; break;
				}
			}

			// Any missing required column logs an error and returns before records are read,
			// leaving data empty rather than partly filled.
			if (idxBuildBaseId < 0) { LogError("BuildingFunction: Cannot found csv idx idxBuildBaseId"); return; }
			if (idxBuildBaseLv < 0) { LogError("BuildingFunction: Cannot found csv idx idxBuildBaseLv"); return; }
			if (idxStorageType1 < 0) { LogError("BuildingFunction: Cannot found csv idx idxStorageType1"); return; }
			if (idxStorageCap1 < 0) { LogError("BuildingFunction: Cannot found csv idx idxStorageCap1"); return; }
			if (idxStorageQueue1 < 0) { LogError("BuildingFunction: Cannot found csv idx idxStorageQueue1"); return; }
			if (idxStorageDefend1 < 0) { LogError("BuildingFunction: Cannot found csv idx idxStorageDefend1"); return; }
			if (idxStorageType2 < 0) { LogError("BuildingFunction: Cannot found csv idx idxStorageType2"); return; }
			if (idxStorageCap2 < 0) { LogError("BuildingFunction: Cannot found csv idx idxStorageCap2"); return; }
			if (idxStorageQueue2 < 0) { LogError("BuildingFunction: Cannot found csv idx idxStorageQueue2"); return; }
			if (idxStorageDefend2 < 0) { LogError("BuildingFunction: Cannot found csv idx idxStorageDefend2"); return; }
			if (idxStorageType3 < 0) { LogError("BuildingFunction: Cannot found csv idx idxStorageType3"); return; }
			if (idxStorageCap3 < 0) { LogError("BuildingFunction: Cannot found csv idx idxStorageCap3"); return; }
			if (idxStorageQueue3 < 0) { LogError("BuildingFunction: Cannot found csv idx idxStorageQueue3"); return; }
			if (idxStorageDefend3 < 0) { LogError("BuildingFunction: Cannot found csv idx idxStorageDefend3"); return; }
			if (idxProduceType < 0) { LogError("BuildingFunction: Cannot found csv idx idxProduceType"); return; }
			if (idxProducePerHr < 0) { LogError("BuildingFunction: Cannot found csv idx idxProducePerHr"); return; }
			if (idxProduceAmtMax < 0) { LogError("BuildingFunction: Cannot found csv idx idxProduceAmtMax"); return; }
			if (idxProduceIconAmt < 0) { LogError("BuildingFunction: Cannot found csv idx idxProduceIconAmt"); return; }
			if (idxBoostCrystalsAmt < 0) { LogError("BuildingFunction: Cannot found csv idx idxBoostCrystalsAmt"); return; }
			if (idxBoostMultiplier < 0) { LogError("BuildingFunction: Cannot found csv idx idxBoostMultiplier"); return; }
			if (idxBoostTotalSec < 0) { LogError("BuildingFunction: Cannot found csv idx idxBoostTotalSec"); return; }
			if (idxSpeedupCostPercent < 0) { LogError("BuildingFunction: Cannot found csv idx idxSpeedupCostPercent"); return; }
			if (idxUnlockItemType < 0) { LogError("BuildingFunction: Cannot found csv idx idxUnlockItemType"); return; }
			if (idxUnlockItemID < 0) { LogError("BuildingFunction: Cannot found csv idx idxUnlockItemID"); return; }
			if (idxUnlockItemLv < 0) { LogError("BuildingFunction: Cannot found csv idx idxUnlockItemLv"); return; }
			if (idxSpellBaseID < 0) { LogError("BuildingFunction: Cannot found csv idx idxSpellBaseID"); return; }
			if (idxSpellBaseLv < 0) { LogError("BuildingFunction: Cannot found csv idx idxSpellBaseLv"); return; }
			if (idxAltSpellBaseID < 0) { LogError("BuildingFunction: Cannot found csv idx idxAltSpellBaseID"); return; }
			if (idxAltSpellBaseLv < 0) { LogError("BuildingFunction: Cannot found csv idx idxAltSpellBaseLv"); return; }
			if (idxTriggerRadius < 0) { LogError("BuildingFunction: Cannot found csv idx idxTriggerRadius"); return; }
			if (idxBuildXp < 0) { LogError("BuildingFunction: Cannot found csv idx idxBuildXp"); return; }
			if (idxDestroyXp < 0) { LogError("BuildingFunction: Cannot found csv idx idxDestroyXp"); return; }
			if (idxDestoryRewardID < 0) { LogError("BuildingFunction: Cannot found csv idx idxDestoryRewardID"); return; }
			if (idxBuildBaseHP < 0) { LogError("BuildingFunction: Cannot found csv idx idxBuildBaseHP"); return; }
			if (idxRegenTotalSec < 0) { LogError("BuildingFunction: Cannot found csv idx idxRegenTotalSec"); return; }


			// If an enum doesn't resolve, the code logs it and continues to the next record,
			// dropping the half-filled Data. A number that Int32.Parse or Single.Parse rejects
			// instead throws out of the constructor, since nothing here catches it.
			bool operationOK;
			while (csv.ReadNextRecord())
			{
				Data d = new Data();

				operationOK = DrUtils.GetEnum<eEntityAssetId>(out d.assetID, csv[idxBuildBaseId]);
				if (!operationOK) { LogError("Unsupported eEntityAssetId! ( idxBuildBaseId ) " + csv[idxBuildBaseId]); continue; }
				d.level = Int32.Parse(csv[idxBuildBaseLv]);

				operationOK = DrUtils.GetEnum<eItemTypeId>(out d.storage1.type, csv[idxStorageType1]);
				if (!operationOK) { LogError("Unsupported eItemTypeId! ( idxStorageType1 ) " + csv[idxStorageType1]); continue; }
				d.storage1.cap = Int32.Parse(csv[idxStorageCap1]);
				d.storage1.queue = Int32.Parse(csv[idxStorageQueue1]);
				d.storage1.defend = Int32.Parse(csv[idxStorageDefend1]);

				operationOK = DrUtils.GetEnum<eItemTypeId>(out d.storage2.type, csv[idxStorageType2]);
				if (!operationOK) { LogError("Unsupported eItemTypeId! ( idxStorageType2 ) " + csv[idxStorageType2]); continue; }
				d.storage2.cap = Int32.Parse(csv[idxStorageCap2]);
				d.storage2.queue = Int32.Parse(csv[idxStorageQueue2]);
				d.storage2.defend = Int32.Parse(csv[idxStorageDefend2]);

				operationOK = DrUtils.GetEnum<eItemTypeId>(out d.storage3.type, csv[idxStorageType3]);
				if (!operationOK) { LogError("Unsupported eItemTypeId! ( idxStorageType3 ) " + csv[idxStorageType3]); continue; }
				d.storage3.cap = Int32.Parse(csv[idxStorageCap3]);
				d.storage3.queue = Int32.Parse(csv[idxStorageQueue3]);
				d.storage3.defend = Int32.Parse(csv[idxStorageDefend3]);

				operationOK = DrUtils.GetEnum<eItemTypeId>(out d.produceType, csv[idxProduceType]);
				if (!operationOK) { LogError("Unsupported eEntityTypeId! ( idxProduceType ) " + csv[idxProduceType]); continue; }
				// These float columns are read with the invariant culture, so a dot is the decimal
				// separator whatever the machine's locale.
				d.producePerHr = Single.Parse(csv[idxProducePerHr], CultureInfo.InvariantCulture);
				d.produceAmtMax = Int32.Parse(csv[idxProduceAmtMax]);
				d.produceIconAmt = Int32.Parse(csv[idxProduceIconAmt]);
				
				d.boostCrystalsAmt = Int32.Parse(csv[idxBoostCrystalsAmt]);
				d.boostMultiplier = Single.Parse(csv[idxBoostMultiplier], CultureInfo.InvariantCulture);
				d.boostTotalSec = Int32.Parse(csv[idxBoostTotalSec]);
				d.speedupCostPercent = Int32.Parse(csv[idxSpeedupCostPercent]);

				// unlockItemID is kept as raw text; nothing here ties it to unlockItemType.
				d.unlockItemID		= csv[idxUnlockItemID];
				d.unlockItemLv		= Int32.Parse(csv[idxUnlockItemLv]);

				// unlockItemID and unlockItemLv are already set above, but a failure here still
				// discards the whole record.
				operationOK		= DrUtils.GetEnum( out d.unlockItemType,	csv[idxUnlockItemType] 	);
				if( !operationOK ) { LogError( "Unsupported eItemTypeId! ( idxUnlockItemType ) " + csv[idxUnlockItemType] ); continue; }

				operationOK		= DrUtils.GetEnum( out d.spellBaseID,	csv[idxSpellBaseID] 	);
				if( !operationOK ) { LogError( "Unsupported eSpellId! ( idxSpellBaseID ) " + csv[idxSpellBaseID] ); continue; }
				d.spellBaseLv	= Int32.	Parse( 		csv[idxSpellBaseLv] );

				operationOK		= DrUtils.GetEnum( out d.altSpellBaseID,	csv[idxAltSpellBaseID] 	);
				if( !operationOK ) { LogError( "Unsupported eSpellId! ( altSpellBaseID ) " + csv[idxAltSpellBaseID] ); continue; }
				d.altSpellBaseLv	= Int32.	Parse( 		csv[idxAltSpellBaseLv] );

				// This float column is parsed without a culture argument, so it follows the
				// current culture's number format.
				d.triggerRadius	= Single.	Parse( 		csv[idxTriggerRadius] );
				d.buildXp		= Int32.	Parse( 		csv[idxBuildXp] );
				d.destroyXp		= Int32.	Parse( 		csv[idxDestroyXp] );

				operationOK		= DrUtils.GetEnum( out d.destoryRewardID,	csv[idxDestoryRewardID] 	);
				if( !operationOK ) { LogError( "Unsupported GameRewardPackId! " + csv[idxDestoryRewardID] ); continue; }
				
				d.buildBaseHP	= Int32.	Parse( 		csv[idxBuildBaseHP] );
				d.regenTotalSec	= Int32.	Parse( 		csv[idxRegenTotalSec] );
				// Only a record that passed every enum check reaches the list, so each stored Data
				// has all its fields set from the CSV.
				data.Add( d );
			}

		}


		/// <summary>
		/// Routes parse problems to the shared logger; logging by itself does not stop parsing.
		/// </summary>
		private void LogError(string msg)
		{
			UniversalLogger.LogError(  msg );
		}

		/// <summary>
		/// String overload. It returns null both when the text names no eEntityAssetId and when the
		/// id is valid but no row has that level.
		/// </summary>
		public Data Get(string assetId, int level)
		{
			eEntityAssetId id;
			bool success = DrUtils.GetEnum<eEntityAssetId>(out id, assetId);
			if (!success)
			{
				return null;
			}
			return Get(id, level);
		}

		/// <summary>
		/// Linear scan that returns the first row matching both the asset and the level; a later
		/// duplicate row for the same pair is never returned.
		/// </summary>
		public Data Get(eEntityAssetId assetId, int level)
		{
			foreach (Data d in data)
			{
				if (d.assetID == assetId && d.level == level)
					return d;
			}
			return null;
		}

		/// <summary>
		/// Returns the highest level found for the asset, or 0 when it has no rows. Levels are
		/// compared, not counted, so levels 1, 2 and 5 give 5, and rows with a level of 0 or below
		/// never raise the result.
		/// </summary>
		public int GetMaxLevel(eEntityAssetId assetId)
		{
			int maxLevel = 0;
			foreach (Data d in data)
			{
				if (d.assetID == assetId && d.level > maxLevel)
				{
					maxLevel = d.level;
				}
			}
			return maxLevel;
		}
	}
}
