/*
 * Loads achievement rows from CSV text into an array indexed by PlayerAchievementFuncId, where
 * several function ids can share one base id at different levels. The constructor maps column
 * positions from header names and stops with a log if any of the eleven columns is missing. It
 * then converts each row, skipping rows whose enum fields fail. Lookups scan the array by function
 * id, by base id and level, or for the highest level of a base id, which GetGameCenterName turns
 * into a prefixed identifier.
 */
using System;
using System.IO;
using System.Globalization;
using LumenWorks.Framework.IO.Csv;
using TelreVo.Ninja.Game.Shared;


/////////////////////////////////////////////////////////////////////////////////////////

namespace TelreVo.Ninja.Game.Shared
{
    /// <summary>
    /// One achievement step: its function id, the base it belongs to and its level, a condition
    /// type with three raw text parameters, and two typed rewards with float amounts.
    /// </summary>
    public class PlayerAchievementItem
    {
        public PlayerAchievementFuncId id;
        public PlayerAchievementBaseId baseId;
        public int level;
        public PlayerAchievementTypeId typeId;
        public string typeParam1;
        public string typeParam2;
        public string typeParam3;
        public eItemTypeId reward1Type;
        public float reward1Amount;
        public eItemTypeId reward2Type;
        public float reward2Amount;
    }

    public class PlayerAchievementData
    {
        /// <summary>
        /// Prepended unchanged to a function id's enum name in GetGameCenterName.
        /// </summary>
        public static string kGameCenterPrefix = "sg.telrevo.sg.lotg.";
        
        /// <summary>
        /// The index is the numeric function id, and slots without a valid row stay null.
        /// </summary>
        public PlayerAchievementItem[]   data = new PlayerAchievementItem[(uint)PlayerAchievementFuncId.MAX];

        
        public PlayerAchievementData(string csvContent)
        {
            CsvReader csv;
            csv = new CsvReader(new StringReader(csvContent), true);

            int fieldCount = csv.FieldCount;
            string[] headers = csv.GetFieldHeaders();

            int idxFuncId            = -1;
            int idxBaseId            = -1;
            int idxLv                = -1;
            int idxTypeId            = -1;
            int idxTypeParam1        = -1;
            int idxTypeParam2        = -1;
            int idxTypeParam3        = -1;
            int idxReward1Type       = -1;
            int idxReward1Amt        = -1;
            int idxReward2Type       = -1;
            int idxReward2Amt        = -1;

            // Positions come from header text, so column order in the file is free. A repeated
            // header keeps its last position.
            for (int i = 0; i < fieldCount; i++)
            {
                switch (headers[i])
                {
                    case "Achievement Func ID":              idxFuncId            = i; break;
                    case "Belong Achievement Base ID":       idxBaseId            = i; break;
                    case "Achievement Lv":                   idxLv                = i; break;
                    case "Achievement Type ID":              idxTypeId            = i; break;
                    case "Achievement Type Parameter 1":     idxTypeParam1        = i; break;
                    case "Achievement Type Parameter 2":     idxTypeParam2        = i; break;
                    case "Achievement Type Parameter 3":     idxTypeParam3        = i; break;
                    case "Reward 1 Type ID":                 idxReward1Type       = i; break;
                    case "Reward 1 Amt":                     idxReward1Amt        = i; break;
                    case "Reward 2 Type ID":                 idxReward2Type       = i; break;
                    case "Reward 2 Amt":                     idxReward2Amt        = i; break;
                } // switch / header name
            } // for / fieldCount

            // All eleven columns are required. The first missing one is logged and the constructor
            // returns with data still all null.
            if (idxFuncId < 0)
            {
                LogError("AchieveData: Cannot found csv idx idxFuncId"); return;
            }
            if (idxBaseId < 0)
            {
                LogError("AchieveData: Cannot found csv idx idxBaseId"); return;
            }
            if (idxLv < 0)
            {
                LogError("AchieveData: Cannot found csv idx idxLv"); return;
            }
            if (idxTypeId < 0)
            {
                LogError("AchieveData: Cannot found csv idx idxTypeId"); return;
            }
            if (idxTypeParam1 < 0)
            {
                LogError("AchieveData: Cannot found csv idx idxTypeParam1"); return;
            }
            if (idxTypeParam2 < 0)
            {
                LogError("AchieveData: Cannot found csv idx idxTypeParam2"); return;
            }
            if (idxTypeParam3 < 0)
            {
                LogError("AchieveData: Cannot found csv idx idxTypeParam3"); return;
            }
            if (idxReward1Type < 0)
            {
                LogError("AchieveData: Cannot found csv idx idxReward1Type"); return;
            }
            if (idxReward1Amt < 0)
            {
                LogError("AchieveData: Cannot found csv idx idxReward1Amt"); return;
            }
            if (idxReward2Type < 0)
            {
                LogError("AchieveData: Cannot found csv idx idxReward2Type"); return;
            }
            if (idxReward2Amt < 0)
            {
                LogError("AchieveData: Cannot found csv idx idxReward2Amt"); return;
            }

            bool bRet;
            while (csv.ReadNextRecord())
            {
                PlayerAchievementItem item = new PlayerAchievementItem();

                // Each enum column is checked in turn. On the first failure the row is logged and
                // dropped, and any fields already set on that item are discarded with it.
                bRet = DrUtils.GetEnum<PlayerAchievementFuncId>(out item.id, csv[idxFuncId]);
                if (!bRet)
                {
                    LogError("Unsupported PlayerAchievementFuncId! " + csv[idxFuncId]); continue;
                }
                bRet = DrUtils.GetEnum<PlayerAchievementBaseId>(out item.baseId, csv[idxBaseId]);
                if (!bRet)
                {
                    LogError("Unsupported PlayerAchievementFuncId! " + csv[idxBaseId]); continue;
                }

                // The level and both amounts use Parse without a guard, so a malformed number
                // throws out of the constructor instead of skipping the row.
                item.level = int.Parse(csv[idxLv]);

                bRet = DrUtils.GetEnum<PlayerAchievementTypeId>(out item.typeId, csv[idxTypeId]);
                if (!bRet)
                {
                    LogError("Unsupported PlayerAchievementTypeId! " + csv[idxTypeId]); continue;
                }
                // Type parameters are kept as raw strings, and any meaning is left to the code
                // that reads them.
                item.typeParam1 = csv[idxTypeParam1];
                item.typeParam2 = csv[idxTypeParam2];
                item.typeParam3 = csv[idxTypeParam3];

                bRet = DrUtils.GetEnum<eItemTypeId>(out item.reward1Type, csv[idxReward1Type]);
                if (!bRet)
                {
                    LogError("Unsupported eItemTypeId ! Reward1Type" + csv[idxReward1Type]); continue;
                }
                // Invariant culture makes "1.5" parse the same way on every device locale.
                item.reward1Amount = float.Parse(csv[idxReward1Amt], CultureInfo.InvariantCulture);

                bRet = DrUtils.GetEnum<eItemTypeId>(out item.reward2Type, csv[idxReward2Type]);
                if (!bRet)
                {
                    LogError("Unsupported eItemTypeId ! Reward2Type" + csv[idxReward2Type]); continue;
                }
                item.reward2Amount = float.Parse(csv[idxReward2Amt], CultureInfo.InvariantCulture);

                // Each row is stored at its own function id, so a repeated id overwrites the
                // earlier row.
                data[(uint)item.id] = item;
            } // while / csv.ReadNextRecord()
        } // constructor

        /// <summary>
        /// GameCenter에 등록된 Achievement 텍스트 아이디 반환(lotg.[AchievementBaseName]_[AchievementLevel])
        /// </summary>
        public string GetGameCenterName(PlayerAchievementBaseId baseId)
        {
            // Uses the highest-level step of the base, not a fixed level. A base with no rows
            // gives an empty string.
            PlayerAchievementItem p = GetMaxLevel(baseId);
            if (p == null) return string.Empty;

            // The result is the prefix followed by the function id's enum name, not by the base
            // name or level.
            return kGameCenterPrefix + p.id.ToString();
        }
        /// <summary>
        /// Scans every slot and returns the one whose id matches, or null if none does. Because
        /// rows are stored at their own id, this finds the same entry as indexing data directly.
        /// </summary>
        public PlayerAchievementItem Get(PlayerAchievementFuncId funId)
        {
            foreach (PlayerAchievementItem item in data)
            {
                if (item == null) continue;
                if (item.id != funId) continue;
                return item;
            }
            return null;
        }
        /// <summary>
        /// Returns the first entry in function-id order whose base and level both match, or null if
        /// no row has that pair.
        /// </summary>
        public PlayerAchievementItem Get(PlayerAchievementBaseId baseId, int level)
        {
            foreach (PlayerAchievementItem item in data)
            {
                if (item == null) continue;
                if (item.baseId != baseId) continue;
                if (item.level != level) continue;
                return item;
            }
            return null;
        }

        /// <summary>
        /// Keeps the entry with the greatest level among rows of this base. Levels 1, 3, 2 in id
        /// order give the level-3 entry. When top levels tie, the strict comparison keeps the one
        /// with the lower function id.
        /// </summary>
        public PlayerAchievementItem GetMaxLevel(PlayerAchievementBaseId baseId)
        {
            PlayerAchievementItem result = null;
            foreach (PlayerAchievementItem item in data)
            {
                if (item == null) continue;
                if (item.baseId != baseId) continue;

                if (result == null)
                    result = item;
                else if (item.level > result.level)
                    result = item;
            }
            return result;
        }

        private void LogError(string msg)
        {
            UniversalLogger.LogError(msg);
        }
    } // class
}; // namespace

/////////////////////////////////////////////////////////////////////////////////////////
