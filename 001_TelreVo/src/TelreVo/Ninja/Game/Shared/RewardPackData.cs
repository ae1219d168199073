/*
 * Reads the reward pack CSV into an array indexed by the integer value of GameRewardPackId. Each
 * pack holds up to ten item rewards, with drop rates rescaled to sum to 100. A parse failure is
 * caught and logged in the constructor, leaving the packs read before it in place and the rest
 * null.
 */
using JsonFx;
using JsonFx.Json;
using LumenWorks.Framework.IO.Csv;
using System;
using System.Collections.Generic;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo.Ninja.Game.Shared
{
    public class RewardPackItem
    {
        public eItemTypeId itemType;
        public int itemNum;
        public UnlockRequireType unlockReqType;
        public int unlockReqValue;
        public eRelicId relicRewardId;
        /// <summary>
        /// After parsing, this is the item's share of its pack, in percent.
        /// </summary>
        public float dropRate;
    }

    public class RewardPackProperties
    {
        public GameRewardPackId id;
        public eLocalizationId name;
        public List<RewardPackItem> rewards;

        public RewardPackProperties() 
        {
            rewards = new List<RewardPackItem>();
        }
    }

    public class RewardPackData
    {
        /// <summary>
        /// Slot k holds the pack whose id has integer value k. Slots with no CSV row stay null.
        /// </summary>
        RewardPackProperties[] rewardPackProperties = new RewardPackProperties[211];

        public RewardPackData(string content)
        {
            try
            {
                ParseRelicBaseCsv(content);
            }
            catch (Exception ex)
            {
                UniversalLogger.LogError("[RewardPackData] Failed to parse cvs. Exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns null for an id that had no CSV row.
        /// </summary>
        public RewardPackProperties GetProperties(GameRewardPackId id)
        {
            return rewardPackProperties[(int)id];
        }

        void ParseRelicBaseCsv(string content)
        {
            Csv csv = new Csv(content);

            while (csv.reader.ReadNextRecord())
            {
                GameRewardPackId id = csv.GetEnum<GameRewardPackId>("Reward Pack ID");

                if (id == GameRewardPackId.NULL)
                {
                    continue;
                }

                RewardPackProperties node = new RewardPackProperties();
                node.id = id;
                node.name = csv.GetEnum<eLocalizationId>("Reward Pack Name");

                for (int i = 1; i <= 10; ++i)
                {
                    // Slots with type ITY_NULL are skipped, so a pack lists only its filled slots,
                    // in slot order.
                    eItemTypeId itemType = csv.GetEnum<eItemTypeId>("Reward " + i.ToString() + " Type ID");

                    if (itemType == eItemTypeId.ITY_NULL)
                    {
                        continue;
                    }

                    RewardPackItem reward = new RewardPackItem();
                    reward.itemType = itemType;
                    reward.itemNum = csv.GetInt("Reward " + i.ToString() + " Num");

                    // Only relic rewards read a specific id column; every other type gets
                    // RBS_NULL.
                    if (itemType == eItemTypeId.ITY_RELIC)
                    {
                        reward.relicRewardId = csv.GetEnum<eRelicId>("Reward " + i.ToString() + " ID");
                    }
                    else
                    {
                        reward.relicRewardId = eRelicId.RBS_NULL;
                    }

                    reward.unlockReqType = csv.GetEnum<UnlockRequireType>("Reward " + i.ToString() + " Unlock Require Type ID");
                    reward.unlockReqValue = csv.GetInt("Reward " + i.ToString() + " Unlock Require Value");
                    reward.dropRate = csv.GetFloat("Reward " + i.ToString() + " Percent");
                    node.rewards.Add(reward);
                }

                float cumulativeRate = 0;

                // Normalization example: rates 30 and 10 sum to 40 and become 75 and 25.
                foreach(RewardPackItem item in node.rewards)
                {
                    cumulativeRate += item.dropRate;
                }

                // If every rate is zero, the rates stay zero and no division by zero happens.
                if (cumulativeRate > 0)
                {
                    foreach (RewardPackItem item in node.rewards)
                    {
                        item.dropRate = item.dropRate / cumulativeRate * 100;
                    }
                }

                // A later row with the same id replaces the earlier pack.
                rewardPackProperties[(int)id] = node;
            }
        }
    }
}
