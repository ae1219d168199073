/*
 * Loads per-building data from two CSV texts and serves it by asset id. BuildingData's constructor
 * parses the base CSV first, filling a fixed array with one BuildingProperties per building asset,
 * then parses the require CSV, which looks each row's building up in that array and appends a
 * BuildingLevelProperties to its Levels list. That order is required, because require rows for
 * buildings with no base entry are rejected. Levels stay 1-based and contiguous, so GetMaxLevel
 * and GetLevelData can work purely from the list's count and index.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using LumenWorks.Framework.IO.Csv;

namespace TelreVo.Ninja.Game.Shared
{
	/// <summary>
	/// Contains upgradable properties.
	/// </summary>
	public class BuildingLevelProperties
	{
		public int TotalBuildTimeSecs;
		public int CostMult;
		public eItemTypeId PayType;
		public int PayAmt;
        
        public UnlockRequireType unlockReqType;
        public int unlockReqValue;
	}

	/// <summary>
	/// Single direction data row from data/battle/building.csv data.
	/// </summary>
	public class BuildingProperties
	{
        public BuildingProperties()
        {
            this.Levels = new List<BuildingLevelProperties>();
            this.BattleProps = new BattleProperties();
        }
		public Point2 Size { get; set; }
		public Point2 CollisionSize { get; set; }
		public eEntityTypeId Type { get; set; }
        public eLocalizationId Name { get; set; }
        public eLocalizationId Desc { get; set; }
        /// <summary>
        /// Fixed for every building: the structure collision mask is returned no matter what the
        /// CSV holds.
        /// </summary>
        public uint Mask { get { return WorldCollisionMap.Mask.structure; } }
		public BattleProperties BattleProps { get; set; }
        public float SellPercent{ get; set; }
		public bool NoMove { get; set; }
		public List<BuildingLevelProperties> Levels { get; set; }

		/// <summary>
		/// Shortcut method: Returns Levels.Count.
		/// </summary>
		public int GetMaxLevel()
		{
			// Because levels are only ever appended in order 1, 2, 3…, the count equals the
			// highest level.
			return this.Levels.Count;
		}

		/// <summary>
		/// Returns the level properties of the given level. If level is above the range, the maximum
		/// level is returned. Returns null if level is below 1 or the level list is empty.
		/// </summary>
		public BuildingLevelProperties GetLevelData(int level)
		{
			if (this.Levels.Count == 0)
				return null;
			// Level numbers are 1-based. With 3 levels, level 1 maps to index 0, level 0 gives
			// null, and level 5 clamps to the level 3 entry.
			int Idx = level - 1;
			if (Idx < 0)
				return null;
			if (Idx >= this.Levels.Count)
				return this.Levels[this.Levels.Count - 1];
			return this.Levels[Idx];
		}

	}

	/// <summary>
    /// This class loads and holds shared readonly data. View data/debug/battle/building.csv in the project
    /// data to see the expected data format.
	/// </summary>
    public class BuildingData
    {
        /// <summary>
        /// One slot per building asset, indexed by assetId minus BuildingsFirst. A slot stays null
        /// when no base CSV row filled it.
        /// </summary>
        private BuildingProperties[] properties = new BuildingProperties[eEntityAssetIdEnums.BuildingsCount];


        public BuildingData(string baseContent, string requireContent)
        {
            try
            {
                // Base parsing must run first, because ParseRequireCsv attaches levels to the
                // entries it creates.
                ParseBaseCsv(baseContent);
                ParseRequireCsv(requireContent);
            }
            catch (Exception ex)
            {
                // Any exception stops parsing but is swallowed, so the object is still built.
                // Entries and levels after the failing row stay null or partly filled.
                LogError("[BuildingData] Failed to parse CSV. Exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// Get properties of given unit asset.
        /// </summary>
        public BuildingProperties GetProperties(eEntityAssetId assetId)
        {
            // Ids outside the building range give null. An in-range id whose slot was never filled
            // also gives null.
            if (assetId < eEntityAssetIdEnums.BuildingsFirst || assetId > eEntityAssetIdEnums.BuildingsLast)
            {
                return null;
            }
            return properties[(int)assetId - (int)eEntityAssetIdEnums.BuildingsFirst];
        }


		/// <summary>
		/// Get properties of given building asset.
		/// </summary>
		public BuildingProperties GetProperties(string assetIdString)
		{
           	eEntityAssetId assetId;
			// If the string does not convert to an eEntityAssetId, null is returned instead of
			// throwing.
			if (!DrUtils.GetEnum(out assetId, assetIdString))
			{
				return null;
			}
           	
            return this.GetProperties(assetId);
            
		}

        private void ParseBaseCsv(string content)
        {
            Csv csvReader = new Csv(content);

            while (csvReader.reader.ReadNextRecord())
            {
                var assetId = csvReader.GetEnum<eEntityAssetId>("Build Base ID");
                // Rows whose id reads as 0 are skipped without a warning. Out-of-range ids are
                // skipped with one.
                if (assetId == 0)
                {
                    continue;
                }

                if(assetId < eEntityAssetIdEnums.BuildingsFirst || assetId > eEntityAssetIdEnums.BuildingsLast)
                {
                    LogWarning("[BuildingData] Skipping AssetId=" + assetId);
                    continue;
                }

                var prop = new BuildingProperties();
                prop.Name = csvReader.GetEnum<eLocalizationId>("Build Base Name","MSG_NULL");
                prop.Desc = csvReader.GetEnum<eLocalizationId>("Build Base Desc", "MSG_NULL");
                prop.Type = csvReader.GetEnum<eEntityTypeId>("Build Type ID");
                prop.NoMove = csvReader.GetBool("No Move Flag");

                int width = csvReader.GetInt("Width");
                int height = csvReader.GetInt("Height");
                prop.Size = new Point2(width, height);

                float wp = csvReader.GetFloat("No Walk Radius Percent") / 100f;
                // The collision box is the footprint scaled by the percent and floored per axis.
                // For example, width 3, height 4 at 50% gives 1.5 and 2.0, so the box is 1×2.
                prop.CollisionSize = new Point2((int)System.Math.Floor(width * wp), (int)System.Math.Floor(height * wp));

                var battleProp = prop.BattleProps;
                
                {   // parse battleProp

                    battleProp.attributes = 0;
                    battleProp.attributes |= EntityFlag.ground;
                    // The column's integer value times the flag is OR-ed in, so a 0 leaves the bit
                    // clear. The ground bit is always set first.
                    battleProp.attributes |= csvReader.GetBoolInt("Alt Mode Flag") * EntityFlag.hasAltMode;
                    battleProp.attributes |= csvReader.GetBoolInt("Stealth Flag") * EntityFlag.stealth;

                    battleProp.targetFlags = 0;
                    battleProp.targetFlags |= csvReader.GetBoolInt("Target Air Flag") * EntityFlag.air;
                    battleProp.targetFlags |= csvReader.GetBoolInt("Target Ground Flag") * EntityFlag.ground;
                    // The target flags read just above are also stored as the default target
                    // flags.
                    battleProp.defaultTargetFlags = battleProp.targetFlags;

                    battleProp.altTargetFlags = 0;
                    battleProp.altTargetFlags |= csvReader.GetBoolInt("Alt Target Air Flag") * EntityFlag.air;
                    battleProp.altTargetFlags |= csvReader.GetBoolInt("Alt Target Ground Flag") * EntityFlag.ground;


                    battleProp.preferTargetItemType = csvReader.GetEnum<eItemTypeId>("Prefer Target Type ID", "NULL");
                    battleProp.preferEntityType = csvReader.GetEnum<eEntityTypeId>("Prefer Type ID", "NULL");

                    // Both CTY_NULL and 0 are normalized to NULL, so later code can test a single
                    // value.
                    if (battleProp.preferEntityType == eEntityTypeId.CTY_NULL || battleProp.preferEntityType == 0)
                    {
                        battleProp.preferEntityType = eEntityTypeId.NULL;
                    }

                    battleProp.preferEntityAsset = csvReader.GetEnum<eEntityAssetId>("Prefer Base ID", "NULL");
                    if (battleProp.preferEntityAsset == eEntityAssetId.CBS_NULL || battleProp.preferEntityAsset == 0)
                    {
                        battleProp.preferEntityAsset = eEntityAssetId.NULL;
                    }

                    // Writes the local back to the property. This is needed if BattleProperties is
                    // a value type, because the local would then be a copy.
                    prop.BattleProps = battleProp;
                }
                // The CSV holds a whole percent, stored as a fraction: 50 becomes 0.5.
                prop.SellPercent = csvReader.GetFloat("Sell Percent")/100f;
                // If two rows share an asset id, the later row replaces the earlier entry,
                // including any levels it had.
                this.properties[assetId - eEntityAssetIdEnums.BuildingsFirst] = prop;
            }
        }

        private void ParseRequireCsv(string csvContent)
        {
			// The true argument tells the reader the first line is a header row. Fields are then
			// located by header name.
			var csv = new CsvReader(new StringReader(csvContent), true);
			int C = csv.FieldCount;
			if (C == 0) // no data
				return;

			var headers = csv.GetFieldHeaders();
			int idxAssetId = -1;
			int idxLevel = -1;
			int idxBuildTime = -1;
			int idxCostMul = -1;
			int idxPayTypeId = -1;
			int idxPayAmt = -1;

            int idxUnlockType = -1;
            int idxUnlockValue = -1;

			// find out the column indexes
			for (int i = 0; i < C; i++)
			{
				// Columns are matched by exact header text, so column order does not matter.
				// Unknown headers are ignored, and a repeated header keeps its last position.
				switch (headers[i])
				{
					case "Belong Build Base ID"		: idxAssetId = i; break;
					case "Build Base Lv"	: idxLevel = i; break;
					case "Total Build Time Secs"	: idxBuildTime = i; break;
					case "Var Cost Multiplier"			: idxCostMul = i; break;
					case "Build Pay Type ID"		: idxPayTypeId = i; break;
					case "Build Pay Amt"		: idxPayAmt = i; break;
                    case "Unlock Require Type ID" : idxUnlockType = i; break;
                    case "Unlock Require Value" : idxUnlockValue = i; break;
				}
			}
			// A single missing required column aborts the whole file. Every building is then left
			// with no levels, and GetLevelData returns null for it.
			if (idxAssetId < 0)
			{
                LogError("BuildRequire: Cannot found csv idx Id");
				return;
			}
			if (idxLevel < 0)
			{
                LogError("BuildRequire: Cannot found csv idx idxLevel");
				return;
			}
			if (idxBuildTime < 0)
			{
                LogError("BuildRequire: Cannot found csv idx idxBuildTime");
				return;
			}
			if (idxCostMul < 0)
			{
                LogError("BuildRequire: Cannot found csv idx idxCostMul");
				return;
			}
			if (idxPayTypeId < 0)
			{
                LogError("BuildRequire: Cannot found csv idx idxPayTypeId");
				return;
			}
			if (idxPayAmt < 0)
			{
                LogError("BuildRequire: Cannot found csv idx idxPayAmt");
				return;
			}
            if (idxUnlockType < 0)
            {
                LogError("BuildRequire: Cannot found csv idx idxUnlockType");
                return;
            }
            if (idxUnlockValue < 0)
            {
                LogError("BuildRequire: Cannot found csv idx idxUnlockValue");
                return;
            }
			// parse each row
			while (csv.ReadNextRecord())
			{
            	BuildingLevelProperties levelProp  = new BuildingLevelProperties();
                eEntityAssetId assetId;
                int buildLevel = 0;

                bool isOK = DrUtils.GetEnum<eEntityAssetId>(out assetId, csv[idxAssetId]);
                if (!isOK)
                {
                    LogError("[BuildRequire] Unsupported building ID! " + csv[idxAssetId]);
                    continue;
                }

                // int.Parse throws on a non-numeric cell. The exception leaves this method and
                // ends all remaining parsing in the constructor's catch.
                buildLevel = int.Parse(csv[idxLevel]);
                BuildingProperties buildingProperty = GetProperties(assetId);
                if (buildingProperty == null)
                {
                    LogError("[BuildRequire] Unknown building in Require csv: AssetId=" + assetId);
                    continue;
                }
                List <BuildingLevelProperties> levelList = buildingProperty.Levels;
                // Each row must carry exactly the next level. With 2 levels stored, a level 3 row
                // is accepted but a level 5 row is rejected. Once a level is rejected, later
                // levels for that building also fail this check.
                if (levelList.Count + 1 != buildLevel)
                {
                    LogError("[BuildRequire] Levels not ordered in Require csv: AssetId=" + assetId);
                    continue;
                }

                levelProp.TotalBuildTimeSecs = int.Parse(csv[idxBuildTime]);
                levelProp.CostMult = int.Parse(csv[idxCostMul]);

                // Fields are written into levelProp before validation finishes. A rejected row's
                // object is simply dropped and never added.
                isOK = DrUtils.GetEnum(out levelProp.PayType, csv[idxPayTypeId]);
                if (!isOK)
                {
                    LogError("[BuildRequire] Unsupported PayType! " + csv[idxPayTypeId]);
                    continue;
                }

                levelProp.PayAmt = int.Parse(csv[idxPayAmt]);

                isOK = DrUtils.GetEnum(out levelProp.unlockReqType, csv[idxUnlockType]);
                if (!isOK)
                {
                    LogError("[BuildRequire] Unsupported unlockReqType! " + csv[idxUnlockType]);
                    continue;
                }

                levelProp.unlockReqValue = int.Parse(csv[idxUnlockValue]);

                // Appended only after every field has parsed, so Levels never holds a half-filled
                // entry.
                levelList.Add(levelProp);
			}
        }

        private static void LogError(string msg)
        {
            UniversalLogger.LogError(msg);
        }
        private void LogWarning(string msg)
        {
            UniversalLogger.LogWarning(msg);
        }

        private static Dictionary<string, int> _requireIdMap;
    }
}
