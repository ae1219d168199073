/*
 * Holds three player tables parsed from CSV text: battle rating bands, required XP per level, and
 * title definitions. Each parse runs in its own try block, so one bad table is logged without
 * stopping the others. Rating code finds a band with FindRatingGroup, then uses its K value for
 * the match delta and its decay settings for idle decay.
 */
using System;
using System.Collections.Generic;
using LumenWorks.Framework.IO.Csv;
using TelreVo.Ninja.Game.Shared;

/////////////////////////////////////////////////////////////////////////////////////////

namespace TelreVo.Ninja.Game.Shared
{
    /// <summary>
    /// A rating band with inclusive bounds min to max, the K factor for rating changes, and a decay
    /// amount applied once a period of TimeSpan ticks has passed.
    /// </summary>
    public class BattleRatingGroup
    {
        public PlayerBattleRatingId ratingClass;
        public eLocalizationId name;
        public int min;
        public int max;

        public int K;

        public int decayAmount;
        public long totalDecayPeriodTicks;
        public string landTemplate;
    }

    public class TitleProperties
    {
        public ePlayerTitleId id;
        public eLocalizationId name;
        public eLocalizationId desc;
        public UnlockRequireType unlockReqType;
        public int unlockReqValue;
        public string iconName;
        public string frameName;
    }

    public class PlayerData
    {
        private BattleRatingGroup[] battleRatingGroups = new BattleRatingGroup[(int)PlayerBattleRatingId.MAX];
        /// <summary>
        /// One entry per CSV row, in file order, where index 0 is level 1.
        /// </summary>
        private List<int> levelReqXPs = new List<int>();

        private TitleProperties[] allTitleProps = new TitleProperties[(int)ePlayerTitleId.MAX]; 

        public PlayerData(string battleRatingContent, string playerLevelContent, string playerTitleContent)
        {
            try
            {
                ParseBattleRatingCsv(battleRatingContent);
            }
            catch (Exception e)
            {
                LogError("[PlayerData] Failed to parse Player Data. Exception: " + e.ToString());
            }

            try
            {
                ParseLevelDataCsv(playerLevelContent);
            }
            catch (Exception e)
            {
                LogError("[PlayerData] Failed to parse Player Level Data. Exception: " + e.ToString());
            }

            try
            {
                ParseTitleDataCsv(playerTitleContent);
            }
            catch (Exception e)
            {
                LogError("[TitleData] Failed to parse Player Title Data. Exception: " + e.ToString());
            }
        }

        public BattleRatingGroup[] GetBattleRatingGroups()
        {
            return battleRatingGroups;
        }

        // numStars: 0 = lost, to determine if ratingDelta > 0
        public void CalculateAttackerRatingDelta(int attackerRating, int opponentRating, int numStars, out int ratingDelta)
        {
            // Logistic expected score. When both ratings are equal the exponent is 0, the power is
            // 1, and expectedWin is 0.5.
            float expectedWin = 1.0f / (float)(1.0 + System.Math.Pow(GameDefinitions.DEF_PLAYER_BATTLE_RATING_DIFF_WIN_EXPECT_RATIO, (double)(opponentRating - attackerRating) / GameDefinitions.DEF_PLAYER_BATTLE_RATING_DIFF_WIN_EXPECT));
            // K comes from the band of the average of both ratings, not from the attacker's own
            // band.
            BattleRatingGroup ratingGroup = FindRatingGroup((attackerRating + opponentRating) / 2);

            float K = ratingGroup.K;
            float newRating = 0ul;
            if (numStars > 0)
            {
                newRating = attackerRating + K * (1.0f - expectedWin);
            }
            else
            {
                newRating = attackerRating - K * expectedWin;
            }

            float d = newRating - attackerRating;
            // Keeps a loss from taking the rating below zero: a rating of 10 that would lose 15
            // gets -10.
            if (attackerRating + d < 0.0f)
                d = -attackerRating;

            // Wins are scaled by stars out of three. With K 30 and equal ratings a win gives 15,
            // and 2 stars turn that into 10.
            if (numStars > 0)
                d = (numStars / 3.0f) * d;

            // Rounds away from zero, so 9.2 becomes 10 and -9.2 becomes -10.
            if (d < 0.0f)
                ratingDelta = (int)System.Math.Floor(d);
            else
                ratingDelta = (int)System.Math.Ceiling(d);
        }

        /// <summary>
        /// A rating below the first band's min maps to that band. Otherwise it gets the first band
        /// in array order whose inclusive range holds the rating, or DIAMOND when none does. Every
        /// slot must have been filled by the rating CSV.
        /// </summary>
        public BattleRatingGroup FindRatingGroup(int rating)
        {
            if (rating < battleRatingGroups[0].min)
                return battleRatingGroups[0];

            foreach (BattleRatingGroup group in battleRatingGroups)
            {
                if (rating >= group.min && rating <= group.max)
                {
                    return group;
                }
            }

            return battleRatingGroups[(int)PlayerBattleRatingId.DIAMOND];
        }

        public int GetDecayedRating(int rating, long lastRatingDecayTicks, long nowTicks)
        {
            BattleRatingGroup ratingGroup = FindRatingGroup(rating);

            if (ratingGroup == null)
                return rating;

            // Applies at most one decay step per call. With a one-day period, a call after 30
            // hours subtracts decayAmount once, floored at 0.
            if (nowTicks - lastRatingDecayTicks < ratingGroup.totalDecayPeriodTicks)
            {
                return rating; // Don't max window closed to allow user it do multiple battles that day
            }
            else
            {
                return System.Math.Max(0, rating - ratingGroup.decayAmount);
            }
        }
        private void ParseBattleRatingCsv(string content)
        {
            Csv csv = new Csv(content);
            while (csv.reader.ReadNextRecord())
            {
                BattleRatingGroup g = new BattleRatingGroup();
                g.ratingClass = csv.GetEnum<PlayerBattleRatingId>("Player Battle Rating ID");
                g.name = csv.GetEnum<eLocalizationId>("Player Battle Rating Name");

                g.min = csv.GetInt("Rating Min");
                g.max = csv.GetInt("Rating Max");
                g.K = csv.GetInt("K Value");
                g.decayAmount = csv.GetInt("Decay Amt");
                // The CSV gives seconds, and converting to ticks lets GetDecayedRating compare
                // directly with tick timestamps.
                g.totalDecayPeriodTicks = TimeSpan.FromSeconds(csv.GetInt("Total Decay Period Secs")).Ticks;
                g.landTemplate = csv.Get("Land 1 Template Name");

                // Bands, like titles below, are stored by their own enum id, so a repeated id
                // keeps the last row.
                battleRatingGroups[(int)g.ratingClass] = g;
            }
        }

        /// <summary>
        /// Levels past the table reuse the last row: with 10 rows, level 15 reads index 9.
        /// </summary>
        public int GetLevelRequiredXP(int lv)
        {
            int index = (lv - 1);
            if (index >= this.levelReqXPs.Count)
                index = this.levelReqXPs.Count - 1;
            return this.levelReqXPs[index];
        }

        private void ParseLevelDataCsv(string content)
        {
            Csv csv = new Csv(content);
            while (csv.reader.ReadNextRecord())
            {
                int requiredXP = csv.GetInt("Req XP");
                this.levelReqXPs.Add(requiredXP);
            }
        }

        public TitleProperties GetTitleProperties(ePlayerTitleId title_id)
        {
            return this.allTitleProps[(int)title_id];
        }
        private void ParseTitleDataCsv(string content)
        {
            Csv csv = new Csv(content);
            while (csv.reader.ReadNextRecord())
            {
                TitleProperties p = new TitleProperties();
                p.id = csv.GetEnum<ePlayerTitleId>("Player Title Base ID");
                p.name = csv.GetEnum<eLocalizationId>("Player Title Base Name");
                p.desc = csv.GetEnum<eLocalizationId>("Player Title Base Desc");
                p.unlockReqType = csv.GetEnum<UnlockRequireType>("Unlock Require Type ID");
                p.unlockReqValue = csv.GetInt("Unlock Require Value");
                p.iconName = csv.Get("Icon Resource Name");
                p.frameName = csv.Get("Frame Resource Name");

                this.allTitleProps[(int)p.id] = p;
            }
        }
        private void LogError(string msg)
        {
            UniversalLogger.LogError(msg);
        }

        private void LogWarning(string msg)
        {
            UniversalLogger.LogWarning(msg);
        }
    }
};

/////////////////////////////////////////////////////////////////////////////////////////
