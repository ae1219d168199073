/////////////////////////////////////////////////////////////////////////////////////////

using TelreVo.Ninja.Game.Shared;
using System;
using UnityEngine;

namespace TelreVo.Ninja.Game.Shared
{
    /// <summary>
    /// 승격 유물 정보
    /// </summary>
    public class RelicProperties
    {
        public eRelicId id = eRelicId.NOT_USED_0;              // [I] 유물 아이디
        public eLocalizationId name = eLocalizationId.NOT_USED_0;    // [I] 유물 이름
    }

    /// <summary>
    /// Groups up to five relic ids, each with a count, plus the entity and level that the group
    /// rewards. relicIds[k] and relicNums[k] describe the same slot.
    /// </summary>
    public class RelicCollectionProperties
    {
        public eRelicCollectionId id = eRelicCollectionId.NOT_USED_0;            // [I] 승격 유물 묶음 아이디
        public eRelicId[] relicIds = new eRelicId[5];       // [I] 승격 유물 아이디 묶음
        public int[] relicNums = new int[5];       // [I] 승격 유물 숫자 묶음
        public eItemTypeId rewardType = eItemTypeId.ITY_NULL;        // [I] 보상 타입
        public eEntityAssetId rewardEntityAssetId = eEntityAssetId.BBS_NULL;// [I] 보상 대상 전투원 아이디 
        public int rewardEntityLevel = 0;     // [I] 보상 대상 전투원 계급
    }
    /// <summary>
    /// Relic and relic-collection tables, parsed from two CSV texts in the constructor. Lookups
    /// either index by id or scan for a reward match.
    /// </summary>
    public class HeroData
    {
        /// <summary>
        /// Both arrays are indexed by the enum value of the id, so a slot stays null when the CSV
        /// has no row for that id.
        /// </summary>
        private RelicProperties[] relicProps = new RelicProperties[(int)eRelicId.MAX];
        private RelicCollectionProperties[] relicCollectionProps = new RelicCollectionProperties[(int)eRelicCollectionId.MAX];

        /// <summary>
        /// Both parses share one try block, so an exception in the relic base CSV is logged once
        /// and the collection table is never parsed.
        /// </summary>
        public HeroData(string relicBaseContent, string relicCollectionBaseContent)
        {
            try
            {
                ParseRelicBaseCsv(relicBaseContent);
                ParseRelicCollectionCsv(relicCollectionBaseContent);
            }
            catch (Exception e)
            {
                UniversalLogger.LogError("[HeroData] Failed to parse CSV. Exception: " + e.ToString());
            }
        }

        /// <summary>
        /// Returns null for ids with no CSV row. Ids at or past MAX throw from the array index.
        /// </summary>
        public RelicProperties GetRelicProperties(eRelicId id)
        {
            return relicProps[(int)id];
        }


        public RelicCollectionProperties GetRelicCollectionProperties(eRelicCollectionId relic_col_id)
        {
            return relicCollectionProps[(int)relic_col_id];
        }

        /// <summary>
        /// Scans in collection-id order. The first collection whose reward entity and level both
        /// match is returned, and null means none match.
        /// </summary>
        public RelicCollectionProperties GetRelicCollectionPropertiesByReward(eEntityAssetId assetId, int level)
        {
            for (int i = 0; i < relicCollectionProps.Length; i++)
            {
                if (relicCollectionProps[i] == null)
                    continue;

                if (relicCollectionProps[i].rewardEntityAssetId == assetId
                    && relicCollectionProps[i].rewardEntityLevel == level)
                {
                    return relicCollectionProps[i];
                }
            }

            return null;
        }

        private void ParseRelicBaseCsv(string content)
        {
            Csv csv = new Csv(content);
            while (csv.reader.ReadNextRecord())
            {
                var Enum = csv.GetEnum<eRelicId>("Relic Base ID");
                // A row whose id is NOT_USED_0 is skipped, so that slot is never filled.
                if (Enum == eRelicId.NOT_USED_0)
                    continue;

                RelicProperties relicPro = new RelicProperties();

                relicPro.id = Enum;
                relicPro.name = csv.GetEnum<eLocalizationId>("Relic Base Name", "MSG_NULL");
                relicProps[(int)Enum] = relicPro;
            }
        }


        private void ParseRelicCollectionCsv(string content)
        {
            Csv csv = new Csv(content);

            while (csv.reader.ReadNextRecord())
            {
                var Enum = csv.GetEnum<eRelicCollectionId>("Relic Collection ID");
                if (Enum == eRelicCollectionId.NOT_USED_0)
                    continue;

                RelicCollectionProperties p = new RelicCollectionProperties();

                p.id = Enum;
                p.rewardType = csv.GetEnum<eItemTypeId>("Reward Type ID");
                p.rewardEntityAssetId = csv.GetEnum<eEntityAssetId>("Reward Base ID");
                p.rewardEntityLevel = csv.GetInt("Reward Base Lv");

                // Builds the header names "Relic 1 Base ID" to "Relic 5 Base ID", and the matching
                // Num columns, and stores column i at index i - 1. This fills all five slots of
                // the fixed-size arrays.
                for (int i = 1; i <= 5; i++)
                {
                    p.relicIds[i - 1] = csv.GetEnum<eRelicId>("Relic " + i + " Base ID");
                    p.relicNums[i - 1] = csv.GetInt("Relic " + i + " Num");
                }

                // A second row with the same collection id replaces the first.
                relicCollectionProps[(int)Enum] = p;
            }
        }
    }
}
