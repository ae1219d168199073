/*
 * Builds a table of achievement base entries from CSV text whose first row names the columns.
 * Columns are located by exact header text; if any of the three required ones is missing, the
 * constructor logs and returns with every slot in data left null. Each row's three fields are
 * parsed into enums with DrUtils.GetEnum, and a row with any unparsable field is logged and
 * skipped. Each entry is stored at the index of its base id, and a later row with the same id
 * replaces an earlier one.
 */
using System.IO;
using System.Collections.Generic;
using LumenWorks.Framework.IO.Csv;
using TelreVo;

namespace TelreVo.Ninja.Game.Shared
{
    public class PlayerAchievementBase
    {
        public PlayerAchievementBaseId baseId;
        public eLocalizationId name;
        public PlayerAchievementCategoryId catId;
    }

    public class PlayerAchievementBaseData
    {
        public PlayerAchievementBaseData(string csvContent)
        {
            // The true argument makes the reader treat the first record as headers.
            CsvReader csvReader = new CsvReader(new StringReader(csvContent), true);
            int fieldCount = csvReader.FieldCount;
            string[] headers = csvReader.GetFieldHeaders();
            int idxId = -1;

            int idxName = -1;
            int idxCatId = -1;

            // Columns with other headers are ignored; if a header repeats, its last column wins.
            for (int i = 0; i < fieldCount; i++)
            {
                switch (headers[i])
                {
                    case "Achievement Base ID":
                        idxId = i;
                        break;

                    case "Achievement Base Name":
                        idxName = i;
                        break;

                    case "Achievement Category ID":
                        idxCatId = i;
                        break;
                }
            }

            if (idxId < 0)
            {
                LogError("Achieve Base: Cannot found csv idx idxId");
                return;
            }

            if (idxName < 0)
            {
                LogError("Achieve Base: Cannot found csv idx idxName");
                return;
            }

            if (idxCatId < 0)
            {
                LogError("Achieve Base: Cannot found csv idx idxCatId");
                return;
            }

            while (csvReader.ReadNextRecord())
            {
                bool parseSuccess;
                PlayerAchievementBase achieve = new PlayerAchievementBase();
                parseSuccess = DrUtils.GetEnum(out achieve.baseId, csvReader[idxId]);

                if (parseSuccess == false)
                {
                    LogError("PlayerAchievementBase: Unsupported PlayerAchievementBaseId! " + csvReader[idxId]);
                    continue;
                }

                parseSuccess = DrUtils.GetEnum(out achieve.name, csvReader[idxName]);

                if (parseSuccess == false)
                {
                    LogError("PlayerAchievementBase: Unsupported eLocalizationId! " + csvReader[idxName]);
                    continue;
                }

                parseSuccess = DrUtils.GetEnum(out achieve.catId, csvReader[idxCatId]);

                if (parseSuccess == false)
                {
                    LogError("PlayerAchievementBase: Unsupported PlayerAchievementCategoryId! " + csvReader[idxCatId]);
                    continue;
                }

                // The array has 39 slots, so an id of 39 or more throws IndexOutOfRangeException
                // and ends loading.
                data[(uint)(achieve.baseId)] = achieve;
            }
        }

        void LogError(string msg)
        {
            UniversalLogger.LogError(msg);
        }

        static Dictionary<string, int> s_columnMap;

        public PlayerAchievementBase[] data = new PlayerAchievementBase[39];
    }
}
