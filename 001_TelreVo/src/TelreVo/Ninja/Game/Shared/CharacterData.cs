/*
 * Builds per-character properties from three CSV tables: a base table with one row per character,
 * a function table with per-level stats, and a requirement table with per-level costs and
 * prerequisites. The constructor parses them in that order, because the later two attach their
 * rows to the CharacterProperties created by the first and skip rows whose character has none.
 * Properties live in a fixed array indexed by offset from the first character id. Each per-level
 * list starts with a placeholder at index 0, so list index equals level. The getters return null,
 * or 0 in GetMaxLevel, for non-characters, missing entries or out-of-range levels.
 */
using System;
using System.Collections.Generic;
using System.IO;

using LumenWorks.Framework.IO.Csv;
using JsonFx.Json;

namespace TelreVo.Ninja.Game.Shared
{
    /// <summary>
    /// Stats for one character level, filled from the function table. Index 0 of a character's list
    /// is a default-valued placeholder.
    /// </summary>
    public class CharacterLevelProperties
    {
        public eSpellId                     spellId;
        public int                          spellLevel;
        public eItemTypeId                  unlockItemType;
        public string                       unlockItem;
        public int                          unlockItemLevel;
        public float                        patrolRadius;
        public float                        scanRadius;
        public float                        healthPoints;
        public float                        totalRegenTimeSecs;
    }

    /// <summary>
    /// Costs and prerequisites for one character level, filled from the requirement table. Index 0
    /// is likewise a placeholder.
    /// </summary>
    public class CharacterRequireProperties
    {
        public eEntityAssetId               reqBuildId;
        public int                          reqBuildLv;
        public eItemTypeId                  payType;
        public int                          payAmt;
        public int                          buildTimeSec;
        
        public UnlockRequireType            unlockReqType;
        public int                          unlockReqValue;
        public eItemTypeId                  unlockPayType;
        public int                          unlockPayAmt;
        public int                          unlockTimeSec;
    }

    /// <summary>
    /// Everything known about one character: base-table values, battle values, and the
    /// level-indexed lists that the other two tables append to.
    /// </summary>
    public class CharacterProperties
    {
        public eEntityAssetId               id;
        public eLocalizationId              name;
		public eEntityTypeId    		    type;
		public float						distancePerSec;
		public int							storeCapacity;
		/// <summary>
		/// Character-level bit flags. The base parser sets only the donate bit here, while combat
		/// bits go to battleProps.
		/// </summary>
		public uint                         attributes;

        public BattleProperties             battleProps = new BattleProperties();

        public List<CharacterLevelProperties>   levelProps;
        public List<CharacterRequireProperties> reqProps;
        public List<SpellImmunity>              spellImmunities;
    }

    public class CharacterData
    {

        /// <summary>
        /// One slot per character id, reached as (int)id - (int)CharactersFirst. A slot stays null
        /// when the base table has no usable row for that character.
        /// </summary>
        private CharacterProperties[]		properties = new CharacterProperties[eEntityAssetIdEnums.CharactersCount];

        public CharacterData(string baseContent, string funcContent, string requireContent)
        {
            // Any exception from the three parsers is logged and swallowed, so the object is still
            // created with whatever was filled before the failure. For example, a bad number in
            // the requirement table leaves the base and function data loaded but cuts the
            // requirement lists short.
            try
            {
                ParseBaseCsv(baseContent);
                ParseFuncCsv(funcContent);
                ParseReqCsv(requireContent);
            }
            catch (Exception ex)
            {
                LogError( "[CharacterData] Failed to parse cvs. Exception: " + ex.ToString());
            }
        }
		
		/// <summary>
		/// Decides from level 1 requirements only. It returns true when that level is built at
		/// BBS_TRAINING_SHED with a positive build time, and false for non-characters, a missing
		/// level 1 row or any other building.
		/// </summary>
		public bool CanTrainOrDonate(eEntityAssetId assetId)
		{
			if (!eEntityAssetIdEnums.IsCharacters(assetId))
			{
				return false;			
			}
			
			var lv1CharReq = GetRequireProperties(assetId, 1);
			if (lv1CharReq == null)
			{
				return false;
			}
			
			if (lv1CharReq.reqBuildId == eEntityAssetId.BBS_TRAINING_SHED && lv1CharReq.buildTimeSec > 0)
			{
				return true;
			}
			
			return false;
		}
		
        public CharacterProperties GetProperties(string assetId)
        {
            eEntityAssetId id;
            bool success = DrUtils.GetEnum<eEntityAssetId>(out id, assetId);
            if (!success)
            {
                return null;
            }
            return GetProperties(id);
        }

        /// <summary>
        /// IsCharacters is checked first, so the subtraction below is done only for character ids;
        /// the slot itself may still be null.
        /// </summary>
        public CharacterProperties GetProperties(eEntityAssetId assetId)
        {
            if (!eEntityAssetIdEnums.IsCharacters(assetId))
            {
                return null;
            }
            return properties[(int)assetId - (int)eEntityAssetIdEnums.CharactersFirst];
        }

        public CharacterLevelProperties GetLevelProperties(eEntityAssetId assetId, int lv)
        {
            CharacterProperties prop = GetProperties(assetId);

            if (prop == null)
            {
                return null;
            }
            // Level 0 passes this check and returns the placeholder, whose fields are all
            // defaults.
            if (lv < 0 || lv >= prop.levelProps.Count)
            {
                return null;
            }
            return prop.levelProps[ lv ];
        }

        public CharacterRequireProperties GetRequireProperties(eEntityAssetId assetId, int lv)
        {
            CharacterProperties prop = GetProperties(assetId);
            if (prop == null)
            {
                return null;
            }
            if (lv < 0 || lv >= prop.reqProps.Count)
            {
                return null;
            }
            return prop.reqProps[lv];
        }

        /// <summary>
        /// Subtracts the placeholder: levels 1 to 3 loaded give Count 4 and a result of 3, while a
        /// character with only the placeholder gives 0.
        /// </summary>
        public int GetMaxLevel(eEntityAssetId assetId)
        {
            var prop = GetProperties(assetId);
            if (prop == null || prop.levelProps.Count == 0)
            {
                return 0;
            }
            return prop.levelProps.Count - 1;
        }
    
        /// <summary>
        /// Appends one CharacterRequireProperties per row to the matching character's reqProps. It
        /// relies on ParseBaseCsv having run first, since it finds each list through GetProperties.
        /// </summary>
        private void ParseReqCsv(string content)
        {
            var csv = new CsvReader(new StringReader(content), true);
			int fieldCount = csv.FieldCount;

			// A table with no columns, such as empty content, is treated as having no requirements
			// rather than as an error.
			if ( fieldCount == 0 )
			{
				return;
			}
			
			string[] headers = csv.GetFieldHeaders();
			
			int idxId 					= -1;
		 	int idxLevel 				= -1;
		 	int idxReqBuildId 			= -1;
		 	int idxReqBuildLv 			= -1;
		 	int idxPayType 				= -1;
		 	int idxPayAmt 				= -1;
		 	int idxBuildTimeSec 		= -1;
		 	int idxUnlockReqType 		= -1;
		 	int idxUnlockReqValue 		= -1;
		 	int idxUnlockPayType 		= -1;
		 	int idxUnlockPayAmt 		= -1;
		 	int idxUnlockTimeSec 		= -1;
			
			for (int i = 0; i < fieldCount; ++i)
			{
                switch (headers[i])
                {
					case "Belong Char Base ID": idxId = i; break;
					case "Char Base Lv": idxLevel = i; break;
					case "Require Build Base ID": idxReqBuildId = i; break;
					case "Require Build Base Lv": idxReqBuildLv = i; break;
					case "Build Pay Type ID": idxPayType = i; break;
					case "Build Pay Amt": idxPayAmt = i; break;
					case "Total Build Time Secs": idxBuildTimeSec = i; break;
					case "Unlock Require Type ID": idxUnlockReqType = i; break;
					case "Unlock Require Value": idxUnlockReqValue = i; break;
					case "Unlock Pay Type ID": idxUnlockPayType = i; break;
					case "Unlock Pay Amt": idxUnlockPayAmt = i; break;
					case "Total Unlock Time Secs": idxUnlockTimeSec = i; break;
                    default:break;
                }
			}

			// A missing column logs an error and returns before any row is read, leaving every
			// character with only its placeholder requirement.
			if (idxId < 0)              { LogError("CharRequire: Cannot found csv idxId"); return; }
			if (idxLevel < 0)           { LogError("CharRequire: Cannot found csv idxLevel");    return; }
			if (idxReqBuildId < 0)      { LogError("CharRequire: Cannot found csv idxReqBuildId");   return; }
			if (idxReqBuildLv < 0)      { LogError("CharRequire: Cannot found csv idxReqBuildLv"); return; }
			if (idxPayType < 0)         { LogError("CharRequire: Cannot found csv idxPayType");  return; }
			if (idxPayAmt < 0)          { LogError("CharRequire: Cannot found csv idxPayAmt");  return; }
			if (idxBuildTimeSec < 0)    { LogError("CharRequire: Cannot found csv idxBuildTimeSec"); return; }
			if (idxUnlockReqType < 0)   { LogError("CharRequire: Cannot found csv idxUnlockReqType");  return; }
			if (idxUnlockReqValue < 0)  { LogError("CharRequire: Cannot found csv idxUnlockReqValue");  return; }
			if (idxUnlockPayType < 0)   { LogError("CharRequire: Cannot found csv idxUnlockPayType");  return; }
			if (idxUnlockPayAmt < 0)    { LogError("CharRequire: Cannot found csv idxUnlockPayAmt");  return; }
			if (idxUnlockTimeSec < 0)   { LogError("CharRequire: Cannot found csv idxUnlockTimeSec");  return; }
		
			while (csv.ReadNextRecord())
            {
                CharacterRequireProperties request = new CharacterRequireProperties();
				
				eEntityAssetId assetId;
                int lv = 0;

				bool operationOK = DrUtils.GetEnum<eEntityAssetId>(out assetId, csv[idxId]);
				if ( !operationOK ) { LogError("[CharRequire] Unsupported char Id! " + csv[idxId]); continue; }
	            lv = Int32.Parse(csv[idxLevel]);

                // GetProperties returns null both for non-character ids and for characters the
                // base table didn't create; either way the row is dropped.
                CharacterProperties prop = this.GetProperties(assetId);
                if (prop == null)
                {
                    LogError("[CharRequire] Misssing base properties for AssetId=" + assetId);
                    continue;
                }
                // Rows must arrive in level order 1, 2, 3 and so on per character, because a row
                // is accepted only when its level equals the list's current Count. Once one level
                // is rejected, for example a missing level 2, every higher level of that character
                // is rejected too, since Count stops growing.
                var levelPropList = prop.reqProps;

                // make sure entries are in order
				if (levelPropList.Count != lv)
				{
                    LogError("[ChardRequire] Levels not ordered in Require csv: AssetId=" + assetId );
                    continue;
                }

				// An unresolved enum from here on also skips the row after the level check has
				// passed. The list then does not grow, and later levels of that character are
				// rejected as out of order.
				operationOK = DrUtils.GetEnum<eEntityAssetId>(out request.reqBuildId, csv[idxReqBuildId]);
				if ( !operationOK ) { LogError("[ChardRequire] Unsupported reqBuildId! " + csv[idxReqBuildId]); continue; }
                request.reqBuildLv = Int32.Parse(csv[idxReqBuildLv]);

				operationOK = DrUtils.GetEnum<eItemTypeId>(out request.payType, csv[idxPayType]);
				if ( !operationOK ) { LogError("[ChardRequire] Unsupported payType! " + csv[idxPayType]); continue; }
                request.payAmt = Int32.Parse(csv[idxPayAmt]);
                request.buildTimeSec = Int32.Parse(csv[idxBuildTimeSec]);

				operationOK = DrUtils.GetEnum<UnlockRequireType>(out request.unlockReqType, csv[idxUnlockReqType]);
				if ( !operationOK ) { LogError("[ChardRequire] Unsupported unlockReqType! " + csv[idxUnlockReqType]); continue; }
                request.unlockReqValue = Int32.Parse(csv[idxUnlockReqValue]);

				operationOK = DrUtils.GetEnum<eItemTypeId>(out request.unlockPayType, csv[idxUnlockPayType]);
				if ( !operationOK ) { LogError("[ChardRequire] Unsupported unlockPayType! " + csv[idxUnlockPayType]); continue; }
                request.unlockPayAmt = Int32.Parse(csv[idxUnlockPayAmt]);
                request.unlockTimeSec = Int32.Parse(csv[idxUnlockTimeSec]);
								
				levelPropList.Add(request);
            }
        }

        /// <summary>
        /// Creates one CharacterProperties per base-table row through the Csv helper, which reads
        /// columns by header name. A later row with the same id replaces the earlier one in its
        /// slot.
        /// </summary>
        private void ParseBaseCsv(string content)
        {
            var csv = new Csv(content);

		    while( csv.reader.ReadNextRecord() )
            {
                eEntityAssetId assetId = csv.GetEnum<eEntityAssetId>("Char Base ID");
                // Rows whose id is CBS_NULL are skipped without a log; ids outside the character
                // range log a warning and are skipped.
                if (assetId == eEntityAssetId.CBS_NULL)
                {
                    continue;
                }
				
                if (assetId < eEntityAssetIdEnums.CharactersFirst ||
                    assetId > eEntityAssetIdEnums.CharactersLast)
                {
                    LogWarning("[CharacterData] Skipping AssetId=" + assetId);
                    continue;
                }

                CharacterProperties prop = new CharacterProperties();
                prop.levelProps = new List<CharacterLevelProperties>();
                prop.levelProps.Add( new CharacterLevelProperties() ); // dummy 0 level props

                prop.reqProps = new List<CharacterRequireProperties>();
                prop.reqProps.Add( new CharacterRequireProperties() ); // dummy 0 level req

                prop.id	= assetId;
                prop.name		    = csv.GetEnum<eLocalizationId>("Char Base Name", eLocalizationId.MSG_NULL.ToString());
                prop.type		    = csv.GetEnum<eEntityTypeId>("Char Type ID");

                uint isAirFlag      = csv.GetBoolInt("Is Air Flag");
                uint isGroundFlag   = csv.GetBoolInt("Is Ground Flag");
                uint tgtAirFlag     = csv.GetBoolInt("Target Air Flag");
                uint tgtGroundFlag  = csv.GetBoolInt("Target Ground Flag");
                uint preferModOnlyFlag = csv.GetBoolInt("Prefer Mod Only Flag");
                uint removeOnHitFlag = csv.GetBoolInt("Remove On Hits Flag");
                uint noFightFlag = csv.GetBoolInt("No Fight Flag");
                uint donateFlag = csv.GetBoolInt("Donate Flag");

                // Each GetBoolInt result is multiplied by its flag bit and OR-ed in, so a value of
                // 1 sets that bit and 0 leaves it clear. The donate bit goes to the character's
                // own attributes, and the rest go to battleProps.
                prop.attributes			= 0;    // character attributes

                prop.attributes |= donateFlag * EntityFlag.donate;

                prop.battleProps.attributes = 0;
                prop.battleProps.attributes |= isAirFlag     * EntityFlag.air;
                prop.battleProps.attributes |= isGroundFlag  * EntityFlag.ground;
                prop.battleProps.attributes |= preferModOnlyFlag * EntityFlag.preferModOnly;
                prop.battleProps.attributes |= removeOnHitFlag * EntityFlag.removeOnHit;
                prop.battleProps.attributes |= noFightFlag * EntityFlag.noFight;

  		        // Target flags reuse the air and ground bits of EntityFlag to mark which kinds of
  		        // entity this character may target.
  		        prop.battleProps.targetFlags	= 0;
                prop.battleProps.targetFlags |= tgtAirFlag * EntityFlag.air;
                prop.battleProps.targetFlags |= tgtGroundFlag  * EntityFlag.ground;
		
		        prop.distancePerSec		= csv.GetFloat("Distance Per Sec");
		        prop.storeCapacity		= csv.GetInt("Store Capacity");	
		        prop.battleProps.preferTargetItemType	= csv.GetEnum<eItemTypeId>("Prefer Target Type ID", "NULL");
                prop.battleProps.preferEntityType = csv.GetEnum<eEntityTypeId>("Prefer Type ID", "NULL");
				// Both NULL and CTY_NULL are folded into NULL, so later code tests a single value
				// for "no preference". The asset preference below is folded the same way.
				if ( prop.battleProps.preferEntityType == eEntityTypeId.NULL || prop.battleProps.preferEntityType == eEntityTypeId.CTY_NULL ) {
					prop.battleProps.preferEntityType = eEntityTypeId.NULL;
				}
                
				prop.battleProps.preferEntityAsset	= csv.GetEnum<eEntityAssetId>("Prefer Base ID", "NULL");
				if ( prop.battleProps.preferEntityAsset == eEntityAssetId.NULL || prop.battleProps.preferEntityAsset == eEntityAssetId.CBS_NULL) {
					prop.battleProps.preferEntityAsset = eEntityAssetId.NULL;
				}
				
				prop.battleProps.hitsNum		= csv.GetInt("Hits Num");


                prop.spellImmunities = new List<SpellImmunity>();
                
                // Reads numbered immunity columns 1, 2, 3 and so on until the next Base ID column
                // does not exist. An entry whose spell resolves to NULL is skipped without ending
                // the loop, so gaps between filled columns are allowed. A Max Base Lv column is
                // read only when its Base ID entry is kept.
                for (int i = 1; ; i++)
                {
                    var column = "Immune Spell " + i + " Base ID";
                    if (csv.reader.GetFieldIndex(column) == -1)
                    {
                        break;
                    }
                    
                    SpellImmunity immunity = new SpellImmunity();
                    immunity.spellId = csv.GetEnum<eSpellId>(column, "SPB_NULL");
                    if (immunity.spellId == eSpellId.NULL)
                    {
                        continue;
                    }

                    immunity.maxLvl = csv.GetInt("Immune Spell " + i + " Max Base Lv");
                    prop.spellImmunities.Add(immunity);
                }

		        properties[ (int)assetId - (int)eEntityAssetIdEnums.CharactersFirst ]	= prop;
            }
        }

        /// <summary>
        /// Appends one CharacterLevelProperties per row to the matching character's levelProps. The
        /// ordering rule matches the requirement table: a row is kept only when its level equals
        /// the list's current Count.
        /// </summary>
        private void ParseFuncCsv(string content)
        {
            var csv = new Csv(content);

		    while( csv.reader.ReadNextRecord() )
            {
                eEntityAssetId assetId = csv.GetEnum<eEntityAssetId>("Belong Char Base ID");
                if (assetId == eEntityAssetId.CBS_NULL)
                {
                    continue;
                }

                if (assetId < eEntityAssetIdEnums.CharactersFirst ||
                    assetId > eEntityAssetIdEnums.CharactersLast)
                {
                    LogWarning("[CharacterData] Skipping AssetId=" + assetId);
                    continue;
                }

                CharacterProperties prop = this.GetProperties(assetId);

                // Characters with no base row, or whose base row was skipped, get no level data.
                if (prop == null)
                {
                    LogError("[CharacterData] Misssing base properties for AssetId=" + assetId);
					continue;
                }

                var levelProp = new CharacterLevelProperties();

                var level = csv.GetInt("Char Base Lv");

        	    // make sure entries are in order
                if (prop.levelProps.Count != level)
                {
                    // A rejected level also blocks every higher level of the same character, since
                    // Count stays where it was.
                    LogError("[CharacterData] Levels not ordered in Character Func csv: AssetId=" + assetId);
                    continue;
                }

                levelProp.spellId       = csv.GetEnum<eSpellId>("Spell Base ID");
                levelProp.spellLevel    = csv.GetInt("Spell Base Lv");
                levelProp.unlockItemType   = csv.GetEnum<eItemTypeId>("Unlock Item Type ID");
                levelProp.unlockItem    = csv.Get("Unlock Item ID");
                levelProp.unlockItemLevel    = csv.GetInt("Unlock Item Lv");
                levelProp.patrolRadius  = csv.GetFloat("Patrol Radius");
                levelProp.scanRadius    = csv.GetFloat("Scan Radius");
                levelProp.healthPoints  = csv.GetFloat("Char Base HP");
                levelProp.totalRegenTimeSecs = csv.GetFloat("Total Regen Time Secs");

                prop.levelProps.Add(levelProp);
            }
        }

		private void LogError(string msg)
		{
			UniversalLogger.LogError(  msg );
		}
		
		/// <summary>
		/// Used for rows skipped on purpose, such as ids outside the character range. LogError is
		/// used for rows that should have loaded.
		/// </summary>
		private void LogWarning(string msg)
		{
			UniversalLogger.LogWarning (msg );
		}
    }
}
