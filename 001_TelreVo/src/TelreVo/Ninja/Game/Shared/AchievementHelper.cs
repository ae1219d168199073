/*
 * Reads and records player achievement progress, which is kept as strings in progress nodes on an
 * AchievementDto, keyed by an achievement type's enum name. The public recording methods first
 * pass the IsEnable check and then write through one of three storage formats: a plain integer
 * string (AddProgressInt), a JSON ProgressData_Counter of id and count nodes
 * (AddProgressDataCounter), or a JSON ProgressData_AssetList of id, level and count nodes
 * (AddProgressDataAssetList). GetProgress reads the same formats back for each type. For some
 * types it instead derives the current value from the world, the hero inventory or campaign star
 * counts. A writer and the GetProgress case that reads its key must agree on both the key name and
 * the format.
 */
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using JsonFx.Json;
using System;

namespace TelreVo.Ninja.Game.Shared
{
	public static class AchievementHelper
	{
		/// <summary>
		/// Reports currVal against reqVal for one achievement. The return value says whether the
		/// item could be evaluated, not whether it is complete. It returns false for unknown types,
		/// for params that are not valid enum names, and for stored JSON that yields no Nodes. When
		/// nothing has been recorded yet it returns true with currVal 0.
		/// </summary>
		public static bool GetProgress(PlayerDto playerDto, WorldDto worldDto, PlayerAchievementItem item, out float currVal, out float reqVal)
		{
			// Both outputs start at 0 so that every early return leaves defined values.
			currVal = 0f;
			reqVal = 0f;
			switch (item.typeId)
			{
			case PlayerAchievementTypeId.PAT_BUILD_MAKE_STRUCTURE:
			{
				eEntityAssetId assetId;
				if (!DrUtils.GetEnum<eEntityAssetId>(out assetId, item.typeParam1))
				{
					return false;
				}
				currVal = WorldDtoHelper.GetMaxLevelByAssetId(worldDto, assetId.ToString());
				reqVal = 1f;
				return true;
			}
			case PlayerAchievementTypeId.PAT_BUILD_ENHANCE_STRUCTURE:
			case PlayerAchievementTypeId.PAT_CHAR_ENHANCE_STRUCTURE_UNLOCK:
			case PlayerAchievementTypeId.PAT_SPELL_ENHANCE_STRUCTURE_UNLOCK:
			{
				eEntityAssetId assetId;
				if (!DrUtils.GetEnum<eEntityAssetId>(out assetId, item.typeParam1))
				{
					return false;
				}
				currVal = WorldDtoHelper.GetMaxLevelByAssetId(worldDto, assetId.ToString());
				// int.Parse throws on a non-numeric param rather than returning false.
				reqVal = int.Parse(item.typeParam2);
				// A required level of 0 makes the item report as not evaluable.
				return reqVal != 0f;
			}
			case PlayerAchievementTypeId.PAT_BUILD_REMOVE_STRUCTURE:
			case PlayerAchievementTypeId.PAT_BUILD_MAKE_STRUCTURE_TYPE_COUNT:
			case PlayerAchievementTypeId.PAT_SPELL_USE_ORB:
			case PlayerAchievementTypeId.PAT_SPELL_MAKE_ORB:
			case PlayerAchievementTypeId.PAT_PVP_ITEM_GET:
			case PlayerAchievementTypeId.PAT_PVE_DAILY_ITEM_GET:
			{
				// For these types typeParam1 is the id matched against counter node Ids, such as
				// an item type or spell name written by the recording methods.
				string param2 = item.typeParam1;
				reqVal = int.Parse(item.typeParam2);
				string progress2 = playerDto.Achievement.GetProgress(item.typeId.ToString());
				if (string.IsNullOrEmpty(progress2))
				{
					return true;
				}
				AchievementDto.ProgressData_Counter progressData_Counter = JsonReader.Deserialize<AchievementDto.ProgressData_Counter>(progress2);
				if (progressData_Counter == null || progressData_Counter.Nodes == null)
				{
					return false;
				}
				// Only the first node whose Id matches is used. If no node matches, currVal stays
				// 0 and the result is still true.
				foreach (AchievementDto.ProgressData_Counter.Node node in progressData_Counter.Nodes)
				{
					if (node.Id != param2)
					{
						continue;
					}
					currVal = node.Count;
					return true;
				}
				return true;
			}
			case PlayerAchievementTypeId.PAT_BUILD_MAKE_STRUCTURE_HERO:
			{
				eEntityAssetId heroAssetId;
				if (!DrUtils.GetEnum<eEntityAssetId>(out heroAssetId, item.typeParam1))
				{
					return false;
				}
				// Only character assets are looked up as heroes; other asset ids make the item not
				// evaluable.
				if (eEntityAssetIdEnums.IsCharacters(heroAssetId))
				{
					reqVal = 1f;
					HeroDto hero = HeroHelper.GetHero(playerDto.Inventory, heroAssetId);
					// A hero not yet in the inventory counts as level 0 but is still evaluable.
					if (hero == null)
					{
						return true;
					}
					currVal = hero.Level;
					return true;
				}
				return false;
			}
			case PlayerAchievementTypeId.PAT_CHAR_ENHANCE_CHARACTER:
			{
				eEntityAssetId heroAssetId;
				if (!DrUtils.GetEnum<eEntityAssetId>(out heroAssetId, item.typeParam1))
				{
					return false;
				}
				if (eEntityAssetIdEnums.IsCharacters(heroAssetId))
				{
					reqVal = int.Parse(item.typeParam2);
					HeroDto hero = HeroHelper.GetHero(playerDto.Inventory, heroAssetId);
					if (hero == null)
					{
						return true;
					}
					currVal = hero.Level;
					return true;
				}
				return false;
			}
			case PlayerAchievementTypeId.PAT_PVE_CAMPAIGN_ITEM_GET:
			{
				eItemTypeId itemType;
				if (!DrUtils.GetEnum<eItemTypeId>(out itemType, item.typeParam1))
				{
					return false;
				}
				reqVal = int.Parse(item.typeParam2);
				eMapModeId mapMode;
				if (!DrUtils.GetEnum<eMapModeId>(out mapMode, item.typeParam3))
				{
					return false;
				}
				// Conquest trophies are counted from campaign star progress rather than from
				// stored achievement data. Every other item type reads the counter written by
				// PvECampaignItemGet.
				if (itemType == eItemTypeId.ITY_TROPHY_CONQUEST)
				{
					ProgressionDto progression = playerDto.Progression;
					if (progression == null)
					{
						// Without progression data the conquest item cannot be evaluated.
						return false;
					}
					// StarCount is indexed per map mode starting at 0, so a mode whose enum value
					// is 2 reads StarCount[1]. Only positive star counts are summed across all
					// loot nodes.
					int modeIndex = (int)mapMode - 1;
					float starTotal = 0f;
					foreach (ProgressionNode lootNode in progression.Loot)
					{
						if (lootNode.StarCount[modeIndex] > 0)
						{
							starTotal += (float)lootNode.StarCount[modeIndex];
						}
					}
					currVal = starTotal;
				}
				else
				{
					string progress3 = playerDto.Achievement.GetProgress(item.typeId.ToString());
					if (string.IsNullOrEmpty(progress3))
					{
						return true;
					}
					AchievementDto.ProgressData_Counter progressData_Counter2 = JsonReader.Deserialize<AchievementDto.ProgressData_Counter>(progress3);
					if (progressData_Counter2 == null || progressData_Counter2.Nodes == null)
					{
						return false;
					}
					foreach (AchievementDto.ProgressData_Counter.Node node2 in progressData_Counter2.Nodes)
					{
						// A node must match both the item type (Id) and the map mode (Type),
						// because PvECampaignItemGet stores them as a pair.
						if (node2.Id != itemType.ToString())
						{
							continue;
						}
						if (node2.Type != mapMode.ToString())
						{
							continue;
						}
						currVal = node2.Count;
						return true;
					}
				}
				return true;
			}
			case PlayerAchievementTypeId.PAT_PVP_WIN_RAID_COUNT:
			case PlayerAchievementTypeId.PAT_PVP_WIN_DEFEND_RAID_COUNT:
			case PlayerAchievementTypeId.PAT_GUILD_DONATE_TROOPS_COUNT:
			{
				// Here typeParam1 is the required count, and the progress is a plain integer
				// string written by AddProgressInt.
				reqVal = int.Parse(item.typeParam1);
				string progress = playerDto.Achievement.GetProgress(item.typeId.ToString());
				if (string.IsNullOrEmpty(progress))
				{
					return true;
				}
				currVal = int.Parse(progress);
				return true;
			}
			case PlayerAchievementTypeId.PAT_PVP_BUILD_DESTROY:
			case PlayerAchievementTypeId.PAT_PVP_BUILD_LV_DESTROY:
			{
				string param = item.typeParam1;
				// Destroyed buildings are summed over all nodes for the asset whose Level is at
				// least minLevel. For example, with minLevel 3 and nodes (A, level 2, count 4) and
				// (A, level 5, count 2), currVal is 2.
				int minLevel = int.Parse(item.typeParam2);
				reqVal = int.Parse(item.typeParam3);
				string progress2 = playerDto.Achievement.GetProgress(item.typeId.ToString());
				if (string.IsNullOrEmpty(progress2))
				{
					return true;
				}
				AchievementDto.ProgressData_AssetList progressData_AssetList = JsonReader.Deserialize<AchievementDto.ProgressData_AssetList>(progress2);
				if (progressData_AssetList == null || progressData_AssetList.Nodes == null)
				{
					return false;
				}
				int total = 0;
				foreach (AchievementDto.ProgressData_AssetList.Node node3 in progressData_AssetList.Nodes)
				{
					if (node3.Id != param)
					{
						continue;
					}
					if (node3.Level < minLevel)
					{
						continue;
					}
					total += node3.Count;
				}
				currVal = total;
				return true;
			}
			default:
				return false;
			}
		}

		/// <summary>
		/// Adds addValue to an integer stored as text in the node. Empty data starts from 0, so "7"
		/// plus 3 becomes "10". Non-numeric data makes int.Parse throw.
		/// </summary>
		private static void AddProgressInt(AchievementDto dto, string typeId, int addValue)
		{
			AchievementDto.ProgressNode progressNode = dto.GetProgressNode(typeId);
			int num = 0;
			if (!string.IsNullOrEmpty(progressNode.Data))
			{
				num = int.Parse(progressNode.Data);
			}
			num += addValue;
			progressNode.Data = string.Empty + num;
		}

		/// <summary>
		/// The cap value is added to the donation total as given, which GetProgress compares to
		/// typeParam1 for PAT_GUILD_DONATE_TROOPS_COUNT.
		/// </summary>
		public static void DonateTroops(ProgressionDto progDto, AchievementDto dto, int cap)
		{
			if (IsEnable(progDto))
			{
				PlayerAchievementTypeId playerAchievementTypeId = PlayerAchievementTypeId.PAT_GUILD_DONATE_TROOPS_COUNT;
				AddProgressInt(dto, playerAchievementTypeId.ToString(), cap);
			}
		}

		/// <summary>
		/// Each call records one raid win. PvPDefendWin below does the same for defence wins.
		/// </summary>
		public static void PvPAttackWin(ProgressionDto progDto, AchievementDto dto)
		{
			if (IsEnable(progDto))
			{
				PlayerAchievementTypeId playerAchievementTypeId = PlayerAchievementTypeId.PAT_PVP_WIN_RAID_COUNT;
				AddProgressInt(dto, playerAchievementTypeId.ToString(), 1);
			}
		}

		public static void PvPDefendWin(ProgressionDto progDto, AchievementDto dto)
		{
			if (IsEnable(progDto))
			{
				PlayerAchievementTypeId playerAchievementTypeId = PlayerAchievementTypeId.PAT_PVP_WIN_DEFEND_RAID_COUNT;
				AddProgressInt(dto, playerAchievementTypeId.ToString(), 1);
			}
		}

		/// <summary>
		/// Counts are stored under the spell enum name, which must match typeParam1 of a
		/// PAT_SPELL_MAKE_ORB item.
		/// </summary>
		public static void MakeSpell(ProgressionDto progDto, AchievementDto dto, eSpellId sid, int count)
		{
			if (IsEnable(progDto))
			{
				PlayerAchievementTypeId playerAchievementTypeId = PlayerAchievementTypeId.PAT_SPELL_MAKE_ORB;
				AddProgressDataCounter(dto, playerAchievementTypeId.ToString(), sid.ToString(), count);
			}
		}

		public static void MakeStructureType(ProgressionDto progDto, AchievementDto dto, string entityTypeId)
		{
			if (IsEnable(progDto))
			{
				PlayerAchievementTypeId playerAchievementTypeId = PlayerAchievementTypeId.PAT_BUILD_MAKE_STRUCTURE_TYPE_COUNT;
				AddProgressDataCounter(dto, playerAchievementTypeId.ToString(), entityTypeId, 1);
			}
		}

		public static void RemoveStructureType(ProgressionDto progDto, AchievementDto dto, string entityTypeId, int count = 1)
		{
			if (IsEnable(progDto))
			{
				PlayerAchievementTypeId playerAchievementTypeId = PlayerAchievementTypeId.PAT_BUILD_REMOVE_STRUCTURE;
				AddProgressDataCounter(dto, playerAchievementTypeId.ToString(), entityTypeId, count);
			}
		}

		/// <summary>
		/// Only assets for which repopData yields a non-empty repop id are counted; others are
		/// ignored.
		/// </summary>
		public static void RemoveStructureRepop(ProgressionDto progDto, AchievementDto dto, string assetId, RepopData repopData)
		{
			if (IsEnable(progDto))
			{
				string repopId = repopData.GetRepopId(assetId);
				if (!string.IsNullOrEmpty(repopId))
				{
					PlayerMissionTypeId playerMissionTypeId = PlayerMissionTypeId.PAT_BUILD_REMOVE_STRUCTURE_REPOP;
					AddProgressDataCounter(dto, playerMissionTypeId.ToString(), repopId, 1);
				}
			}
		}

		/// <summary>
		/// Non-positive amounts are dropped before the tutorial check, so they never create or
		/// change a node. The same applies to the campaign and PvP item getters.
		/// </summary>
		public static void PvEDailyItemGet(ProgressionDto progDto, AchievementDto dto, eItemTypeId itemType, int val)
		{
			if (val > 0 && IsEnable(progDto))
			{
				PlayerAchievementTypeId playerAchievementTypeId = PlayerAchievementTypeId.PAT_PVE_DAILY_ITEM_GET;
				AddProgressDataCounter(dto, playerAchievementTypeId.ToString(), itemType.ToString(), val);
			}
		}

		/// <summary>
		/// The item type and map mode are stored together so GetProgress can match on both.
		/// </summary>
		public static void PvECampaignItemGet(ProgressionDto progDto, AchievementDto dto, eItemTypeId itemType, eMapModeId mapModeId, int val)
		{
			if (val > 0 && IsEnable(progDto))
			{
				PlayerAchievementTypeId playerAchievementTypeId = PlayerAchievementTypeId.PAT_PVE_CAMPAIGN_ITEM_GET;
				AddProgressDataCounter(dto, playerAchievementTypeId.ToString(), itemType.ToString(), mapModeId.ToString(), val);
			}
		}

		public static void UseSpell(ProgressionDto progDto, AchievementDto dto, string spellId, int count)
		{
			if (IsEnable(progDto))
			{
				PlayerAchievementTypeId playerAchievementTypeId = PlayerAchievementTypeId.PAT_SPELL_USE_ORB;
				AddProgressDataCounter(dto, playerAchievementTypeId.ToString(), spellId, count);
			}
		}

		public static void PvPItemGet(ProgressionDto progDto, AchievementDto dto, eItemTypeId itemType, int val)
		{
			if (val > 0 && IsEnable(progDto))
			{
				PlayerAchievementTypeId playerAchievementTypeId = PlayerAchievementTypeId.PAT_PVP_ITEM_GET;
				AddProgressDataCounter(dto, playerAchievementTypeId.ToString(), itemType.ToString(), val);
			}
		}

		/// <summary>
		/// Loads the counter list (a new empty one when the node has no data), adds count to the
		/// node that Get returns for the id and item type pair, and then serializes the whole list
		/// back into the node.
		/// </summary>
		private static void AddProgressDataCounter(AchievementDto dto, string typeId, string id, string itemType, int count = 1)
		{
			AchievementDto.ProgressNode progressNode = dto.GetProgressNode(typeId.ToString());
			AchievementDto.ProgressData_Counter progressData_Counter;
			if (string.IsNullOrEmpty(progressNode.Data))
			{
				progressData_Counter = new AchievementDto.ProgressData_Counter();
			}
			else
			{
				progressData_Counter = JsonReader.Deserialize<AchievementDto.ProgressData_Counter>(progressNode.Data);
			}
			AchievementDto.ProgressData_Counter.Node node = progressData_Counter.Get(id, itemType);
			node.Count += count;
			// The node's data is replaced with the full re-serialized list, so changes reach the
			// stored progress only through this write.
			progressNode.Data = JsonWriter.Serialize(progressData_Counter);
		}

		/// <summary>
		/// Same as the overload above, but the node is looked up by id alone.
		/// </summary>
		private static void AddProgressDataCounter(AchievementDto dto, string typeId, string id, int count = 1)
		{
			AchievementDto.ProgressNode progressNode = dto.GetProgressNode(typeId.ToString());
			AchievementDto.ProgressData_Counter progressData_Counter;
			if (string.IsNullOrEmpty(progressNode.Data))
			{
				progressData_Counter = new AchievementDto.ProgressData_Counter();
			}
			else
			{
				progressData_Counter = JsonReader.Deserialize<AchievementDto.ProgressData_Counter>(progressNode.Data);
			}
			AchievementDto.ProgressData_Counter.Node node = progressData_Counter.Get(id);
			node.Count += count;
			progressNode.Data = JsonWriter.Serialize(progressData_Counter);
		}

		/// <summary>
		/// Records one destroyed building at the given level. A positive lv selects a node keyed by
		/// id and level.
		/// </summary>
		public static void PvPBuildLvDestory(ProgressionDto progDto, AchievementDto dto, string assetId, int lv)
		{
			if (IsEnable(progDto))
			{
				PlayerAchievementTypeId playerAchievementTypeId = PlayerAchievementTypeId.PAT_PVP_BUILD_LV_DESTROY;
				AddProgressDataAssetList(dto, playerAchievementTypeId.ToString(), assetId, lv);
			}
		}

		/// <summary>
		/// Passes level 0, which makes AddProgressDataAssetList use the id-only node.
		/// </summary>
		public static void PvPBuildDestory(ProgressionDto progDto, AchievementDto dto, string assetId)
		{
			if (IsEnable(progDto))
			{
				PlayerAchievementTypeId playerAchievementTypeId = PlayerAchievementTypeId.PAT_PVP_BUILD_DESTROY;
				AddProgressDataAssetList(dto, playerAchievementTypeId.ToString(), assetId, 0);
			}
		}

		/// <summary>
		/// Progress is recorded when no progression is given or once the tutorial step equals
		/// Complete. Before that, every recording method above does nothing.
		/// </summary>
		public static bool IsEnable(ProgressionDto progDto)
		{
			if (progDto == null)
			{
				return true;
			}
			if (progDto.TutorialStep == (int)eTutorialStep.Complete)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Increments by one the count of the asset-list node for the id, and also for the level
		/// when lv is positive, then writes the list back as JSON. Empty data starts a new list.
		/// </summary>
		private static void AddProgressDataAssetList(AchievementDto dto, string typeId, string id, int lv)
		{
			AchievementDto.ProgressNode progressNode = dto.GetProgressNode(typeId.ToString());
			AchievementDto.ProgressData_AssetList progressData_AssetList;
			if (string.IsNullOrEmpty(progressNode.Data))
			{
				progressData_AssetList = new AchievementDto.ProgressData_AssetList();
			}
			else
			{
				progressData_AssetList = JsonReader.Deserialize<AchievementDto.ProgressData_AssetList>(progressNode.Data);
			}
			if (lv > 0)
			{
				AchievementDto.ProgressData_AssetList.Node node = progressData_AssetList.Get(id, lv);
				node.Count++;
			}
			else
			{
				AchievementDto.ProgressData_AssetList.Node node2 = progressData_AssetList.Get(id);
				node2.Count++;
			}
			progressNode.Data = JsonWriter.Serialize(progressData_AssetList);
		}
	}
}
