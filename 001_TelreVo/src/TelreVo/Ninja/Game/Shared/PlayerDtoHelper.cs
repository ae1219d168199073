using System;
using System.Collections.Generic;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
#if !GM_SERVER && !GM_JS_SERVER
using UnityEngine;
#endif

namespace TelreVo.Ninja.Game.Shared
{
	/// <summary>
	/// The static helper class to operate the calculation for PlayerDto.
	/// </summary>
	static public class PlayerDtoHelper
	{
		
		/// <summary>
		/// Return true if the unlock requirement is met.
		/// </summary>
		static public bool CanUnlock(PlayerDto player, WorldDto world	, UnlockRequireType unlockReqType, int unlockReqValue)
		{
			switch (unlockReqType)
			{
				case UnlockRequireType.URT_NULL:
					return true;

				case UnlockRequireType.URT_TREELIFELV:
					if (Player.Instance.MapState.Dto.Id == player.Id)
					{
						if (World.Instance.TreeOfLife.Level >= unlockReqValue)
						{
							return true;
						}
					}
					else
					{
						int level = WorldDtoHelper.TreeOfLifeLevel(world);
						if(level >= unlockReqValue)
						{
							return true;
						}
					}
					break;

				case UnlockRequireType.URT_RESEARCHLABLV:
				{
					WorldEntityDto entity = null;
					if (Player.Instance.MapState.Dto.Id == player.Id)
					{
						if (World.Instance.CachedResearchLab != null) entity = World.Instance.CachedResearchLab.Dto;
					}
					else
					{
						entity = WorldDtoHelper.Find(world, eEntityAssetId.BBS_RESEARCH_LAB);
					}
					if (entity == null)
					{
						return false;
					}

					if (entity.Level >= unlockReqValue)
					{
						return true;
					}
				}
				break;

				case UnlockRequireType.URT_GUILDFORTLV:
				{
					WorldEntityDto entity = null;
					if (Player.Instance.MapState.Dto.Id == player.Id)
					{
						if (World.Instance.GuildFort != null) entity = World.Instance.GuildFort.Dto;
					}
					else
					{
						entity = WorldDtoHelper.Find(world, eEntityAssetId.BBS_GUILD_FORT);
					}
					if (entity == null)
					{
						return false;
					}

					if (entity.Level >= unlockReqValue)
					{
						return true;
					}
				}
				break;

				case UnlockRequireType.URT_SPELLFORGELV:
				{
					WorldEntityDto entity = null;
					if (Player.Instance.MapState.Dto.Id == player.Id)
					{
						if (World.Instance.CachedSpellForge != null) entity = World.Instance.CachedSpellForge.Dto;
					}
					else
					{
						entity = WorldDtoHelper.Find(world, eEntityAssetId.BBS_SPELL_FORGE);
					}
					if (entity == null)
					{
						return false;
					}
					if (entity.Level >= unlockReqValue)
					{
						return true;
					}
				}
				break;

				case UnlockRequireType.URT_HEROPORTALLV:
				{
					WorldEntityDto entity = null;
					if (Player.Instance.MapState.Dto.Id == player.Id)
					{
						if (World.Instance.CachedHeroPortal != null) entity = World.Instance.CachedHeroPortal.Dto;
					}
					else
					{
						entity = WorldDtoHelper.Find(world, eEntityAssetId.BBS_HERO_PORTAL);
					}
					if (entity == null)
					{
						return false;
					}

					if (entity.Level >= unlockReqValue)
					{
						return true;
					}
				}
				break;

				case UnlockRequireType.URT_PLAYERRATING:
					return (player.RatingReadOnly >= unlockReqValue);

				case UnlockRequireType.URT_FAIRYNESTCOUNT:
				{
					// count how many fairy nest the player has.
					List<WorldEntityDto> found = world.Entities.FindAll((e) => { return e.AssetId == eEntityAssetId.BBS_FAIRYS_NEST.ToString(); });
					return (found.Count >= unlockReqValue);
				}

				case UnlockRequireType.URT_GUARDIANCOUNT:
					return (player.Inventory.Heroes != null && player.Inventory.Heroes.Count >= unlockReqValue);
					
				case UnlockRequireType.URT_LANDMODETYPE:
				{	eMapModeId modeId = (eMapModeId)unlockReqValue;
					ProgressionDto progress = player.Progression;
					if (progress == null)
					{
						return false;
					}
				
					if (modeId == eMapModeId.LMT_HEROIC || modeId == eMapModeId.LMT_LEGENDARY)
					{
						int idx_PVE = eMapIdEnums.PVEEndIndex - eMapIdEnums.PVEStartIndex ;
						if (progress.Loot[idx_PVE].StarCount[(int)modeId - 2] >= 1) // represents the map mode is unlocked
						{
							return true;
						}
					}
					return false;
				}
				case UnlockRequireType.URT_LANDMODE_NORMAL_TROPHYCOUNT:
				{
					ProgressionDto progress = player.Progression;
					if (progress == null)
					{
						return false;
					}
					return (ProgressionDtoHelper.CountTotalTrophies(progress, eMapModeId.LMT_NORMAL) >= unlockReqValue);
				}
				case UnlockRequireType.URT_LANDMODE_HEROIC_TROPHYCOUNT:
				{
					ProgressionDto progress = player.Progression;
					if (progress == null)
					{
						return false;
					}
					return (ProgressionDtoHelper.CountTotalTrophies(progress, eMapModeId.LMT_HEROIC) >= unlockReqValue);
				}
				case UnlockRequireType.URT_LANDMODE_LEGENDARY_TROPHYCOUNT:
				{
					ProgressionDto progress = player.Progression;
					if (progress == null)
					{
						return false;
					}
					return (ProgressionDtoHelper.CountTotalTrophies(progress, eMapModeId.LMT_LEGENDARY) >= unlockReqValue);
				}

				case UnlockRequireType.URT_PLAYERLV:
				case UnlockRequireType.URT_GLOBALRNK_ALL:
				case UnlockRequireType.URT_GUILDRNK_ALL:
				case UnlockRequireType.URT_FRESHRNK_ALL:
				case UnlockRequireType.URT_FRESHRNK_WK:
					return true;
			}

			return false;
		}
		
		/// <summary>
		/// Set the immunity into the player by reference. Check if the player is immune before setting up immunity.
		/// </summary>
		/// <returns>Return false if the player has already immune.</returns>
		static public bool SetBattleImmunity(PlayerDto player, int numStars, float percentageDestroyed, long nowTicks, GameDataCommon gameData)
		{
            RemoveImmunitySpell(player, eSpellId.SPB_BASE_PVP_FIRST_IMMUNITY, nowTicks, gameData);
            RemoveImmunitySpell(player, eSpellId.SPB_BASE_PVP_SECOND_IMMUNITY, nowTicks, gameData);
			int level;
			eSpellId spellId = GetImmunitySpellId(player, numStars, percentageDestroyed, out level);

			if (spellId == eSpellId.NULL)
			{
				return false;
			}
			bool ret = SetImmunitySpell(player, spellId, level, nowTicks, gameData);

			return ret;
		}

		static public eSpellId GetImmunitySpellId(PlayerDto player, int numStars, float destroyedPercentage, out int level)
		{
			level = 0;

			if ((int)GameDefinitions.DEF_PLAYER_BATTLE_FIRST_IMMUNITY_ACTIVATE_STAR_COUNT == numStars)
			{
				level = (int)GameDefinitions.DEF_PLAYER_BATTLE_FIRST_IMMUNITY_ACTIVATE_SPELL_LEVEL;
				return eSpellId.SPB_BASE_PVP_FIRST_IMMUNITY;
			}
			else if ((int)GameDefinitions.DEF_PLAYER_BATTLE_SECOND_IMMUNITY_ACTIVATE_STAR_COUNT == numStars)
			{
				level = (int)GameDefinitions.DEF_PLAYER_BATTLE_SECOND_IMMUNITY_ACTIVATE_SPELL_LEVEL;
				return eSpellId.SPB_BASE_PVP_SECOND_IMMUNITY;
			}
			else if (destroyedPercentage >= GameDefinitions.DEF_PLAYER_BATTLE_SECOND_IMMUNITY_ACTIVATE_DMG_PERCENT)
			{
				level = (int)GameDefinitions.DEF_PLAYER_BATTLE_SECOND_IMMUNITY_ACTIVATE_SPELL_LEVEL;
				return eSpellId.SPB_BASE_PVP_SECOND_IMMUNITY;
			}
			else if (destroyedPercentage >= GameDefinitions.DEF_PLAYER_BATTLE_FIRST_IMMUNITY_ACTIVATE_DMG_PERCENT)
			{
				level = (int)GameDefinitions.DEF_PLAYER_BATTLE_FIRST_IMMUNITY_ACTIVATE_SPELL_LEVEL;
				return eSpellId.SPB_BASE_PVP_FIRST_IMMUNITY;
			}

			return eSpellId.NULL;
		}

		/// <summary>
		/// Use SetBattleImmunity() if you need to check if the player has already immune to calculate the new duration.
		/// </summary>
		static public bool SetImmunitySpell(PlayerDto player, eSpellId spellId, int level, long nowTicks, GameDataCommon gameData)
		{
			if (!SpellHelper.IsImmunitySpell(spellId, gameData))
			{
				return false;
			}

			ImmunityDto immunity = player.Immunity;
			List<ImmunityDto.Spell> spells = immunity.Spells;
			string spellIdStr = spellId.ToString();
			ImmunityDto.Spell newImmunity = spells.Find((s) => { return (s.Id == spellIdStr); });
			if (newImmunity == null)
			{
				newImmunity = new ImmunityDto.Spell();
				newImmunity.Id = spellIdStr;
				spells.Add(newImmunity);
			}

			newImmunity.Level = level;
			newImmunity.CooldownEndTicks = SpellHelper.GetCooldownEndTicks(spellId, nowTicks, gameData);

			// Calculate endtick. If the previous end tick is smaller than current tick, pre immunity has expired. 
			if (immunity.EndTicks < nowTicks)
			{
				immunity.EndTicks = nowTicks + SpellHelper.GetImmunityDurationTicks(spellId, level, gameData);
			}
			else
			{
				// The immunity is still running, so the new duration is added to it.
				immunity.EndTicks += SpellHelper.GetImmunityDurationTicks(spellId, level, gameData);
			}
			return true;
		}

		static public bool IsInGuild(PlayerSummaryDto player)
		{
			return !String.IsNullOrEmpty(player.GuildId);
		}

		/// <summary>
		/// Remove the immunity spell from specified player as well as shorten the TTL of immunity directly. Do nothing if the spellId is not found.
		/// </summary>
		static public void RemoveImmunitySpell(PlayerDto player, eSpellId spellId, long nowTicks, GameDataCommon gameData)
		{
			string spellIdStr = spellId.ToString();

			ImmunityDto immunity = player.Immunity;
			ImmunityDto.Spell spell = immunity.Spells.Find((e) => { return e.Id == spellIdStr; });
			if (spell == null)
			{
				return;
			}
			immunity.Spells.Remove(spell);
			immunity.EndTicks -= SpellHelper.GetImmunityDurationTicks(spellId, spell.Level, gameData); // no need to reset the cooldown.

			if(nowTicks >= immunity.EndTicks)
			{
				immunity.EndTicks = 0;
			}
		}
		
		/// <summary>
		/// Shortcut method to get the end tick of player's immunity. Return 0 if there are no immunity.
		/// </summary>
		static public long GetImmunityEndTicks(PlayerDto player, long nowTicks)
		{
			ImmunityDto immunity = player.Immunity;
			return (immunity.EndTicks - nowTicks) <= 0 ? 0 : immunity.EndTicks;
		}
		
		/// <summary>
		/// Get the cooldown end ticks of an immunity spell. Return 0 if the spellId is not an immunity spell or the player does not have that spell.
		/// </summary>
		static public long GetImmunitySpellCooldownEndTicks(PlayerDto player, eSpellId spellId, GameDataCommon gameData)
		{
			if (!SpellHelper.IsImmunitySpell(spellId, gameData))
			{
				return 0;
			}

			List<ImmunityDto.Spell> spells = player.Immunity.Spells;
			string spellIdStr = spellId.ToString();
			ImmunityDto.Spell immunity = spells.Find((s) => { return s.Id == spellIdStr; });
			if (immunity == null)
			{
				return 0;
			}
			return immunity.CooldownEndTicks;
		}

		/// <summary>
		/// Shortcut method to check if the given spell has been cooldowned for the player.
		/// </summary>
		static public bool HasImmunitySpellCooldowned(PlayerDto player, eSpellId spellId, long nowTicks, GameDataCommon gameData)
		{
			return nowTicks >= GetImmunitySpellCooldownEndTicks(player, spellId, gameData);
		}

		/// <summary>
		/// GM only.
		/// Remove all immunity and immunity spells. No cooldown is removed - do not use this method for production. It's for GM test only.
		/// </summary>
		static public void RemoveAllImmunity(PlayerDto player)
		{
			player.Immunity.EndTicks = 0;
			// Don't remove spells when there is no immunity. They are just like cooldown timer. The users still need to wait it until the cooldown's end.
		}

		private static void LogError(string msg)
		{
			UniversalLogger.LogError(msg);
		}

		private static void LogWarning(string msg)
		{
			UniversalLogger.LogWarning(msg);
		}
		
		public static void GetProgressionLootAvailable(ProgressionDto dto, ProgressionData pData, eMapId mapId, eMapModeId mode, out int goldDust, out int essence, out int rEssence)
		{
			if (ProgressionDtoHelper.IsDailyMap(mapId)) 
			{
				ProgressionData.LandFuncProperties data = pData.GetFunc(mapId, mode);
				goldDust = data.GoldDust;
				essence = data.Essence;
				rEssence = data.RainbowEssence;
				return;
			}
			
			int entryIndex = dto.Loot.FindIndex(e => e.Id == mapId.ToString());
			int modeIndex = (int)mode - 1;
			
			goldDust = essence = rEssence = 0;
			if (entryIndex == -1)
			{
				UniversalLogger.LogInfo("Unable to find progression node " + mapId);
				return;
			}
			
			goldDust = dto.Loot[entryIndex].GoldDust[modeIndex];
			essence = dto.Loot[entryIndex].Essence[modeIndex];
			rEssence = dto.Loot[entryIndex].RainbowEssence[modeIndex];
		}
		
		public static void ResetProgressionData(ProgressionData data, ProgressionDto dto, eMapModeId mode)
		{
			int modeIndex = (int)mode - 1; 
			dto.NextChanceTicks[modeIndex] = 0;
			
			foreach(ProgressionData.LandBaseProperties entry in data.Nodes)
			{
				if (entry.Type != eMapTypeId.LTY_NPC_PVE_ENEMY) continue;

				string entryIdStr = entry.Id.ToString();
				int entryIndex = dto.Loot.FindIndex(e => e.Id == entryIdStr);
				if (entryIndex == -1)
				{
					continue;
				}
				dto.Loot[entryIndex].DestroyedBuildingIds[modeIndex].Clear();
				
				ProgressionData.LandFuncProperties funcData = entry.FuncData[modeIndex + 1];
				dto.Loot[entryIndex].GoldDust[modeIndex] = funcData.GoldDust;
				dto.Loot[entryIndex].Essence[modeIndex] = funcData.Essence;
				dto.Loot[entryIndex].RainbowEssence[modeIndex] = funcData.RainbowEssence;
			}
		}

	
		public static ProgressionDto CreateDefaultProgressionDto(ProgressionData data)
		{
			ProgressionDto state = new ProgressionDto();
			foreach (ProgressionData.LandBaseProperties entry in data.Nodes)
			{
				if (entry.Type != eMapTypeId.LTY_NPC_PVE_ENEMY) continue;

				for (int mode = (int)eMapModeId.LMT_NORMAL; mode <= (int)eMapModeId.LMT_LEGENDARY; ++mode)
				{
					ProgressionData.LandFuncProperties funcData = entry.FuncData[mode];

					ProgressionNode node = state.Loot.Find(e => e.Id == entry.Id.ToString());
					if (node == null)
					{
						node = new ProgressionNode() { Id = entry.Id.ToString() };
						state.Loot.Add(node);	
					}
					if (mode == (int)eMapModeId.LMT_NORMAL)
					{			
						node.GoldDust[0] = funcData.GoldDust;
						node.Essence[0] = funcData.Essence;
						node.RainbowEssence[0] = funcData.RainbowEssence;
					}
					else if (mode == (int)eMapModeId.LMT_HEROIC)
					{
						node.GoldDust[1] = funcData.GoldDust;
						node.Essence[1] = funcData.Essence;
						node.RainbowEssence[1] = funcData.RainbowEssence;
					}
					else if (mode == (int)eMapModeId.LMT_LEGENDARY)
					{
						node.GoldDust[2] = funcData.GoldDust;
						node.Essence[2] = funcData.Essence;
						node.RainbowEssence[2] = funcData.RainbowEssence;
					}
				}
			}
			return state;
		}
		
		public static bool AddSpectreReward(PlayerDto player, InventoryDto inventory, GameDataCommon gameData)
		{		
			BuildingFunctionData.Data rewardData 	= gameData.BuildingFunctionData.Get(eEntityAssetId.BBS_SPECTRE, 1);
			RewardPackProperties rewardPack		    	= gameData.RewardPackData.GetProperties(rewardData.destoryRewardID);
		
			BuildingFunctionData.Data rewardDataHero		= gameData.BuildingFunctionData.Get(eEntityAssetId.BBS_HERO_SPECTRE, 1);
			RewardPackProperties rewardPackHero   		= gameData.RewardPackData.GetProperties(rewardDataHero.destoryRewardID);
			
			InventoryMax inventoryMax = WorldDtoHelper.GetInventoryMax(player.World, gameData.BuildingFunctionData);
			
			int randomSeed = player.RandomSeed;
			System.Random random = new System.Random(randomSeed);
			bool addSucessful = true;
			List<RewardPackItem> added = new List<RewardPackItem>();
			
			foreach (SpectreInfoDto spectreInfo in player.SpectreBuildingsInfo)
			{
				RewardPackProperties packProp = spectreInfo.IsHero ? rewardPackHero : rewardPack;
				RewardPackItem item = CalculateRewardItem(random, packProp, player);
				if (item == null)
				{
					continue;
				}
				addSucessful = InventoryHelper.Add(player.Id, inventory, inventoryMax, item.itemType, item.itemNum, "AddSpectreReward");
				
				if (!addSucessful)
				{
					UniversalLogger.LogError("AddSpectreReward: Cannot add into inv player.Id " + player.Id + " Type: "+item.itemType + " + Num "+ item.itemNum);
					// All or nothing: the rewards added before are taken back and the seed is kept.
					foreach (RewardPackItem done in added)
					{
						InventoryHelper.Add(player.Id, inventory, inventoryMax, done.itemType, -done.itemNum, "AddSpectreReward");
					}
					return false;
				}
				added.Add(item);
			}
			
			player.RandomSeed = random.Next();
			
			return addSucessful;
		}
		
		public static RewardPackItem CalculateRewardItem(int randomSeed, RewardPackProperties rewardPack, PlayerDto Dto)
		{
			System.Random random = new System.Random(randomSeed);
			return CalculateRewardItem(random, rewardPack, Dto);
		}
				
		public static RewardPackItem CalculateRewardItem(System.Random randomGen, RewardPackProperties rewardPack, PlayerDto Dto)
		{
			float dropRateNum = 100.0f * (float)randomGen.NextDouble();

			foreach (RewardPackItem item in rewardPack.rewards)
			{
				if ((dropRateNum < item.dropRate) && CanUnlock(Dto, Dto.World, item.unlockReqType, item.unlockReqValue))
				{
					return item;
				}
				dropRateNum -= item.dropRate;
			}
			
			return null;
		}
		
		
		public static List<RewardPackItem> AddRewardPack(PlayerDto player, InventoryDto inventory, eMapId mapId, eMapModeId mapMode, int starNum, GameDataCommon gameData)
		{		
			int randomSeed = player.RandomSeed;
			System.Random random = new System.Random(randomSeed);

			ProgressionData.LandBaseProperties   prop = gameData.ProgressionData.Nodes.Find(e => e.Id == mapId);
			
			InventoryMax inventoryMax = WorldDtoHelper.GetInventoryMax(player.World, gameData.BuildingFunctionData);
			
			List<RewardPackItem> rewardItems = new List<RewardPackItem>();
			
			foreach (ProgressionData.Reward reward in prop.FuncData[(int)mapMode].Rewards)
			{
				float strikeNumStar = 100.0f * (float)random.NextDouble();
				
				if (strikeNumStar <= reward.DropRate * (float)starNum)
				{
					RewardPackProperties   rewardProp		= gameData.RewardPackData.GetProperties(reward.Id);
					
					float strikeNumPack  = 100.0f * (float)random.NextDouble();
					foreach (RewardPackItem item in rewardProp.rewards)
					{
						if (strikeNumPack < item.dropRate)
						{
							if (CanUnlock(player, player.World, item.unlockReqType, item.unlockReqValue))
							{
								if (item.itemType == eItemTypeId.ITY_RELIC)
								{
									int relicNum = inventory.Relics[(int)item.relicRewardId] + item.itemNum;
									if (relicNum > (int)GameDefinitions.DEF_GENERAL_RELIC_MAX_GUARDIAN_RELIC_COUNT)
									{
										relicNum = (int)GameDefinitions.DEF_GENERAL_RELIC_MAX_GUARDIAN_RELIC_COUNT;
									}
									inventory.Relics[(int)item.relicRewardId] = relicNum; 

									if (mapId == eMapId.LBS_PLAYER_BASE_000)
									{
										AchievementHelper.PvPItemGet(player.Progression, player.Achievement, eItemTypeId.ITY_RELIC, item.itemNum);
									}
									else if (ProgressionDtoHelper.IsDailyMap(mapId))
									{
										AchievementHelper.PvEDailyItemGet(player.Progression, player.Achievement, eItemTypeId.ITY_RELIC, item.itemNum);
									}
									else
									{
										AchievementHelper.PvECampaignItemGet(player.Progression, player.Achievement, eItemTypeId.ITY_RELIC, mapMode, item.itemNum);
									}
								}
								else
								{
									bool addSucessful = InventoryHelper.Add(player.Id, inventory, inventoryMax, item.itemType, item.itemNum, "AddRewardPack");
									
									if (!addSucessful)
									{
										UniversalLogger.LogError("AddRewardPack: Cannot add into inv player.Id " + player.Id + " Type: "+item.itemType + " + Num "+ item.itemNum);
									}
								}
								rewardItems.Add(item);
							}
							break;
						}
						else
						{
							strikeNumPack -= item.dropRate;
						}
					}					
				}
			}
			
			player.RandomSeed = random.Next();
			
			return rewardItems;
		}
		
		public static float GetDecorationLootUp(PlayerDto playerDto, GameDataCommon gameData)
		{
			WorldDto world = playerDto.World;
			WorldEntityDto entityDto = WorldDtoHelper.Find(world, eEntityAssetId.BBS_RATING_AOI_DECO00_LEGIONNAIRE);
			if (entityDto != null)
			{
				BuildingProperties buildingProp = gameData.BuildingData.GetProperties(eEntityAssetId.BBS_RATING_AOI_DECO00_LEGIONNAIRE);
				if (buildingProp == null)
				{
					return 1;
				}
				
				BuildingLevelProperties levelData = buildingProp.GetLevelData(1);
				if (levelData == null)
				{
					return 1;
				}
						
				// If prompt does not meet unlock requirement, bonus is 1
				if (levelData.unlockReqType == UnlockRequireType.URT_PLAYERRATING && playerDto.RatingReadOnly < levelData.unlockReqValue)
				{
					return 1;
				}
				
				BuildingFunctionData.Data	rewardData = gameData.BuildingFunctionData.Get(eEntityAssetId.BBS_RATING_AOI_DECO00_LEGIONNAIRE, 1);
				if (rewardData != null)
				{
					SpellProperties spellProp = gameData.SpellData.GetProperties(rewardData.spellBaseID);
					if (spellProp != null)
					{
						SpellLevelProperties spellLevelProp	= spellProp.GetLevelProperties(rewardData.spellBaseLv);
						if (spellLevelProp != null && spellLevelProp.partProps.Count > 0 && spellLevelProp.partProps[0].id == eSpellPartId.SPP_BUILD_RESOURCE_LOOT_UP_PERCENT)
						{
							return spellLevelProp.partProps[0].parameters[0] / 100.0f + 1;
						}
					}
				}
			}
			
			return 1;
		}
		
		
		public static bool IsTitleUnlocked(string title_id_str, PlayerDto playerDto)
		{
			if (playerDto.UnlockedTitles == null)
				return false;

			if (playerDto.UnlockedTitles.IndexOf(title_id_str) == -1)
				return false;
			else
				return true;
		}
		
		
		public static bool UnlockTitle(string title_id_str, PlayerDto playerDto, GameDataCommon gameData)
		{ 
			ePlayerTitleId title_id = ePlayerTitleId.NULL;
			if (DrUtils.GetEnum(out title_id, title_id_str) == false)
				return false;

			if (playerDto.UnlockedTitles == null)
				return false;

			if (playerDto.UnlockedTitles.IndexOf(title_id_str) != -1)
				return false;

			TitleProperties title_prop = gameData.PlayerData.GetTitleProperties(title_id);
			UnlockRequireType unlock_req_type = title_prop.unlockReqType;
			if (unlock_req_type == UnlockRequireType.URT_FRESHRNK_ALL ||
				unlock_req_type == UnlockRequireType.URT_FRESHRNK_WK ||
				unlock_req_type == UnlockRequireType.URT_GLOBALRNK_ALL ||
				unlock_req_type == UnlockRequireType.URT_LOCALRNK_ALL ||
				unlock_req_type == UnlockRequireType.URT_PLAYERLV ||
				unlock_req_type == UnlockRequireType.URT_GUILDMEMBERRNK_ALL ||
				unlock_req_type == UnlockRequireType.URT_GUILDRNK_ALL)
				return false;

			if (!CanUnlock(playerDto, playerDto.World, title_prop.unlockReqType, title_prop.unlockReqValue))
				return false;

			playerDto.UnlockedTitles.Add(title_id_str);
			return true;
		}
		
		// When building upgrades/newly build, it may trigger some titles unlocked.
		public static int UnlockTitleOnUpgrade(eEntityTypeId typeId, PlayerDto playerDto, GameDataCommon gameData)
		{
			int unlock_count = 0;

			if (typeId == eEntityTypeId.BTY_ARM_TREEOFLIFE ||
				typeId == eEntityTypeId.BTY_ARM_LAB ||
				typeId == eEntityTypeId.BTY_ARM_SPELL ||
				typeId == eEntityTypeId.BTY_ARM_GUILDFORT ||
				typeId == eEntityTypeId.BTY_ARM_HEROPORTAL ||
				typeId == eEntityTypeId.BTY_ARM_HERO ||
				typeId == eEntityTypeId.BTY_RES_FAIRY)
			{
				for (int i = 0; i < 27; ++i)
				{
					ePlayerTitleId title_id = (ePlayerTitleId)i;
					string title_id_str = title_id.ToString();
					// do not unlock titles that have been unlocked already
					if (IsTitleUnlocked(title_id_str, playerDto))
						continue;

					if (UnlockTitle(title_id_str, playerDto, gameData))
						++unlock_count;
				}
			}

			return unlock_count;
		}

		
		public static ResearchStateDto CreateDefaultResearchState(PlayerDto playerDto, GameDataCommon gameData)
		{
			ResearchStateDto newState = new ResearchStateDto();
			newState.TroopsLevel = new int[eEntityAssetIdEnums.CharactersCount];
			for (int i = 0; i < newState.TroopsLevel.Length; ++i) // set at least to 1 for all troops.
				newState.TroopsLevel[i] = 1;

			newState.SpellLevel = new Dictionary<string, int>();
			foreach (eSpellId id in Enum.GetValues(typeof(eSpellId)))
			{
				if (!ResearchHelper.CanUpgradeSpell(id, gameData.SpellData))
					continue;

				newState.SpellLevel[id.ToString()] = 1;
			}
			return newState;
		}	
	}
}
