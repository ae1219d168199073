/*
 * Queries and updates a WorldDto by finding entities by asset id or type and deriving building
 * levels, counts, storage caps and build costs; it also manages the Events list. Capacity queries
 * look up each entity's BuildingFunctionData layer by asset id and level, and GetInventoryMax
 * feeds those storage slots into an InventoryMax. Event changes go through FindEvent, which
 * matches on ListenerId. AddEvent refuses a second event for a listener, ReplaceEvent invalidates
 * before adding, and each successful add or invalidation calls Notifier.Refresh. Asset ids are
 * compared as enum name strings throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo.Ninja.Game.Shared
{
	public static class WorldDtoHelper
	{
		public static int GetMaxLevelByAssetId(WorldDto Dto, string assetId)
		{
			// Starting at 0 means a missing asset gives 0.
			int max = 0;
			foreach(var e in Dto.Entities)
			{
				if(e.AssetId == assetId)
				{
					max = System.Math.Max(max, e.Level);
				}
			}
			
			return max;
		}
		
		
		/**************************************************************/
		
		public static WorldEntityDto Find(WorldDto Dto, string aid)
		{
			// Returns the first entity with that asset id, or null when none match.
			return Dto.Entities.Find(e => e.AssetId == aid);
		}

		/**************************************************************/
		
		public static WorldEntityDto Find(WorldDto Dto, eEntityAssetId aid)
		{
			return Find(Dto, aid.ToString());
		}
		
		/*********************************************************/
		
		public static WorldEntityDto FindMaxLevel(WorldDto Dto, string aid)
		{
			var entities = Dto.Entities.FindAll(e => e.AssetId == aid); 
			if(entities.Count == 0)
				return null;

			// Find the building with max level
			WorldEntityDto max = null;
			// Starting below 0 lets a level-0 entity be picked, and the strict comparison keeps
			// the first of several equal-level entities.
			int maxLv = -1;
			foreach(var e in entities)
			{
				if(e.Level <= maxLv)
					continue;

				max = e;
				maxLv = e.Level;
			}

			return max;
		}
		/**************************************************************/
		
		public static int GetAllArmyFortCapacity(WorldDto Dto, BuildingFunctionData data)
		{
			int total = 0;
			string armyFortId = eEntityAssetId.BBS_ARMY_FORT.ToString();
			foreach(var e in Dto.Entities)
			{
				// Every army fort is counted at its current level, and each of the three storage
				// slots adds its cap only when it holds ITY_CHAR; two forts with caps of 20 and 25
				// give 45.
				if(e.AssetId != armyFortId) 
					continue;

				var layerData = data.Get(e.AssetId, e.Level);
				if(layerData == null)
					continue;

				if(layerData.storage1.type == eItemTypeId.ITY_CHAR)
					total += layerData.storage1.cap;
				if(layerData.storage2.type == eItemTypeId.ITY_CHAR)
					total += layerData.storage2.cap;
				if(layerData.storage3.type == eItemTypeId.ITY_CHAR)
					total += layerData.storage3.cap;
			}

			return total;
		}

		/*********************************************************/

		public static InventoryMax GetInventoryMax(WorldDto Dto, BuildingFunctionData data)
		{
			InventoryMax inventoryMax = new InventoryMax();

			// Calculate inventory capacity based on world
			foreach(var e in Dto.Entities)
			{
				// Do not calculate if still building
				if(e.Level == 0)
					continue;
				
				// Entities without a function layer for their level are skipped.
				var layerData = data.Get(e.AssetId, e.Level);
				if(layerData == null)
					continue;

				// Only calculate if its storage building
				if(layerData.produceType != eItemTypeId.NULL)
					continue;
				
				// For the act of precalculating the storage cap type
				inventoryMax.Add(layerData.storage1);
				// All three slots are passed, and InventoryMax.Add ignores types it does not
				// track.
				inventoryMax.Add(layerData.storage2);
				inventoryMax.Add(layerData.storage3);
			}

			return inventoryMax;
		}

		/*********************************************************/
		
		public static void GetEarliestFinishBuilding(WorldDto Dto, out WorldEntityDto entity, out EventDto eventDto)
		{
			entity = null;
			eventDto = null;
			// minTicks starts at long.MaxValue, so the first building with an event wins. The
			// strict comparison keeps the earlier entity on ties, and both outputs stay null when
			// no building has an event.
			long minTicks = long.MaxValue;
			
			foreach(var buildingEntity in Dto.Entities)
			{
				// Skip if not building
				if(buildingEntity.State != WorldEntityState.Building)
					continue;
				
				// Find event
				var ev = FindEvent(Dto, buildingEntity.Id);
				if(ev == null)
					continue;
				
				// Check if its least
				if(ev.TicksTrigger >= minTicks)
					continue;
				
				eventDto = ev;
				entity = buildingEntity;
				minTicks = ev.TicksTrigger;
			}
		}

		/********************************************************/
		
		public static void GetFairysNestInfo(WorldDto Dto, out int used, out int max)
		{
			max = 0;
			used = 0;

			string assetId = eEntityAssetId.BBS_FAIRYS_NEST.ToString();
			int nestMax = 0;
			
			// used counts every entity in the Building state whatever its asset, while max counts
			// only fairy's nests that are neither being built nor marked for destruction.
			foreach(var e in Dto.Entities)
			{
				if(e.State == WorldEntityState.ToBeDestroyed)
				{
					continue;
				}
				
				if(e.State == WorldEntityState.Building)
				{
					used += 1;
					continue;
				}
				
				if(e.AssetId == assetId)
					nestMax += 1;
			}
			max = nestMax;
		}

		/*********************************************************/

		public static int GetBuildCost(WorldDto world, eEntityAssetId assetId, BuildingData buildingData)
		{
			int cost = 0;
			BuildingProperties props = buildingData.GetProperties(assetId);
			if(props != null)
			{
				BuildingLevelProperties data = props.GetLevelData(1);
				if(data != null)
				{
					cost = data.PayAmt;
					if(data.CostMult != 1)
					{
						// Only the fairy's nest is scaled, doubling for each existing nest not
						// marked for destruction: 0 nests cost 0, 1 nest costs PayAmt, and 3 nests
						// cost four times PayAmt. Other assets keep the level-1 PayAmt, and
						// missing data gives 0.
						if(assetId == eEntityAssetId.BBS_FAIRYS_NEST)
						{
							// Start with exponent of zero
							int cnt = WorldDtoHelper.BuildingCount(world, assetId);
							if(cnt == 0)
								cost = 0;
							else
								cost = data.PayAmt * (int)System.Math.Pow(2, cnt - 1);
						}
					}
				}
			}
			return cost;
		}

		/********************************************************/
		
		public static int GuildLevel(WorldDto Dto)
		{
			if(Dto == null)
				return 0;
			
			// The level of the first guild fort found is used, not the highest; a null world or no
			// fort gives 0.
			var guildFort = Dto.Entities.Find(e => e.AssetId == eEntityAssetId.BBS_GUILD_FORT.ToString());
			
			if(guildFort == null)
				return 0;
			
			return guildFort.Level;
		}
		
		/********************************************************/
		
		public static int TreeOfLifeLevel(WorldDto Dto)
		{
			if(Dto == null)
				return 0;
			
			// Follows the same rule as GuildLevel: the first match is used, and 0 is returned when
			// none is present.
			var top = Dto.Entities.Find(e => e.AssetId == eEntityAssetId.BBS_TREE_OF_LIFE.ToString());
			
			if(top == null)
				return 0;
			
			return top.Level;
		}
		/********************************************************/
		
		public static List<WorldEntityDto> FindWorldEntityByAssetId(WorldDto Dto, eEntityAssetId assetId)
		{
			string assetIdStr = assetId.ToString();
			return Dto.Entities.FindAll(e => e.AssetId == assetIdStr);
		}

		/********************************************************/
		
		public static int BuildingCount(WorldDto Dto, string assetId)
		{
			int cnt =  0;
			
			foreach(var e in Dto.Entities)
			{
				// Entities marked for destruction are excluded here, which the type-based overload
				// does not do.
				if(e.State == WorldEntityState.ToBeDestroyed)
				{
					continue;
				}
				
				if(e.AssetId == assetId)
					cnt++;
			}
			
			return cnt;
		}

		/*********************************************************/
		
		public static int BuildingCount(WorldDto Dto, eEntityAssetId assetId)
		{
			return BuildingCount(Dto, assetId.ToString());
		}
		
		/*********************************************************/
		
		public static int BuildingCount(WorldDto Dto, eEntityTypeId typeId)
		{
			int buildingCount = 0;
			string typeIdStr = typeId.ToString();
			
			foreach(var e in Dto.Entities)
			{
				// Matches on AssetType rather than AssetId and counts entities in any state.
				if(e.AssetType == typeIdStr)
				{
					buildingCount++;
				}
			}
			
			return buildingCount;
		}
		
		/********************************************************/
		
		public static EventDto FindEvent(WorldDto Dto, string listenerId)
		{
			// Only the first event for a listener is returned, or null when there is none.
			return Dto.Events.Find(e => e.ListenerId == listenerId);
		}
		
		/********************************************************/
		
		public static bool ReplaceEvent(
			WorldDto Dto, 
			long ticks, 
			string listenerId, 
			long ticksNow)
		{
			// Look for and invalidate the previous event
			InvalidateEvent(Dto, listenerId);

			// AddEvent's result is returned; the invalidation result is not checked, so a missing
			// old event does not stop the add.
			return AddEvent(Dto, ticks, listenerId, ticksNow);
		}

		/********************************************************/
		
		public static bool ReplaceEvent(
			WorldDto Dto, 
			long ticksNow, 
			int secondsFromNow, 
			string listenerId)
		{
			// Look for and invalidate the previous event
			InvalidateEvent(Dto, listenerId);

			// ticksNow serves both as the base for the offset and as the recorded start tick.
			return AddEvent(Dto, ticksNow, secondsFromNow, listenerId, ticksNow);
		}

		/********************************************************/
		
		public static bool AddEvent(
			WorldDto Dto, 
			long ticks, 
			string listenerId, 
			long ticksNow)
		{
			// Look for and fail if previous event exists
			EventDto ed = FindEvent(Dto, listenerId);
			// A listener that already has an event blocks the add, and no refresh happens.
			if(ed != null)
			{
				return false;
			}
			
			Dto.Events.Add(new EventDto (ticks, listenerId, ticksNow));
			
			Notifier.Refresh();
			return true;
		}

		/********************************************************/
		
		public static bool AddEvent(
			WorldDto Dto, 
			long ticksNow, 
			int secondsFromNow, 
			string listenerId, 
			long tickStarted)
		{
			// For example, 60 seconds adds 600,000,000 ticks, and tickStarted is passed on as the
			// event's start tick.
			long ticks = ticksNow + TimeSpan.FromSeconds(secondsFromNow).Ticks;
			return AddEvent(Dto, ticks, listenerId, tickStarted);
		}
		
		/********************************************************/
		
		public static bool InvalidateEvent(WorldDto Dto, string listenerId)
		{
			// Look for and fail if event is missing
			EventDto ev = FindEvent(Dto, listenerId);
			if(ev == null)
			{
				return false;
			}
			
			
			EventDto.MarkInvalid(ev);
			
			// Refresh runs only after a change; a listener with no event returns false without a
			// refresh.
			Notifier.Refresh();
			return true;
		}
		
		/********************************************************/
		
		public static bool InvalidateEvent(EventDto ev)
		{
			// Always reports success, without looking the event up in any world's list.
			EventDto.MarkInvalid(ev);
			
			Notifier.Refresh();
			return true;
		}
	}
}
