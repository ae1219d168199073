/*
 * Parses a repop CSV into packs of up to ten weighted entries. It then answers which pack contains
 * a given asset, and makes a weighted random pick from the player default pack. Each entry's
 * Chance is stored as a running total, so one uniform draw, compared against the entries in list
 * order, selects one entry.
 */
using JsonFx;
using JsonFx.Json;
using LumenWorks.Framework.IO.Csv;
using System;
using System.Collections.Generic;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo.Ninja.Game.Shared
{
    public class RepopData
    {
        /// <summary>
        /// One entry in a pack. Chance is cumulative, not this entry's own share.
        /// </summary>
        public class RepopDataNode
        {
            public eItemTypeId Type { get; set; }
            public eEntityAssetId RepopItem { get; set; }
            public int RepopLevel { get; set; }
            public float Chance { get; set; }
            public bool IgnoreMax { get; set; }
        }

        public class RepopPack
        {
            public RepopPack()
            {
                nodes = new List<RepopDataNode>();
            }
            public string Id { get; set; }
            public List<RepopDataNode> nodes { get; set; }
        }

        public RepopData(string csvContent)
        {
            List = new List<RepopPack>();

            Csv csv = new Csv(csvContent);

            while (csv.reader.ReadNextRecord())
            {
                RepopPack pack = new RepopPack();
                pack.Id = csv.Get("Repop Pack ID");

                // Running sum across the row's entries: percents 20 and 30 give Chance 0.2 and
                // 0.5.
                float cumulativeChance = 0;

                for (int i = 1; i <= 10; ++i)
                {
                    RepopDataNode node = new RepopDataNode();
                    // Enum.Parse throws on a name not in eItemTypeId, which ends the constructor.
                    node.Type = (eItemTypeId)(int)System.Enum.Parse(typeof(eItemTypeId), csv.Get(string.Format("Repop {0} Type ID", i)));

                    // Empty slots are skipped without adding to the running chance, so gaps
                    // between slots do not shift later totals.
                    if (node.Type == eItemTypeId.ITY_NULL)
                    {
                        continue;
                    }

                    node.RepopItem = (eEntityAssetId)(int)System.Enum.Parse(typeof(eEntityAssetId), csv.Get(string.Format("Repop {0} ID", i)));
                    node.RepopLevel = csv.GetInt(string.Format("Repop {0} Lv", i));
                    cumulativeChance += csv.GetFloat(string.Format("Repop {0} Percent", i)) / 100;
                    node.Chance = cumulativeChance;
                    node.IgnoreMax = csv.GetBool(string.Format("Repop {0} Ignore Max Flag", i));

                    pack.nodes.Add(node);
                }

                List.Add(pack);
            }
        }

        public List<RepopPack> List { get; private set; }

        public RepopPack GetById(string repopId)
        {
            return List.Find(e => e.Id == repopId);
        }

        public string GetRepopId(string assetId)
        {
            eEntityAssetId aid;

            // An asset name that does not parse as eEntityAssetId returns an empty string, the
            // same result as an asset found in no pack.
            bool ok = DrUtils.GetEnum<eEntityAssetId>(out aid, assetId);

            if (!ok)
            {
                return string.Empty;
            }

            return GetRepopId(aid);
        }

        /// <summary>
        /// Returns the first pack, in CSV order, with any entry for this asset, or an empty string
        /// if no pack has one.
        /// </summary>
        public string GetRepopId(eEntityAssetId aid)
        {
            foreach (RepopPack pack in List)
            {
                foreach (RepopDataNode node in pack.nodes)
                {
                    if (node.RepopItem == aid)
                    {
                        return pack.Id;
                    }
                }
            }

            return string.Empty;
        }

        public bool GetPlayerRandomRepopItem(out eEntityAssetId item, out int level)
        {
            System.Random rand = new System.Random();
            // NextDouble returns a value in [0, 1).
            float random = (float)rand.NextDouble();

            var pack = List.Find(e => e.Id == "LRP_PLAYER_BASE_DEFAULT");

            // With Chance 0.2 and 0.5, a draw of 0.35 fails the first entry and picks the second.
            // A draw above the last total, such as 0.7, picks nothing and the method returns
            // false.
            foreach (RepopDataNode node in pack.nodes)
            {
                if (random <= node.Chance)
                {
                    item = node.RepopItem;
                    level = node.RepopLevel;

                    return true;
                }
            }

            item = eEntityAssetId.NULL;
            level = 0;
            return false;
        }
    }
}
