/*
 * Builds a table of achievement types from headered CSV text, finding the ID and Desc columns by
 * exact header text. If either is missing, the error is logged and every slot of data stays null.
 * Rows whose id or description fails to parse into its enum are logged and skipped. The rest are
 * stored at their type id, with later duplicates overwriting earlier ones.
 */
using System.IO;
using System;
using System.Collections.Generic;
using LumenWorks.Framework.IO.Csv;
using TelreVo;

namespace TelreVo.Ninja.Game.Shared
{
	public class PlayerAchievementType
	{
        public PlayerAchievementTypeId typeId;
        public eLocalizationId desc;
    }

    public class PlayerAchievementTypeData
	{
		public PlayerAchievementTypeData(string csvContent)
        {
            // The true argument treats the first record as headers.
            CsvReader csvReader = new CsvReader(new StringReader(csvContent), true);
            int fieldCount = csvReader.FieldCount;
            string[] headers = csvReader.GetFieldHeaders();
            int idxId = -1;

            int idxDesc = -1;

            // Unrecognized headers are ignored; a repeated one resolves to its last column.
            for (int i = 0; i < fieldCount; i++)
            {
                switch (headers[i])
                {
                    case "Achievement Type ID":
                        idxId = i;
                        break;

                    case "Achievement Type Desc":
                        idxDesc = i;
                        break;
                }
            }

            if (idxId < 0)
            {
                LogError("Achieve Type: Cannot found csv idx idxId");
                return;
            }

            if (idxDesc < 0)
            {
                LogError("Achieve Type: Cannot found csv idx idxDesc");
                return;
            }

            while (csvReader.ReadNextRecord())
            {
                bool parseSuccess;
                PlayerAchievementType achieve = new PlayerAchievementType();
                parseSuccess = DrUtils.GetEnum(out achieve.typeId, csvReader[idxId]);

                if (parseSuccess == false)
                {
                    LogError("PlayerAchievementType: Unsupported PlayerAchievementCategoryId! " + csvReader[idxId]);
                    continue;
                }

                parseSuccess = DrUtils.GetEnum(out achieve.desc, csvReader[idxDesc]);

                if (parseSuccess == false)
                {
                    LogError("PlayerAchievementType: Unsupported eLocalizationId! " + csvReader[idxDesc]);
                    continue;
                }

                // With 33 slots, a type id of 33 or more throws IndexOutOfRangeException and stops
                // loading.
                data[(uint)(achieve.typeId)] = achieve;
            }
        }

        void LogError(string msg)
        {
            UniversalLogger.LogError(msg);
        }

        static Dictionary<string, int> s_columnMap;

        public PlayerAchievementType[] data = new PlayerAchievementType[33];
    }
}
