/*
 * Loads the login reward table from CSV text into an array indexed by LoginRewardId, and answers
 * lookups by accumulated day count. The constructor finds each required column by header name,
 * then converts each row, logging and skipping rows whose enum fields do not parse. The two
 * day-count queries scan that array in id order and return null when nothing fits.
 */
using System.IO;
using LumenWorks.Framework.IO.Csv;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo.Ninja.Game.Shared
{
    public class LoginRewardItem
    {
        public LoginRewardId id;
        public eLocalizationId name;        // (text id)		
        public int dayCount;
        public GameRewardPackId rewardPackId;
        public int rewardNum;
    }

    public class LoginReward
    {

        /// <summary>
        /// Slots for ids with no valid row stay null, and every query below skips them.
        /// </summary>
        public LoginRewardItem[] data = new LoginRewardItem[(uint)LoginRewardId.MAX];

        public LoginReward(string csvContent)
        {
            CsvReader csv;
            csv = new CsvReader(new StringReader(csvContent), true);

            int fieldCount = csv.FieldCount;
            string[] headers = csv.GetFieldHeaders();

            int idxId = -1;
            int idxName = -1;
            int idxDayCount = -1;
            int idxRewardPackId = -1;
            int idxRewardNum = -1;

            // Columns are found by header text, so their order in the file does not matter. If a
            // header repeats, the later column is used.
            for (int i = 0; i < fieldCount; i++)
            {
                switch (headers[i])
                {
                    case "Login Reward ID": idxId = i; break;
                    case "Login Reward Name": idxName = i; break;
                    case "Accumulative Day Count": idxDayCount = i; break;
                    case "Reward Pack ID": idxRewardPackId = i; break;
                    case "Reward Num": idxRewardNum = i; break;
                } // switch / header name
            } // for / fieldCount

            // A missing column is logged and the constructor returns at once, leaving every entry
            // of data null.
            if (idxId < 0)
            {
                LogError("LoginReward: Cannot found csv idx idxId"); return;
            }
            if (idxName < 0)
            {
                LogError("LoginReward: Cannot found csv idx idxName"); return;
            }
            if (idxDayCount < 0)
            {
                LogError("LoginReward: Cannot found csv idx idxDayCount"); return;
            }
            if (idxRewardPackId < 0)
            {
                LogError("LoginReward: Cannot found csv idx idxRewardPackId"); return;
            }
            if (idxRewardNum < 0)
            {
                LogError("LoginReward: Cannot found csv idx idxRewardNum"); return;
            }

            bool bRet;
            while (csv.ReadNextRecord())
            {
                LoginRewardItem item = new LoginRewardItem();

                // Each enum failure logs the raw text and skips only that row.
                bRet = DrUtils.GetEnum<LoginRewardId>(out item.id, csv[idxId]);
                if (!bRet)
                {
                    LogError("Unsupported Login Reward ID " + csv[idxId]); continue;
                }
                bRet = DrUtils.GetEnum<eLocalizationId>(out item.name, csv[idxName]);
                if (!bRet)
                {
                    LogError("Unsupported Login Reward Name " + csv[idxName]); continue;
                }
                // int.Parse is not guarded here, so a non-numeric day count or reward number
                // throws out of the constructor.
                item.dayCount = int.Parse(csv[idxDayCount]);
                bRet = DrUtils.GetEnum<GameRewardPackId>(out item.rewardPackId, csv[idxRewardPackId]);
                if (!bRet)
                {
                    LogError("Unsupported Reward Id " + csv[idxRewardPackId]); continue;
                }
                item.rewardNum = int.Parse(csv[idxRewardNum]);

                // A later row with the same id overwrites an earlier one.
                data[(uint)item.id] = item;

            } // while / csv.ReadNextRecord()
        } // constructor


        /// <summary>
        /// Looks for an exact match on dayCount. Day 0 or below returns null before scanning, and
        /// when day counts repeat the lowest id wins.
        /// </summary>
        public LoginRewardItem GetByDayCount(int day)
        {
            if (day <= 0) return null;

            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] != null && data[i].dayCount == day)
                {
                    return data[i];
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the first entry in id order whose dayCount is at least day. With ids 0, 1 and 2
        /// holding days 1, 3 and 7, day 4 returns the day-7 entry. The result is the nearest later
        /// day only when dayCount rises with id.
        /// </summary>
        public LoginRewardItem GetNextByDayCount(int day)
        {
            if (day <= 0) return null;

            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] != null && data[i].dayCount >= day)
                {
                    return data[i];
                }
            }
            return null;
        }

        private void LogError(string msg)
        {
            UniversalLogger.LogError(msg);
        }
    } // class
};

/////////////////////////////////////////////////////////////////////////////////////////
