/*
 * Builds a table of achievement categories from headered CSV text, locating the ID and Name
 * columns by exact header text. A missing column is logged and leaves every slot of data null.
 * Rows whose id or name cannot be parsed into its enum are logged and skipped. Each remaining
 * entry is stored at its category id, with later duplicates replacing earlier ones.
 */
using System.IO;
using System.Collections.Generic;
using LumenWorks.Framework.IO.Csv;
using TelreVo;

namespace TelreVo.Ninja.Game.Shared
{
	public class PlayerAchievementCategory
	{
        public PlayerAchievementCategoryId catId;
        public eLocalizationId name;
    }

    public class PlayerAchievementCategoryData
	{
		public PlayerAchievementCategoryData(string csvContent)
        {
            // The true argument treats the first record as column headers.
            CsvReader csvReader = new CsvReader(new StringReader(csvContent), true);
            int fieldCount = csvReader.FieldCount;
            string[] headers = csvReader.GetFieldHeaders();
            int idxId = -1;

            int idxName = -1;

            // Other columns are ignored; a repeated header resolves to its last column.
            for (int i = 0; i < fieldCount; i++)
            {
                switch (headers[i])
                {
                    case "Achievement Category ID":
                        idxId = i;
                        break;

                    case "Achievement Category Name":
                        idxName = i;
                        break;
                }
            }

            if (idxId < 0)
            {
                LogError("Achieve Category: Cannot found csv idx idxId");
                return;
            }

            if (idxName < 0)
            {
                LogError("Achieve Category: Cannot found csv idx idxName");
                return;
            }

            while (csvReader.ReadNextRecord())
            {
                bool parseSuccess;
                PlayerAchievementCategory achieve = new PlayerAchievementCategory();
                parseSuccess = DrUtils.GetEnum(out achieve.catId, csvReader[idxId]);

                if (parseSuccess == false)
                {
                    LogError("PlayerAchievementCategory: Unsupported PlayerAchievementCategoryId! " + csvReader[idxId]);
                    continue;
                }

                parseSuccess = DrUtils.GetEnum(out achieve.name, csvReader[idxName]);

                if (parseSuccess == false)
                {
                    LogError("PlayerAchievementCategory: Unsupported eLocalizationId! " + csvReader[idxName]);
                    continue;
                }

                // With 6 slots, a category id of 6 or more throws IndexOutOfRangeException and
                // stops loading.
                data[(uint)(achieve.catId)] = achieve;
            }
        }

        void LogError(string msg)
        {
            UniversalLogger.LogError(msg);
        }

        static Dictionary<string, int> s_columnMap;

        public PlayerAchievementCategory[] data = new PlayerAchievementCategory[6];
    }
}
