/*
 * Loads land progression tables from four CSV texts into in-memory lists and answers lookups by
 * map id, template name, mode and tree-of-life level. The constructor parses the base table first,
 * because the function and prerequisite parsers look up their target nodes in Nodes by map id and
 * attach per-mode data to them. Each land node has four per-mode slots for function data and four
 * for prerequisite lists, indexed by the integer value of eMapModeId. Match costs are a separate
 * flat list keyed by level. All lookups are linear searches that return the first match.
 */
using TelreVo;
using TelreVo.Ninja.Game.Shared;
using LumenWorks.Framework.IO.Csv;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ProgressionData
{
    /// <summary>
    /// One land from the base CSV. The function and prerequisite parsers fill its per-mode arrays
    /// later.
    /// </summary>
    public class LandBaseProperties
    {
        public eMapId Id;
        public eMapTypeId Type;
        public eLocalizationId StringId;

        /// <summary>
        /// Kept as the raw CSV string, not parsed to an enum.
        /// </summary>
        public string DiffultyType;
        public int RepopCooldown;
        public int MaxRepopObject;
        public bool IsCheckpoint;
        /// <summary>
        /// Set from the function CSV rows. Each row for this land overwrites it, so the last row
        /// read wins.
        /// </summary>
        public string TemplateId;
        /// <summary>
        /// Four slots indexed by (int)eMapModeId, one per mode.
        /// </summary>
        public LandFuncProperties[] FuncData;
        public List<ProgressionPreReq>[] ReqData;
        

        /// <summary>
        /// Creating every slot up front lets the parsers and GetFunc index by mode without a null
        /// check on the slot.
        /// </summary>
        public LandBaseProperties()
        {
            FuncData = new LandFuncProperties[4];
            ReqData = new List<ProgressionPreReq>[4];

            for (int i = 0; i < 4; ++i)
            {
                FuncData[i] = new LandFuncProperties();
                ReqData[i] = new List<ProgressionPreReq>();
            }
        }
    }

    /// <summary>
    /// One requirement: reach StarCount stars on land Id in mode ModeId.
    /// </summary>
    public class ProgressionPreReq
    {
        public eMapId Id;
        public eMapModeId ModeId;
        public int StarCount;
    }

    public class MatchMakingCostProperties
    {
        public int TreeOfLifeLevel;
        public eItemTypeId PayType;
        public int Amount;
    }

    public class Reward
    {
        public GameRewardPackId Id;
        /// <summary>
        /// Stored as read from the CSV "Drop Percent" column, without scaling.
        /// </summary>
        public float DropRate;
    }

    public class LandFuncProperties
    {
        public int GoldDust;
        public int Essence;
        public int RainbowEssence;
        public List<Reward> Rewards;
        public int RewardXP;
        public int PrepTimeSec;
        public int FightTimeSec;
        public float HPMultiplier;
        public int BuildLevelUpMod;
        public int CharLevelUpMod;

        public LandFuncProperties()
        {
            Rewards = new List<Reward>();
        }
    }

    public List<LandBaseProperties> Nodes;
    public List<MatchMakingCostProperties> MatchCosts;

    /// <summary>
    /// ParseBaseCsv must run first, since the other parsers only update nodes that already exist in
    /// Nodes.
    /// </summary>
    public ProgressionData(string baseCsv, string funcCsv, string requireCsv, string costCsv)
    {
        Nodes = new List<LandBaseProperties>();
        MatchCosts = new List<MatchMakingCostProperties>();

        ParseBaseCsv(baseCsv);
        ParseFuncCsv(funcCsv);
        ParsePreReq(requireCsv);
        ParseMatchCostCsv(costCsv);
    }

    void ParseBaseCsv(string content)
    {
        Csv csv = new Csv(content);

        // Each record becomes a new node even if its id repeats. Lookups by id then return the
        // earlier node.
        while (csv.reader.ReadNextRecord())
        {
            LandBaseProperties node = new LandBaseProperties();
            node.Id = csv.GetEnum<eMapId>("Land Base ID");
            node.Type = csv.GetEnum<eMapTypeId>("Land Type ID");
            node.StringId = csv.GetEnum<eLocalizationId>("Land Base Name");
            node.DiffultyType = csv.Get("Land Difficulty Type ID");
            node.RepopCooldown = csv.GetInt("Repop Cooldown Sec");
            node.IsCheckpoint = csv.GetBool("Checkpoint Flag");
            node.MaxRepopObject = csv.GetInt("Max Object Count");

            Nodes.Add(node);
        }
    }

    void ParsePreReq(string content)
    {
        Csv csv = new Csv(content);

        while (csv.reader.ReadNextRecord())
        {
            eMapId mapId = csv.GetEnum<eMapId>("Belong Land Base ID");
            eMapModeId mode = csv.GetEnum<eMapModeId>("Land Mode Type ID");
            int idx = (int)mode;

            // The prerequisites go on the node for this row's own land, in the slot for this row's
            // mode.
            var node = Nodes.Find(e => e.Id == mapId);

            // Each row has up to two prerequisite column groups, and a group whose land id is NULL
            // is skipped. A row can therefore add zero, one or two entries, and rows with the same
            // land and mode append to one list.
            for (int i = 1; i <= 2; ++i)
            {
                string colName = string.Format("Prereq {0} Land Base ID", i.ToString());
                eMapId id = csv.GetEnum<eMapId>(colName);

                if (id == eMapId.NULL)
                {
                    continue;
                }

                colName = string.Format("Prereq {0} Land Mode Type ID", i.ToString());
                eMapModeId modeId = csv.GetEnum<eMapModeId>(colName);

                colName = string.Format("Prereq {0} Need Star Count", i.ToString());
                int starCount = csv.GetInt(colName);

                node.ReqData[idx].Add(new ProgressionPreReq() { Id = id, ModeId = modeId, StarCount = starCount });
            }
        }
    }

    void ParseMatchCostCsv(string content)
    {
        Csv csv = new Csv(content);

        while (csv.reader.ReadNextRecord())
        {
            var node = new MatchMakingCostProperties();

            // Several rows may share a level; GetMatchCost uses the first.
            node.TreeOfLifeLevel = csv.GetInt("Tree Life Lv");
            node.PayType = csv.GetEnum<eItemTypeId>("Match Pay Type ID");
            node.Amount = csv.GetInt("Match Pay Amt");

            MatchCosts.Add(node);
        }
    }

    void ParseFuncCsv(string content)
    {
        Csv csv = new Csv(content);

        while (csv.reader.ReadNextRecord())
        {
            eMapId currentMapId = csv.GetEnum<eMapId>("Belong Land Base ID");
            LandBaseProperties currentNode = Nodes.Find(e => e.Id == currentMapId);

            // A function row for an unknown land logs an error and ends the whole parse, so later
            // rows are not read.
            if (currentNode == null)
            {
                UniversalLogger.LogError(currentMapId.ToString() + " does not exist in land base csv");
                return;
            }

            currentNode.TemplateId = csv.Get("Land Template Name");

            eMapModeId mode = csv.GetEnum<eMapModeId>("Land Mode Type ID");
            // ParseLoot writes loot amounts into this same slot object.
            LandFuncProperties funcData = currentNode.FuncData[(int)mode];

            eItemTypeId itemType = csv.GetEnum<eItemTypeId>("Loot Reward 1 Type ID");
            // The three loot columns go through ParseLoot, which keeps only gold dust, essence and
            // rainbow essence. A later column of the same type overwrites an earlier one.
            ParseLoot(mode, itemType, csv.GetInt("Loot Reward 1 Num"), ref currentNode);

            itemType = csv.GetEnum<eItemTypeId>("Loot Reward 2 Type ID");
            ParseLoot(mode, itemType, csv.GetInt("Loot Reward 2 Num"), ref currentNode);

            itemType = csv.GetEnum<eItemTypeId>("Loot Reward 3 Type ID");
            ParseLoot(mode, itemType, csv.GetInt("Loot Reward 3 Num"), ref currentNode);

            var packId = csv.GetEnum<GameRewardPackId>("Reward Pack 1 ID");

            // Packs with a NULL id are skipped. Others are appended, so repeated rows for one land
            // and mode build up rewards.
            if (packId != GameRewardPackId.NULL)
            {
                funcData.Rewards.Add(new Reward() { Id = packId, DropRate = csv.GetFloat("Reward Pack 1 Drop Percent") });
            }

            packId = csv.GetEnum<GameRewardPackId>("Reward Pack 2 ID");

            if (packId != GameRewardPackId.NULL)
            {
                funcData.Rewards.Add(new Reward() { Id = packId, DropRate = csv.GetFloat("Reward Pack 2 Drop Percent") });
            }

            funcData.RewardXP = csv.GetInt("Reward XP");
            funcData.PrepTimeSec = csv.GetInt("Total Prep Timer Sec");
            funcData.FightTimeSec = csv.GetInt("Total Fight Timer Sec");
            // The CSV holds a percent, so 150 becomes 1.5.
            funcData.HPMultiplier = csv.GetFloat("HP Multiply Percent") / 100;
            funcData.BuildLevelUpMod = csv.GetInt("Build Lv Up Value");
            funcData.CharLevelUpMod = csv.GetInt("Char Lv Up Value");
        }
    }

    /// <summary>
    /// Sets one of three amount fields in the mode slot by item type. Other types, including NULL,
    /// change nothing.
    /// </summary>
    void ParseLoot(eMapModeId mode, eItemTypeId itemType, int amount, ref LandBaseProperties node)
    {
        LandFuncProperties funcData = node.FuncData[(int)mode];

        switch (itemType)
        {
            case eItemTypeId.ITY_GOLD_DUST:
                funcData.GoldDust = amount;
                break;

            case eItemTypeId.ITY_ESSENCE:
                funcData.Essence = amount;
                break;

            case eItemTypeId.ITY_RAINBOWESSENCE:
                funcData.RainbowEssence = amount;
                break;

        }
    }

    /// <summary>
    /// Matches the template name set by the function CSV. Lands with no function rows keep a null
    /// TemplateId.
    /// </summary>
    public LandBaseProperties Get(string templateId)
    {
        return Nodes.Find(e => e.TemplateId == templateId);
    }

    public LandBaseProperties Get(eMapId id)
    {
        return Nodes.Find(e => e.Id == id);
    }

    /// <summary>
    /// Returns null for an unknown land. Otherwise it returns the mode slot, which always exists
    /// after construction.
    /// </summary>
    public LandFuncProperties GetFunc(eMapId id, eMapModeId mode)
    {
        LandBaseProperties node = Get(id);

        if (node != null)
        {
            return node.FuncData[(int)mode];
        }

        return null;
    }

    /// <summary>
    /// On a miss, the out values stay ITY_NULL and 0 and the method returns false, so callers must
    /// check the result.
    /// </summary>
    public bool GetMatchCost(int treeOfLifeLvl, out eItemTypeId payType, out int amount)
    {
        payType = eItemTypeId.ITY_NULL;
        amount = 0;

        var matchCost = MatchCosts.Find(e => e.TreeOfLifeLevel == treeOfLifeLvl);

        if (matchCost == null)
        {
            return false;
        }

        payType = matchCost.PayType;
        amount = matchCost.Amount;
        return true;
    }

    /// <summary>
    /// Returns the list stored in the slot itself, so a caller's changes to it show in later
    /// lookups.
    /// </summary>
    public List<Reward> GetRewards(eMapId mapId, eMapModeId mode)
    {
        var currentNode = Get(mapId);
        var funcData = currentNode.FuncData[(int)mode];

        return funcData.Rewards;
    }

    /// <summary>
    /// Returns the stored list itself: empty if no prerequisite rows matched, or null for an
    /// unknown land.
    /// </summary>
    public List<ProgressionPreReq> GetPrerequisite(eMapId mapId, eMapModeId mode)
    {
        LandBaseProperties node = Nodes.Find(e => e.Id == mapId);
        int idx = (int)mode;

        if (node != null)
        {
            return node.ReqData[idx];
        }

        return null;
    }
}
