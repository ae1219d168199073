/*
 * Loads mission definitions from CSV text into an array indexed by PlayerMissionBaseId. The
 * constructor first maps all eighteen required columns by header name and stops with a log if any
 * is missing. It then converts each row, validating enum fields in a fixed order and dropping a
 * row at its first bad enum. Get reads a slot by id, returning null for ids at or past MAX or for
 * ids that had no valid row.
 */
using System;
using System.Globalization;
using System.IO;
using LumenWorks.Framework.IO.Csv;
using TelreVo.Ninja.Game.Shared;

/////////////////////////////////////////////////////////////////////////////////////////

namespace TelreVo.Ninja.Game.Shared
{
    /// <summary>
    /// One mission: localized name, chat line, description and hint text, a hint resource name, a
    /// condition type with three raw text parameters, and two rewards, each with a type, entity id,
    /// level and amount.
    /// </summary>
    public class PlayerMissionItem
    {
        public PlayerMissionBaseId baseId;
        public eLocalizationId name;

        public eLocalizationId chatMessage;
        public eLocalizationId desc;

        public string hintresource;
        public eLocalizationId hintMessage;

        public PlayerMissionTypeId typeId;
        public string typeParam1;
        public string typeParam2;
        public string typeParam3;

        public eItemTypeId reward1Type;
        public eEntityAssetId reward1Id;
        public int reward1Level;
        public float reward1Amount;

        public eItemTypeId reward2Type;
        public eEntityAssetId reward2Id;
        public int reward2Level;
        public float reward2Amount;
    }

    public class PlayerMissionData
    {
        /// <summary>
        /// Indexed by the numeric base id and filled only by the constructor.
        /// </summary>
        public PlayerMissionItem[] data = new PlayerMissionItem[(uint)PlayerMissionBaseId.MAX];

        /// <summary>
        /// The reader is built with headers enabled, so the first line supplies the column names
        /// used below and is never read as a mission.
        /// </summary>
        public PlayerMissionData(string csvContent)
        {
            CsvReader csv = new CsvReader(new StringReader(csvContent), true);

            int fieldCount = csv.FieldCount;
            string[] headers = csv.GetFieldHeaders();

            int idxBaseId = -1;
            int idxName = -1;
            int idxChatMsg = -1;
            int idxDesc = -1;
            int idxHintResource = -1;
            int idxHintMessage = -1;
            int idxTypeId = -1;
            int idxTypeParam1 = -1;
            int idxTypeParam2 = -1;
            int idxTypeParam3 = -1;
            int idxReward1Type = -1;
            int idxReward1Id = -1;
            int idxReward1Level = -1;
            int idxReward1Amt = -1;
            int idxReward2Type = -1;
            int idxReward2Id = -1;
            int idxReward2Level = -1;
            int idxReward2Amt = -1;

            // The type and parameter columns come from headers named "Achievement Type ID" and
            // "Achievement Type Parameter 1" to 3. The hint fields come from "Pic Resource Name"
            // and "Mission Base PicDesc". A renamed header makes the constructor stop below.
            for (int i = 0; i < fieldCount; i++)
            {
                switch (headers[i])
                {
                    case "Mission Base ID": idxBaseId = i; break;
                    case "Mission Base Name": idxName = i; break;
                    case "Mission Base Chat": idxChatMsg = i; break;
                    case "Mission Base Desc": idxDesc = i; break;
                    case "Achievement Type ID": idxTypeId = i; break;
                    case "Achievement Type Parameter 1": idxTypeParam1 = i; break;
                    case "Achievement Type Parameter 2": idxTypeParam2 = i; break;
                    case "Achievement Type Parameter 3": idxTypeParam3 = i; break;
                    case "Reward 1 Type ID": idxReward1Type = i; break;
                    case "Reward 1 ID": idxReward1Id = i; break;
                    case "Reward 1 Lv": idxReward1Level = i; break;
                    case "Reward 1 Amt": idxReward1Amt = i; break;
                    case "Reward 2 Type ID": idxReward2Type = i; break;
                    case "Reward 2 ID": idxReward2Id = i; break;
                    case "Reward 2 Lv": idxReward2Level = i; break;
                    case "Reward 2 Amt": idxReward2Amt = i; break;
                    case "Pic Resource Name": idxHintResource = i; break;
                    case "Mission Base PicDesc": idxHintMessage = i; break;
                } // switch / header name
            } // for / fieldCount

            // Each check logs the first missing column and returns, leaving every slot of data
            // null.
            if (idxBaseId < 0)
            {
                LogError("MissionData: Cannot found csv idx idxBaseId"); return;
            }
            if (idxName < 0)
            {
                LogError("MissionData: Cannot found csv idx idxName"); return;
            }
            if (idxChatMsg < 0)
            {
                LogError("MissionData: Cannot found csv idx idxChatMsg"); return;
            }
            if (idxDesc < 0)
            {
                LogError("MissionData: Cannot found csv idx idxDesc"); return;
            }
            if (idxTypeId < 0)
            {
                LogError("MissionData: Cannot found csv idx idxTypeId"); return;
            }
            if (idxTypeParam1 < 0)
            {
                LogError("MissionData: Cannot found csv idx idxTypeParam1"); return;
            }
            if (idxTypeParam2 < 0)
            {
                LogError("MissionData: Cannot found csv idx idxTypeParam2"); return;
            }
            if (idxTypeParam3 < 0)
            {
                LogError("MissionData: Cannot found csv idx idxTypeParam3"); return;
            }
            if (idxReward1Type < 0)
            {
                LogError("MissionData: Cannot found csv idx idxReward1Type"); return;
            }
            if (idxReward1Id < 0)
            {
                LogError("MissionData: Cannot found csv idx idxReward1Id"); return;
            }
            if (idxReward1Level < 0)
            {
                LogError("MissionData: Cannot found csv idx idxReward1Level"); return;
            }
            if (idxReward1Amt < 0)
            {
                LogError("MissionData: Cannot found csv idx idxReward1Amt"); return;
            }
            if (idxReward2Type < 0)
            {
                LogError("MissionData: Cannot found csv idx idxReward2Type"); return;
            }
            if (idxReward2Id < 0)
            {
                LogError("MissionData: Cannot found csv idx idxReward2Id"); return;
            }
            if (idxReward2Level < 0)
            {
                LogError("MissionData: Cannot found csv idx idxReward2Level"); return;
            }
            if (idxReward2Amt < 0)
            {
                LogError("MissionData: Cannot found csv idx idxReward2Amt"); return;
            }

            // The hint columns are required as well, even though the hint resource is copied as
            // plain text.
            if(idxHintResource < 0)
            {
                LogError("MissionData: Cannot found csv idx idxHintResource"); return;
            }
            if (idxHintMessage < 0)
            {
                LogError("MissionData: Cannot found csv idx idxHintMessage"); return;
            }

            bool bRet;
            while (csv.ReadNextRecord())
            {
                PlayerMissionItem item = new PlayerMissionItem();

                // Enum fields are checked in this order: base id, name, chat, description, mission
                // type, hint message, then each reward type. The first failure logs the raw value
                // and skips the row.
                bRet = DrUtils.GetEnum<PlayerMissionBaseId>(out item.baseId, csv[idxBaseId]);
                if (!bRet)
                {
                    LogError("Unsupported PlayerMissionBaseId! " + csv[idxBaseId]); continue;
                }
                bRet = DrUtils.GetEnum<eLocalizationId>(out item.name, csv[idxName]);
                if (!bRet)
                {
                    LogError("Unsupported eLocalizationId Name eLocalizationId " + csv[idxName]); continue;
                }
                bRet = DrUtils.GetEnum<eLocalizationId>(out item.chatMessage, csv[idxChatMsg]);
                if (!bRet)
                {
                    LogError("Unsupported eLocalizationId ChatMsg eLocalizationId " + csv[idxChatMsg]); continue;
                }
                bRet = DrUtils.GetEnum<eLocalizationId>(out item.desc, csv[idxDesc]);
                if (!bRet)
                {
                    LogError("Unsupported eLocalizationId Desc eLocalizationId " + csv[idxDesc]); continue;
                }
                bRet = DrUtils.GetEnum<PlayerMissionTypeId>(out item.typeId, csv[idxTypeId]);
                if (!bRet)
                {
                    LogError("Unsupported PlayerMissionTypeId! " + csv[idxTypeId]); continue;
                }
                bRet = DrUtils.GetEnum<eLocalizationId>(out item.hintMessage, csv[idxHintMessage]);
                if (!bRet)
                {
                    LogError("Unsupported eLocalizationId HintMessage eLocalizationId " + csv[idxHintMessage]); continue;
                }

                // The hint resource and type parameters are copied as raw strings without checks,
                // and may be empty.
                item.hintresource = csv[idxHintResource];
                item.typeParam1 = csv[idxTypeParam1];
                item.typeParam2 = csv[idxTypeParam2];
                item.typeParam3 = csv[idxTypeParam3];

                bRet = DrUtils.GetEnum<eItemTypeId>(out item.reward1Type, csv[idxReward1Type]);
                if (!bRet)
                {
                    LogError("Unsupported eItemTypeId ! Reward1Type" + csv[idxReward1Type]); continue;
                }
                // An empty reward entity id is allowed and leaves reward1Id at the enum's default
                // zero value. A non-empty id that fails to parse drops the row.
                if (!string.IsNullOrEmpty(csv[idxReward1Id]))
                {
                    bRet = DrUtils.GetEnum<eEntityAssetId>(out item.reward1Id, csv[idxReward1Id]);
                    if (!bRet)
                    {
                        LogError("Unsupported eEntityAssetId ! reward1Id" + csv[idxReward1Id]); continue;
                    }
                }
                // Level and amount are parsed without a guard, so an empty or non-numeric cell
                // throws out of the constructor. Amounts use invariant culture so a decimal point
                // parses on any locale.
                item.reward1Level = int.Parse(csv[idxReward1Level]);
                item.reward1Amount = float.Parse(csv[idxReward1Amt], CultureInfo.InvariantCulture);

                bRet = DrUtils.GetEnum<eItemTypeId>(out item.reward2Type, csv[idxReward2Type]);
                if (!bRet)
                {
                    LogError("Unsupported eItemTypeId ! Reward2Type" + csv[idxReward2Type]); continue;
                }
                // Same rule as reward 1: an empty cell keeps the default zero value.
                if (!string.IsNullOrEmpty(csv[idxReward2Id]))
                {
                    bRet = DrUtils.GetEnum<eEntityAssetId>(out item.reward2Id, csv[idxReward2Id]);
                    if (!bRet)
                    {
                        LogError("Unsupported eEntityAssetId ! reward2Id" + csv[idxReward2Id]); continue;
                    }
                }
                item.reward2Level = int.Parse(csv[idxReward2Level]);
                item.reward2Amount = float.Parse(csv[idxReward2Amt], CultureInfo.InvariantCulture);

                // Rows are stored by base id, so a repeated id replaces the earlier row.
                data[(uint)item.baseId] = item;
            } // while / csv.ReadNextRecord()
        } // constructor

        private void LogError(string msg)
        {
            UniversalLogger.LogError(msg);
        }

        /// <summary>
        /// Ids at or past MAX return null without touching the array. Any other id returns the
        /// stored row, or null if none was loaded.
        /// </summary>
        public PlayerMissionItem Get(PlayerMissionBaseId baseId)
        {
            if ((int)baseId >= (int)PlayerMissionBaseId.MAX) return null;
            return data[(uint)baseId];
        }
    }
};

/////////////////////////////////////////////////////////////////////////////////////////
