/*
 * Keeps the queued production state of two kinds of buildings: one that makes spells and one that
 * trains troops. Each stores a first-in, first-out list of (type, count) entries, and the head
 * entry is the one being built. A timed event on the shared BuildingEntityCommon marks when the
 * head finishes. When that event fires, OnEvent collects the finished items into the player's
 * inventory, uses the leftover elapsed ticks to finish further items with boost multipliers
 * applied, and then schedules the next event. SetData must be called before any method that reads
 * the building, and Save writes the object as JSON into the entity's Param dictionary under the
 * class's static name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo.Ninja.Game.Shared
{
    /// <summary>
    /// Build Spell: a Param that deal with the training troops page.
    /// </summary>
    public class SpellForgeParamData
    {
        /// <summary>
        /// Key in entity.Param under which Save stores this object's JSON.
        /// </summary>
        public static string name = "SpellForge_ParamData"; // name of this param

		/// <summary>
		/// One queue entry per spell type; Count is how many of that spell are still waiting to be
		/// built.
		/// </summary>
		public class BuildRecord
		{
			public BuildRecord(){}

		    /// <summary>
		    /// A new record starts at zero; OnBuildSpell increments it right after adding it to the
		    /// queue.
		    /// </summary>
		    public BuildRecord(eSpellId id)
			{
				Id = id;
				Count = 0;
			}

			public eSpellId Id{get; set;}

			public int Count{get; set;}
		}
		/// <summary>
		/// Build Queue. Contains one or more BuildRecords, one per "in progress" spell type
		/// </summary>
		public List<BuildRecord> BuildQueue{get; set;}

		/// <summary>
		/// Starting with an empty list means Find, Count and indexing work before any spell is
		/// queued.
		/// </summary>
		public SpellForgeParamData()
		{
			BuildQueue = new List<BuildRecord>();
		}

        /// <summary>
        /// Must run before Save, OnBuildSpell, UpdateEvent or the capacity checks, because they all
        /// dereference the stored building without a null check.
        /// </summary>
        public void SetData(BuildingEntityCommon d)
        {
            data = d;
        }

        private BuildingEntityCommon data;
        /// <summary>
        /// Serializes the whole object, including BuildQueue, and overwrites any earlier JSON under
        /// the same key.
        /// </summary>
        public void Save()
        {
            data.entity.Param[name] = JsonFx.Json.JsonWriter.Serialize(this);
            Notifier.Refresh();
        }

		/// <summary>
		/// Runs capacity, affordability and payment in that order, and touches the queue only after
		/// payment succeeds. Any false result leaves the queue unchanged. Only a record added to an
		/// empty queue starts the timer. Adding to an existing type, or adding a new type behind
		/// the head, keeps the current event. For example, on an empty queue a request adds a
		/// record with Count 1 and schedules completion at ticksNow plus the boosted build time.
		/// </summary>
		public bool OnBuildSpell(eSpellId spellId, long ticksNow)
		{
			// IsFull compares inventory plus queued spells against storage plus queue capacity, so
			// one slot must be free before paying.
			if (IsFull())
			{
				return false;
			}

			// This only checks that the cost could be removed; PayForSpell below actually removes
			// it.
			if (!CanBuildSpell(spellId))
			{
				return false;
			}

            // this also checks capacity
            if (!PayForSpell(spellId))
            {
                return false;
            }

            // find the matching record
            BuildRecord buildRecord = BuildQueue.Find(s => s.Id == spellId);

			// A type not yet queued is appended at the end, so types are built in the order they
			// were first requested.
			if (buildRecord == null)
			{
				buildRecord = new BuildRecord(spellId);
				BuildQueue.Add(buildRecord);

				// Saves complete time started if this time started the timer
				if (BuildQueue.Count == 1)
				{
					// ticksRemain is zero because the new head starts its full build time now.
					UpdateEvent(ticksNow, 0);
				}
			}

			// The increment comes after payment, so every counted spell has been paid for.
			buildRecord.Count ++;

            // The queue is non-empty here, so the building is marked InProgress.
            UpdateState();

			return true;
		}

		/// <summary>
		/// Cancels one queued spell of the given type and refunds part of its cost. If the record
		/// drops to zero and it was the head, the event is rebuilt for the new head with zero
		/// elapsed ticks. That means the new head starts its full build time at ticksNow, or no
		/// event is left if the queue is now empty. A cancel of a non-head type keeps the running
		/// event.
		/// </summary>
		public bool OnRemoveSpell(eSpellId spellId, long ticksNow)
		{
			BuildRecord buildRecord = BuildQueue.Find(s => s.Id == spellId);
			if (buildRecord == null)
			{
				return false;
			}

			buildRecord.Count --;

            // is zero left?
			if (buildRecord.Count == 0)
			{
				// This is captured before Remove, because removal shifts the next record into
				// index 0.
				bool isFirstItem = buildRecord == BuildQueue[0];
				BuildQueue.Remove(buildRecord);
				
				if (isFirstItem)
				{
					UpdateEvent(ticksNow, 0);
				}
			}

            // refund any resources
            RefundSpell(spellId);

            // The building goes back to Idle when this cancel emptied the queue.
            UpdateState();
			return true;
		}

        /// <summary>
        /// Instantly finishes the whole queue for crystals. The price is the speedup cost of the
        /// queue's unboosted remaining time. CanAdd with a negative amount checks the balance, and
        /// Add with the same amount deducts it. Only then are all queued spells moved into the
        /// inventory.
        /// </summary>
        public bool OnFinishBuildingAll(long ticksNow, TransactionData transaction)
        {
            // how much to speed up?
            int crystalCost = GetTotalCrystalCost(ticksNow);

            PlayerDto player = data.player;
            // The inventory limits come from the world and the building function data, as CanAdd
            // and Add require.
            InventoryMax max = WorldDtoHelper.GetInventoryMax(data.world, data.GetGameData().BuildingFunctionData);
 
            if (!InventoryHelper.CanAdd(player.Id, player.Inventory, max, eItemTypeId.ITY_CRYSTAL, -crystalCost))
            {
                return false;
            }
            if (!InventoryHelper.Add(player.Id, player.Inventory, max, eItemTypeId.ITY_CRYSTAL, -crystalCost, "SpellForgeParamData_OnFinishBuildingAll", false, transaction.UserId, transaction.GameCenterId))
            {
                return false;
            }

            // On success every record is removed, so UpdateState below sets Idle.
            bool ok = CollectAllSpells(data); 
            if (!ok)
            {
                return false;
            }

            UpdateState();
            // The queue is flushed, so no completion event should remain.
            data.InvalidateEvent();
            return true;
        }


        /// <summary>
        /// Schedules completion of the head spell. ticksRemain is how many ticks of the head's
        /// build have already passed, carried over from the previous completion. The boost
        /// multiplier is sampled at ticksNow - ticksRemain, when the head effectively started. For
        /// example, a 60 s build with multiplier 2 and 10 s already elapsed triggers at ticksNow +
        /// 30 s - 10 s, which is 20 s from now. An empty queue or a failed build-time lookup leaves
        /// no event after the invalidation.
        /// </summary>
        public void UpdateEvent(long ticksNow, long ticksRemain)
        {
            data.InvalidateEvent();

            if (BuildQueue.Count == 0)
            {
                return;
            }

            int buildTimeSecs = 0;
            // The build time depends on the player's research state, so it is looked up each time
            // instead of being stored in the record.
            bool ok = ResearchHelper.GetSpellBuildTimeSecs(BuildQueue[0].Id, data.GetGameData().SpellData, data.player.Inventory.ResearchState, out buildTimeSecs);
            if (!ok)
            {
                return;
            }

            // Compensates boost: The current time passed 'affects' the result. We want to take that into account when changing the event
            long ticksCount = (long)((TimeSpan.FromSeconds(buildTimeSecs).Ticks) / data.GetBoostMultiplier(ticksNow - ticksRemain));

            // Add the event into the state
            data.AddEvent(ticksNow + ticksCount - ticksRemain, ticksNow);
        }


        /// <summary>
        /// Handles a fired completion event. It collects first, so the queue head and the leftover
        /// ticks are current. It then reschedules from that leftover and only afterwards clears
        /// expired boosts, so the rescheduling still sees boosts that covered the elapsed span.
        /// Collect receives the passed building, while UpdateEvent and UpdateState use the one
        /// given to SetData.
        /// </summary>
        public void OnEvent(BuildingEntityCommon data, long ticksTrigger, long ticksNow)
        {
            long remainTicks = 0;
	        
			// Collect the content to inventory
            Collect(out remainTicks, ticksTrigger, ticksNow, data);
			
			// Updates Event Time: re-setup time event based on the current remain 
			UpdateEvent(ticksNow, remainTicks);

            // Removes Boost passed their times
            data.OnBoostRemoved(ticksNow);

            UpdateState();
        }

        /// <summary>
        /// remainTicks is how far ticksNow has passed the trigger. The head spell whose event fired
        /// is collected unconditionally, and the loop then spends remainTicks on whole build
        /// durations of the following items. For example, with the trigger at T, now at T+150 s, a
        /// 60 s build, no boost and a head Count of 5, one spell is collected at once and two more
        /// are collected by time. remainTicks ends at 30 s, which UpdateEvent then subtracts from
        /// the next schedule. The return value tells whether anything is still queued.
        /// </summary>
        public bool Collect(out long remainTicks, long ticksTrigger, long ticksNow, BuildingEntityCommon data)
        {
            remainTicks = ticksNow - ticksTrigger;
            if (remainTicks < 0)
            {
                //  player is trying to cheat time
                return true;   
            }

            // Nothing queued means there is nothing to collect, even though time has passed.
            if (BuildQueue.Count == 0)
            {
                return false;
            }

            bool result = CollectSpells(BuildQueue[0], 1, data);
            if (!result)
            {
                // should not happen
                return false;
            }

            // The loop stops when CollectSpellsByTime returns false: the queue is empty, the time
            // is too short for one more item, or a build time could not be read.
            for (;;)
            {
                bool ok = CollectSpellsByTime(ref remainTicks, ticksNow, data);

                if (!ok)
                {
                    break;
                }
            }

            return BuildQueue.Count != 0;
        }

        /// <summary>
        /// Spends remainingTicks on the head record only and returns true when it used time there.
        /// The caller then loops again, and because CollectSpells removes an emptied record, the
        /// next pass works on the following record. remainingTicks is reduced by exactly the build
        /// time of the items collected.
        /// </summary>
        public bool CollectSpellsByTime(ref long remainingTicks, long ticksNow, BuildingEntityCommon data)
        {
            if (BuildQueue.Count == 0)
            {
                return false;
            }

            // compute how many to collect
            BuildRecord buildRecord = BuildQueue[0];         

            int buildTimeSecs = 0;
            bool ok = ResearchHelper.GetSpellBuildTimeSecs(buildRecord.Id, data.GetGameData().SpellData, data.player.Inventory.ResearchState, out buildTimeSecs);
            if (!ok)
            {
                return false;
            }
            if (buildTimeSecs < 0)
            {
                LogError("[CollectSpellsByTime] Internal Error getting build time for id:" + buildRecord.Id);
                return false;
            }

            // The moment the next item started building, counted back from ticksNow by the unspent
            // ticks.
            long start_ticks = ticksNow - remainingTicks;
            long build_ticks = TimeSpan.FromSeconds(buildTimeSecs).Ticks;
            // Boost shortens the build: a multiplier of 2 turns 60 s into 30 s of ticks.
            long finish_ticks = (long)(build_ticks / data.GetBoostMultiplier(start_ticks));

            // Is needed more time to build a element of the array?
            if (remainingTicks < finish_ticks)
            {
                return false;
            }

            // The count is capped at the record's Count, so time left after this record is spent
            // on the next record in the following loop pass.
            int count = System.Math.Min(buildRecord.Count, (int)(remainingTicks / finish_ticks));
            // Check if there is any Boost-Related Completion.
            if (data.IsBoostEndBetween(start_ticks, start_ticks + finish_ticks * count))
            {
                for (int i = 0; i < count; i++)
                {
                    // re-compute time
                    finish_ticks = (long)(build_ticks / data.GetBoostMultiplier(start_ticks));
                    // is there enough to build 1 element?
                    if (remainingTicks < finish_ticks)
                    {
                        return false;
                    }

                    // Collect one spell 
                    ok = CollectSpells(buildRecord, 1, data);
                    if (!ok)
                    {
                        LogError("[CollectSpellsByTime] Internal Error: Cannot Collect Spells id:" + buildRecord.Id + " " + 1);
                    }

                    // Update remain and start ticks
                    start_ticks += finish_ticks;
                    // Both the clock and the budget move forward by one item, which keeps
                    // start_ticks equal to ticksNow - remainingTicks.
                    remainingTicks -= finish_ticks;
                }
            }
            else
            {
                // Without a boost change every item costs the same finish_ticks, so the whole
                // batch is priced and collected at once.
                remainingTicks -= (count * finish_ticks);
                ok = CollectSpells(buildRecord, count, data);
                if (!ok)
                {
                    LogError("[CollectSpellsByTime] Internal Error: Cannot Collect Spells id:" + buildRecord.Id + " " + count);
                }
            }

            return true;
        }

        /// <summary>
        /// Adds the spell to inventory and consumes from the build queue
        /// </summary>
        public bool CollectSpells(BuildRecord buildRecord, int count, BuildingEntityCommon data)
        {
            // Add the spells to the player's inventory
            PlayerDto player = data.player;
            // If the spell cannot be added, the record and queue are left unchanged and false is
            // returned.
            bool ok = InventoryHelper.AddSpell(player.Id, player.Inventory, buildRecord.Id, count);
            if (!ok)
            {
                LogError("[CollectSpells] Failed to add spell to inventory. Spell=" + buildRecord.Id);
                return false;
            }

            // Achievement progress counts the same number of spells that was added.
            AchievementHelper.MakeSpell(player.Progression, player.Achievement, buildRecord.Id, count);

            // A record is removed when it reaches zero or below, so the next record becomes the
            // head. The time-based loops rely on this.
            buildRecord.Count -= count;

            if (buildRecord.Count <= 0)
            {
                BuildQueue.Remove(buildRecord);
            }

            return true;
        }

		/// <summary>
		/// Sends all spells to collection
		/// </summary>
        public bool CollectAllSpells(BuildingEntityCommon data)
        {
            // Move all the queue to the Collections
            for (int i = BuildQueue.Count - 1; i >= 0; --i)
            {
                // The loop runs from the end because CollectSpells removes each emptied record,
                // and removing from the back leaves the unvisited indices in place.
                BuildRecord buildRecord = BuildQueue[i];

                bool ok = CollectSpells(buildRecord, buildRecord.Count, data);
                if (!ok)
                {
                    LogError("[CollectAllSpells] Failed to add spell to inventory. Spell=" + buildRecord.Id);
                    return false;
                }
                
            }

            return true;
        }
  
        /// <summary>
        /// The cost uses the remaining time with boosts undone (using_original_time true). It is
        /// priced by CrystalHelper, and the building's speedup multiplier is applied last.
        /// </summary>
        public int GetTotalCrystalCost(long ticksNow)
        {
            float remainTimeSecs = GetQueueSpellsTrainingLeftTime(ticksNow, true);
            int cost = CrystalHelper.CalculateSpeedupCost(0, TimeSpan.FromSeconds(remainTimeSecs).Ticks);
            return data.ApplySpeedupCostMultiplier(cost);
        }

        /// <summary>
        /// Estimates the boost multiplier that applied to the head spell. It returns 1 when the
        /// building has no boost configured. Otherwise it assumes the head ran fully boosted and
        /// puts its start at the trigger minus build time divided by the configured multiplier; for
        /// example, a 60 s build with multiplier 2 started 30 s before the trigger. If a boost
        /// started inside that window, the full configured multiplier is returned; otherwise the
        /// multiplier in force at that estimated start is returned.
        /// </summary>
        public float GetFirstSpellBoostMultiplier()
        {
            BuildingFunctionData.Data buildingFunction = data.GetBuildFunData();
            if (buildingFunction == null || buildingFunction.boostMultiplier == 0 || buildingFunction.boostCrystalsAmt == 0)
            {
                return 1.0f;
            }

            EventDto armyEvent = data.FindEvent();
            if (armyEvent != null && BuildQueue.Count > 0)
            {
                int remainSecs = 0;
                ResearchHelper.GetSpellBuildTimeSecs(BuildQueue[0].Id, data.GetGameData().SpellData, data.player.Inventory.ResearchState, out remainSecs);
                float spellTime = remainSecs / buildingFunction.boostMultiplier;

                long starTicks = armyEvent.TicksTrigger - TimeSpan.FromSeconds(spellTime).Ticks;

                // Need one more check, if the boost is covering the total time
                if (data.IsBoostStartBetween(starTicks, armyEvent.TicksTrigger))
                {
                    return buildingFunction.boostMultiplier;
                }

                return data.GetBoostMultiplier(starTicks);
            }

            return 1.0f;
        }

        /// <summary>
        /// Seconds until the event trigger. TimeSpan ticks are 100 ns, so 1e7 ticks make a second.
        /// The result is clamped at zero and is also zero when no event exists.
        /// </summary>
        public float GetFirstSpellTrainingLeftTime(long ticksNow)
        {
            EventDto armyEvent = data.FindEvent();
            if (armyEvent == null)
            {
                return 0;
            }

            float remainSecs = (armyEvent.TicksTrigger - ticksNow) / 1e7f; // convert ticks to secs
            if (remainSecs <= 0.0f)
            {
                remainSecs = 0.0f;
            }

            return remainSecs;
        }

        /// <summary>
        /// Total seconds until the queue is empty. The head unit is skipped inside the loops
        /// because its remaining time already comes from the event. Every other unit adds its full
        /// build time. When boosts are applied, each unit is divided by the multiplier at a
        /// simulated start clock that moves forward unit by unit. With using_original_time,
        /// multipliers are ignored and the head's remaining time is scaled back to unboosted: with
        /// 30 s left under multiplier 2, 30 × (2 - 1) is added, giving 60 s.
        /// </summary>
        public float GetQueueSpellsTrainingLeftTime(long ticksNow, bool using_original_time = false)
        {
            float firstSpellRemainTimeSecs = GetFirstSpellTrainingLeftTime(ticksNow);
            float totalTime = firstSpellRemainTimeSecs;
            // Simulated clock for when the next queued unit would start, used to look up the boost
            // in force then.
            long tempTicksNow = ticksNow + TimeSpan.FromSeconds((float)totalTime).Ticks;
            for (int i = 0; i < BuildQueue.Count; i++)
            {
                BuildRecord item = BuildQueue[i];
                for (int j = 0; j < item.Count; j++)
                {
                    if (i == 0 && j == 0)
                    {
                        continue;
                    }

                    int buildTimeSecs = 0;
                    ResearchHelper.GetSpellBuildTimeSecs(item.Id, data.GetGameData().SpellData, data.player.Inventory.ResearchState, out buildTimeSecs);

                    float mul = 1.0f;
                    if (using_original_time == false)
                    {
                        mul = data.GetBoostMultiplier(tempTicksNow);
                    }

                    float timeSecs = buildTimeSecs / mul;
                    totalTime += timeSecs;
                    tempTicksNow += TimeSpan.FromSeconds((float)timeSecs).Ticks;
                } // end for j
            } // end for i

            if (using_original_time)
            {
                totalTime += firstSpellRemainTimeSecs * (GetFirstSpellBoostMultiplier() - 1.0f);
            }

            return totalTime;
        }

        /// <summary>
        /// Counts individual spells, not records: two records with Counts 3 and 2 give 5.
        /// </summary>
        public int GetTotalSpellsInQueue()
        {
            int sum = 0;
            foreach (BuildRecord r in BuildQueue)
            {
                sum += r.Count;
            }

            return sum;
        }

        /// <summary>
        /// Used by ViewModels
        /// </summary>
		public int GetInProgressSpellCount(eSpellId spell_id)
		{
			// find the matching record
			BuildRecord buildRecord = BuildQueue.Find(s => s.Id == spell_id);
			if (buildRecord == null)
			{
				return 0;
			}

			return buildRecord.Count;
		}

        /// <summary>
        /// Derives the entity state only from whether the queue is empty, so it must be called
        /// after each queue change.
        /// </summary>
        public void UpdateState()
        {
            if (BuildQueue.Count == 0)
            {
                data.entity.State = WorldEntityState.Idle;
            }
            else
            {
                data.entity.State = WorldEntityState.InProgress;
            }
        }

		/// <summary>
		/// Is the building full? 
		/// Note: Capacity = Inventory+Queue
		/// </summary>
        public bool IsFull()
        {
            // Queued spells count against capacity together with the inventory, and queue capacity
            // adds to storage capacity. For example, storage 10 plus queue 5 against 8 in
            // inventory and 7 queued gives 15 >= 15, so the building is full.
            int storageCap = data.GetStorageCapacity();
            storageCap += data.GetQueueCapacity();

            int totalSpellsInInventory = InventoryHelper.GetTotalSpellCount(data.player.Inventory);
            int totalSpellsInQueue = GetTotalSpellsInQueue();

            int totalSpells = totalSpellsInInventory + totalSpellsInQueue;

            return totalSpells >= storageCap;
        }

        // ----------------------------------------------------------------
        // Private functions
        // ----------------------------------------------------------------    

        /// <summary>
        /// Can we build this spell based on resources, tech tree (research)
        /// </summary>
        private bool CanBuildSpell(eSpellId spellId)
        {            
            // Looks up the cost for the player's research level, then asks whether removing that
            // amount is possible. It returns false if the cost lookup fails.
            BuildingFunctionData buildingFunction = data.GetGameData().BuildingFunctionData;
            PlayerDto player = data.player;

            eItemTypeId requireType;
            int requireAmt;
            bool ok = ResearchHelper.GetSpellBuildCost(spellId, data.GetGameData().SpellData, player.Inventory.ResearchState, out requireType, out requireAmt);
            if (!ok)
            {
                return false;
            }

            InventoryMax max = WorldDtoHelper.GetInventoryMax(player.World, buildingFunction);
            if (!InventoryHelper.CanAdd(player.Id, player.Inventory, max, requireType, -requireAmt))
            {
                return false;
            }

            return true;            
        }

        /// <summary>
        /// Buying is just removing  resources from inventory
        /// </summary>
        private bool PayForSpell(eSpellId spellId)
        {   
            // Deducts the cost, using the building's own inventory limits instead of the
            // world-derived limits used by CanBuildSpell.
            PlayerDto player = data.player;
            eItemTypeId requireType;
            int requireAmt;
            bool ok = ResearchHelper.GetSpellBuildCost(spellId, data.GetGameData().SpellData, player.Inventory.ResearchState, out requireType, out requireAmt);
            if (!ok)
            {
                return false;
            }

            return InventoryHelper.Add(player.Id, player.Inventory, data.GetInventoryMax(), requireType, -requireAmt, "SpellForgeParamData_PayForSpell");
        }

        /// <summary>
        /// Refunds resources from inventory
        /// </summary>
        private void RefundSpell(eSpellId spellId)
        {
            // Returns a percentage of the current cost, truncated by the int cast: at a 50 percent
            // return a cost of 250 gives 125, and at 33 percent it gives 82. A failure to add is
            // only logged; the cancel still goes ahead.
            BuildingFunctionData buildingFunction = data.GetGameData().BuildingFunctionData;
            PlayerDto player = data.player;
            eItemTypeId requireType;
            int requireAmt;
            bool ok = ResearchHelper.GetSpellBuildCost(spellId, data.GetGameData().SpellData, player.Inventory.ResearchState, out requireType, out requireAmt);
            if (!ok)
            {
                return;
            }

            float return_ratio = GameDefinitions.DEF_BUILD_SPELLORB_CANCEL_RETURN_PERCENT / 100.0f;
            int returnAmt = (int)(requireAmt * return_ratio);

            InventoryMax max = WorldDtoHelper.GetInventoryMax(player.World, buildingFunction);

            ok = InventoryHelper.Add(player.Id, player.Inventory, max, requireType, returnAmt, "SpellForgeParamData_RefundSpell", true);
            if (!ok)
            {
                LogError("RefundSpell: Cannot add into inv player.Id " + player.Id + " Type: " + requireType + " + Amount " + returnAmt);
                return;
            }
        }

		/// <summary>
		/// Write log to chat and debug sytem
		/// </summary>
        protected void LogError(string msg)
        {
            // The entity id is prefixed so log lines from different buildings can be told apart.
            data.LogError("SpellFort.ParamData(" + data.entity.Id + ") " + msg);
        }

        #region Misc
        /// <summary>
        /// The start time recorded on the current event, or 0 when nothing is scheduled.
        /// </summary>
        public long GetCurrentSpellTimeStarted()
        {
            EventDto eventDto = data.FindEvent();
            if (eventDto == null)
            {
                return 0;
            }

            return eventDto.TicksStarted;
        }
        #endregion
    }



    /// <summary>
    /// Parameters required: Training Shed
    /// </summary>
    public class TrainingShedParamData
    {
        /// <summary>
        /// Key in entity.Param under which this building's queue is stored.
        /// </summary>
        public static string name = "Training_ParamData"; // name of this param
        /// <summary>
        /// AssetId string used to find the other training sheds in the world.
        /// </summary>
        private static string TrainingShedAssetId = eEntityAssetId.BBS_TRAINING_SHED.ToString();

        /// <summary>
        /// One queue entry per troop type; the first node is the one in production.
        /// </summary>
        public class Node
        {
            public Node() { }

            /// <summary>
            /// Which combat unit are we producing?
            /// </summary>
            public eEntityAssetId Id { get; set; } 


            /// <summary>
            /// How many units left to produce
            /// </summary>
            public int Count { get; set; }
        }


        /// <summary>
        /// Used by ParamFactory only
        /// </summary>
        public static TrainingShedParamData Create(WorldEntityDto Dto)
        {
            // Returns the saved queue when the entity has one, otherwise an empty queue. The
            // result has no building attached until SetData is called, so only members that don't
            // read the building can be used on it.
            if (Dto.Param.ContainsKey(name))
            {
                return JsonFx.Json.JsonReader.Deserialize<TrainingShedParamData>(Dto.Param[name]);
            }

            // create a new parameter for this building
            return new TrainingShedParamData();
        }

        /// <summary>
        /// An empty list and zero saved ticks are the state of a shed that has never trained.
        /// </summary>
        public TrainingShedParamData()
        {
            TroopsList = new List<Node>();
            UpgradeSaveTicks = 0;
        }


        // Those two properties are constantly updated by BBS DTO.
        public void SetData(BuildingEntityCommon d)
        {
            // Must run before any method that reads the building, since those dereference it
            // directly.
            data = d;
        }

        private BuildingEntityCommon data;

        public List<Node> TroopsList { get; set; }

        /// <summary>
        /// Elapsed ticks of the head unit, captured by OnStartUpgrade and stored with the queue by
        /// Save.
        /// </summary>
        public long UpgradeSaveTicks { get; set; }




        // -------------------------------------
        // Private Functions
        // -------------------------------------

        /// <summary>
        /// Log to chat and debug daemon
        /// </summary>
        protected void LogError(string msg)
        {
            data.LogError("ArmyFort.ParamData(" + data.entity.Id + ") " + msg);
        }
        
		/// <summary>
		/// First Node is currently being built
		/// </summary>
        public Node GetFirstData()
        {
            // Returns null on an empty queue, which callers use to stop their loops.
            if (TroopsList.Count == 0)
            {
                return null;
            }          

            return TroopsList[0];
        }

        /// <summary>
        /// Gets the build time of a unit in seconds
        /// </summary>
        public int GetBuildTimeSec(eEntityAssetId troopsId, BuildingEntityCommon data)
        {
            // Returns -1 when the game data or the requirement entry is missing. The time is
            // always read from the level-1 requirement properties.
            GameDataCommon gameData = data.GetGameData();
            if (gameData == null)
            {
                return -1;
            }

            CharacterRequireProperties prop = gameData.CharacterData.GetRequireProperties(troopsId, 1);
            if (prop == null)
            {
                return -1;
            }

            return prop.buildTimeSec;
        }

		/// <summary>
		/// Returns the queued count for one troop type, or 0 when that type is not queued.
		/// </summary>
		public int GetInProgressTroopCount(eEntityAssetId charId)
		{
			Node record = TroopsList.Find(n => n.Id == charId);
			if (record == null)
			{
				return 0;
			}

			return record.Count;
		}

        /// <summary>
        /// Collects completed and "in progress" units based on elapsed time
        /// - ticks: In/Out parameter. Reduced by the unit's build time based on elapsed time
        /// Returns: true if success
        /// </summary>
        public bool _Collect_ByTime(ref long ticks, long ticksNow, BuildingEntityCommon data)
        {            
            // Works like the spell version on the head node, but collection can also be cut short
            // by troop storage. When fewer units fit than the time allows, only the time for the
            // units actually added is subtracted and false is returned, which ends the caller's
            // loop.
            Node n = GetFirstData();    
            if (n == null)
            {
                return false;
            }

            int buildTimeSec = GetBuildTimeSec(n.Id, data);
            if (buildTimeSec < 0)
            {
                LogError("Collect_ByTime Internal Error: Cannot GetBuildTime id:" + n.Id);
                return false;
            }

            // Compensates boost
            long start_ticks = ticksNow - ticks;
            long build_ticks = TimeSpan.FromSeconds(buildTimeSec).Ticks;
            // Build time is divided by the boost multiplier in force when the unit started.
            long finish_ticks = (long)(build_ticks / data.GetBoostMultiplier(start_ticks));

            if (ticks < finish_ticks)
            {
                // no troops built yet...
                return false;
            }

            // Is needed more time to build a element of the array?
            int count = (int)System.Math.Min(n.Count, ticks / finish_ticks);
            // When a boost ends inside the span, units are built one by one so each gets the
            // multiplier at its own start.
            if (data.IsBoostEndBetween(start_ticks, start_ticks + finish_ticks * count))
            {
                for (int i = 0; i < count; i++)
                {
                    // re-compute time
                    finish_ticks = (long)(build_ticks / data.GetBoostMultiplier(start_ticks));
                    // is there enough to build 1 element?
                    if (ticks < finish_ticks)
                    {
                        // no troops built yet...
                        return false;
                    }

                    // Add only one person to inventory
                    bool ok = _Collect_TroopsToInv(n, 1) == 1;
                    if (!ok)
                    {
                        return false;
                    }

                    // Update remain and start ticks
                    start_ticks += finish_ticks;
                    ticks -= finish_ticks;
                }
            }
            else
            {
                // Add all to inventory
                int addedCount = _Collect_TroopsToInv(n, count);
                ticks -= addedCount * finish_ticks;
                if (addedCount != count)
                {
                    return false;
                }
            }

			return true;
        }

        /// <summary>
        /// Moves up to count units of node n into the player's troop inventory and returns how many
        /// actually moved. The amount is limited by remaining troop storage divided by one unit's
        /// storage size: 25 free with size 10 allows 2 units. An invalid type or an already empty
        /// node is dropped from the queue and 0 is returned. A node is removed once it reaches
        /// zero, so the next node becomes the head.
        /// </summary>
        public int _Collect_TroopsToInv(Node n, int count)
        {
            if (count < 0)
            {
                return 0;
            }

            if(!eEntityAssetIdEnums.IsCharacters(n.Id))
            {
                LogError("TrainingShed (" + data.entity.Id + ") Collect_Troops Internal Error: idx out of range id:" + n.Id);
                TroopsList.Remove(n);
                return 0;
            }
            
            if (n.Count <= 0)
            {
                TroopsList.Remove(n);
                return 0;
            }

            // The troop inventory is indexed by offset from the first character id.
            int troopsIdx = (int)n.Id - (int)eEntityAssetIdEnums.CharactersFirst;

            int remainTroopsCap = data.RemainTroopsCapacity();
            if (remainTroopsCap > 0)
            {                            
                CharacterData charData = data.GetGameData().CharacterData;
                CharacterProperties cd = charData.GetProperties(n.Id);
   
                int capLimit = remainTroopsCap / cd.storeCapacity;
                if (capLimit < count)
                {
                    count = capLimit;
                }
            }
            else
            {
                return 0;
            }

            // Only the clamped count is added, and the node keeps the remainder queued.
            data.player.Inventory.Troops[troopsIdx] += count;
            n.Count -= count;

            if (n.Count <= 0)
            {
                TroopsList.Remove(n);
            }

            return count;
        }

        /// <summary>
        /// Collects the one unit whose event fired, and fails when the queue is empty or the unit
        /// does not fit.
        /// </summary>
        public bool _Collect_FirstTroops()
        {
            Node n = GetFirstData();
            if (n == null)
            {
                return false;
            }

            return _Collect_TroopsToInv(n, 1) == 1;
        }


		/// <summary>
		/// Collects all ready troops. 
		/// If there is another troop in the build queue, it will be updated to elapsed time.
		/// </summary>
        public bool Collect(out long ticksRemain, long ticksTrigger, long ticksNow)
        {
            // Unlike the spell version, a trigger in the future returns false. If the head unit
            // can't be collected, nothing else is collected either, but ticksRemain is still set
            // for the caller. Otherwise leftover time is spent in the loop, and the result is true
            // however many more units fit.
            ticksRemain = ticksNow - ticksTrigger;
            if (ticksRemain < 0)
            {
                //  player is trying to cheat time
                return false;
            }

			// Gets the first in queue (being built by now)
            bool ok = _Collect_FirstTroops();
            if (!ok)
            {
                return false;
            }

            for (;;)
            {
                ok = _Collect_ByTime(ref ticksRemain, ticksNow, data);
                if (!ok)
                {
                    break;
                }
            }

            return true;
        }

        public int MaxTroopsCapacity()
        {
            // The building's own character storage limit from its building function data.
            BuildingFunctionData.Data d = data.GetBuildFunData();
            return d.GetStorageCapacity(eItemTypeId.ITY_CHAR);
        }

        /// <summary>
        /// Storage the whole queue would use: for example, 3 units of size 2 plus 1 of size 5 gives
        /// 11. Unknown types are skipped. It doesn't read the building, so it also works on
        /// instances made by Create.
        /// </summary>
        public int CurrentQueueTroopsCapacity(CharacterData charData)
        {
            int totalTroopsCapacity = 0;
            foreach (Node n in TroopsList)
            {
                CharacterProperties cd = charData.GetProperties(n.Id);
                if (cd == null)
                {
                    continue;
                }
                totalTroopsCapacity += (cd.storeCapacity * n.Count);
            }

            return totalTroopsCapacity;
        }

        public int GetFirstTroopCapacity(CharacterData charData)
        {
            // Returns 0 for an empty queue instead of looking up properties.
            Node n = GetFirstData();
            if (n == null)
            {
                return 0;
            }

            CharacterProperties cd = charData.GetProperties(n.Id);
            return cd.storeCapacity;
        }

        // Model Data

        /// <summary>
        /// Utility function to add/remove queued requests. 
        /// </summary>
        public bool Add(out bool isChangeEvent, eEntityAssetId id, int count)
        {
            // count is signed: positive values queue units and negative values cancel them. The
            // cost is the per-unit pay amount at the troop's research level. Adding deducts cost ×
            // count. Cancelling gives back the truncated return percentage of the cost for each
            // cancelled unit: with a cost of 100 at 50 percent, cancelling 2 gives (-50) × (-2) =
            // +100. isChangeEvent becomes true when a unit is added to an empty queue or the head
            // node is fully removed, telling the caller to reschedule.
            isChangeEvent = false;
            if (count == 0)
            {
                return false;
            }

            if (!eEntityAssetIdEnums.IsCharacters(id))
            {
                return false;
            }

			if (count > 0)
            {
                CharacterProperties chProp = data.GetGameData().CharacterData.GetProperties(id);
                if (chProp == null)
                {
                    return false;
                }

                int maxCap = MaxTroopsCapacity();
                // For example, with a maximum of 20, 14 already queued and size 3, a request for 2
                // gives 14 + 6 = 20, which is allowed, while 3 would be refused.
                int currQCap = CurrentQueueTroopsCapacity(data.GetGameData().CharacterData);
                // The check adds the storeCapacity of every requested unit to what is already
                // queued against the building's character storage.
                if (currQCap + chProp.storeCapacity * count > maxCap)
                {
                    data.LogInfo("currQCap " + currQCap + " cd.storeCapacity " + chProp.storeCapacity + " maxCap" + maxCap);
                    return false;
                }
            }
			else // removing
			{
                Node r = TroopsList.Find(e => e.Id == id);
                if (r == null)
                {
                    // cannot remove non existant item
                    return false;
                }

                // Cancelling more than is queued for the type is refused.
                if (r.Count < -count)
                {
                    // cannot remove more than what is left
                    return false;
                }
			}
			
            PlayerDto player = data.player;            
            // Research level decides the cost. Level 0 is treated as level 1, so a troop without
            // research can still be priced.
            int troopsLv = player.Inventory.ResearchState.TroopsLevel[(int)id - (int)eEntityAssetIdEnums.CharactersFirst];
            if (troopsLv == 0)
            {
                data.LogInfo("Todo: troopsLv == 0 remove this hack when researching building was done");
                troopsLv = 1;
            }
            
			CharacterRequireProperties buildProp = data.GetCharRequireProperties(id, troopsLv);            
            if (buildProp == null)
            {
                data.LogError("Cannot GetRequireProperties for id " + id + " lv: " + troopsLv);
                return false;
            }

            int payAmt;
            if (count < 0)
            {
                payAmt = (int)(-buildProp.payAmt * (GameDefinitions.DEF_BUILD_TRAIN_CANCEL_RETURN_PERCENT / 100.0f));
            }
            else
            {
                payAmt = -buildProp.payAmt;
            }

			// Note: always allow removing...
            bool ok = data.InventoryAdd(buildProp.payType, payAmt * count, Player.Instance.UserState.InventoryMax, "TrainingShedParamData_Add", true);
            if (!ok)
            {
                data.LogInfo("Not enoigh resource to build troops");
                return false;
            }

            // An existing node of the same type is merged. Cancelling down to zero removes it, and
            // only removing the head requires a new event.
            Node n = TroopsList.Find(e => e.Id == id);
            if (n != null)
            {
                n.Count += count;
                if (n.Count <= 0)
                {
                    // removing causing a 0 for the stack?
                    if (n == TroopsList[0])
                    {
                        isChangeEvent = true;
                    }
					
                    TroopsList.Remove(n);
                }
            }
            else
            {
                // adding?
                if (count <= 0)
                {
                    LogError("Training Shed: Cannot remove " + id + " count " + count);
                    return false;
                }
				
                // adding a new element to build
                if (TroopsList.Count == 0)
                {
                    // is a new one?
                    isChangeEvent = true;
                }

                n = new Node();
                n.Id = id;
                n.Count = count;

                TroopsList.Add(n);
            }          

            return true;
        }



        /// <summary>
        /// Schedules completion of the head unit after checking shared army storage. Free space is
        /// all army storage minus troops in the inventory minus one head unit for each other shed
        /// that is producing. For example, 50 - 40 - 6 leaves 4, and a unit of size 5 cannot start,
        /// so the state becomes ErrorIdleFull with no event. An empty queue gives Idle and no
        /// event.
        /// </summary>
        public void StartProcuceTroops(long ticksNow, long ticksRemain)
        {
            data.InvalidateEvent();
            
            Node n = GetFirstData();
            if (n == null)
            {
                data.entity.State = WorldEntityState.Idle;

                return;
            }

            // Check enough places in common army storage 
            CharacterProperties cd = data.GetGameData().CharacterData.GetProperties(n.Id);
            if (cd == null)
            {
                return;
            }

            int allArmyStoreCap = data.GetAllArmyFortCapacity();
            int othersTroopsCap = OthersProducingTroopsCapacity();
            int currTroopsCap = data.GetInventoryTroopsCapacity();

            int capLeft = allArmyStoreCap - currTroopsCap - othersTroopsCap;
            if (capLeft < cd.storeCapacity)
            {
                data.entity.State = WorldEntityState.ErrorIdleFull;

                return;
            }

			// The boost multiplier is sampled at ticksNow - ticksRemain, the moment this unit
			// effectively started.
			int finishTimeSec = GetBuildTimeSec(n.Id, data);

            // Compensates boost, The current time passed 'affects' the result. We want to take that into account when changing the event
            long finishTicksCount = (long)(TimeSpan.FromSeconds(finishTimeSec).Ticks / data.GetBoostMultiplier(ticksNow - ticksRemain) );

            // In case the ticksRemaining are greater than current build time
            long remainTicksCount = finishTicksCount - ticksRemain;
            // If the carried-over ticks already cover the boosted build time, the event triggers
            // immediately.
            if (remainTicksCount < 0)
            {
                remainTicksCount = 0;
            }

			// Updates event with new time
			// Note: The update functions automatically updates the capCurrent and capMax
            data.AddEvent(ticksNow + remainTicksCount, ticksNow);
            data.entity.State = WorldEntityState.InProgress;
        }

        public void Save()
        {
            // Serializes the object, including TroopsList and UpgradeSaveTicks, replacing any
            // stored JSON.
            data.entity.Param[name] = JsonFx.Json.JsonWriter.Serialize(this);
            Notifier.Refresh();
        }

        /// <summary>
        /// Counts one head unit from each other training shed that is InProgress, since only the
        /// head uses shared storage while in production. Each shed's queue is read from its saved
        /// JSON through Create.
        /// </summary>
        public int OthersProducingTroopsCapacity()
        {
            int sum = 0;

            foreach (WorldEntityDto wed in data.world.Entities)
            {
                if (wed.Id == data.entity.Id)
                {
                    continue;
                }

                if (wed.AssetId != TrainingShedAssetId)
                {
                    continue;
                }

                if (wed.State != WorldEntityState.InProgress)
                {
                    continue;
                }

                TrainingShedParamData p = TrainingShedParamData.Create(wed);
                if (p.TroopsList.Count == 0)
                {
                    continue;
                }

                CharacterProperties cd = data.GetGameData().CharacterData.GetProperties(p.TroopsList[0].Id);
                if (cd == null)
                {
                    continue;
                }

                sum += cd.storeCapacity;
            }

            return sum;
        }

        /// <summary>
        /// Like OthersProducingTroopsCapacity, but it adds whole queues and also counts sheds
        /// waiting in ErrorIdleFull.
        /// </summary>
        public int OthersQueueTroopsCapacity()
        {
            int sum = 0;

            foreach (WorldEntityDto wed in data.world.Entities)
            {
                if (wed.Id == data.entity.Id)
                {
                    continue;
                }

                if (wed.AssetId != TrainingShedAssetId)
                {
                    continue;
                }

                if (wed.State != WorldEntityState.InProgress && wed.State != WorldEntityState.ErrorIdleFull)
                {
                    continue;
                }

                TrainingShedParamData p = TrainingShedParamData.Create(wed);
                if (p.TroopsList.Count == 0)
                {
                    continue;
                }

                sum += p.CurrentQueueTroopsCapacity(data.GetGameData().CharacterData);
            }

            return sum;
        }

        public float GetFirstTroopTrainingLeftTime(long ticksNow)
        {
            // Returns 0 when no event exists, otherwise the seconds until the trigger clamped at
            // zero.
            EventDto armyEvent = data.FindEvent();
            if (armyEvent == null)
            {
                return 0;
            }

            float remainSecs = (armyEvent.TicksTrigger - ticksNow) / 1e7f; // convert ticks to secs
            if (remainSecs <= 0.0f)
            {
                remainSecs = 0.0f;
            }

            return remainSecs;
        }

        /// <summary>
        /// Same estimate as the spell version. It assumes the head ran fully boosted, so its start
        /// lies the boosted build time before the trigger. It returns the configured multiplier if
        /// a boost started in that window, otherwise the multiplier in force at that start.
        /// </summary>
        public float GetFirstTroopBoostMultiplier()
        {
            BuildingFunctionData.Data buildingFunction = data.GetBuildFunData();
            if (buildingFunction == null || buildingFunction.boostMultiplier == 0 || buildingFunction.boostCrystalsAmt == 0)
            {
                return 1.0f;
            }

            EventDto armyEvent = data.FindEvent();
            Node first = GetFirstData();
            if (armyEvent != null && first != null)
            {   
                float troopTime = GetBuildTimeSec(first.Id, data);
                float spellTime = troopTime / buildingFunction.boostMultiplier;

                long starTicks = armyEvent.TicksTrigger - TimeSpan.FromSeconds(spellTime).Ticks;

                // Need one more check, if the boost is covering the total time
                if (data.IsBoostStartBetween(starTicks, armyEvent.TicksTrigger))
                {
                    return buildingFunction.boostMultiplier;
                }

                return data.GetBoostMultiplier(starTicks);
            }

            return 1.0f;
        }

        public float GetQueueTroopsTrainingLeftTime(long ticksNow, bool using_original_time = false)
        {
            // Uses the same summing as the spell queue. The head comes from the event, each other
            // unit adds its build time, and the original-time mode scales the head back by its
            // boost multiplier.
            float firstTroopTrainingLeftTime = GetFirstTroopTrainingLeftTime(ticksNow);
            float totalTime = firstTroopTrainingLeftTime;
            long tempTicksNow = ticksNow + TimeSpan.FromSeconds((float)totalTime).Ticks;
            for (int i = 0; i < TroopsList.Count; i++)
            {
                Node node = TroopsList[i];
                for (int j = 0; j < node.Count; j++)
                {
                    if (i == 0 && j == 0)
                    {
                        continue;
                    }

                    float mul = 1.0f;
                    if (using_original_time == false)
                    {
                        mul = data.GetBoostMultiplier(tempTicksNow);
                    }

                    float timeSecs = (float)GetBuildTimeSec(node.Id, data) / mul;
                    totalTime += timeSecs;
                    tempTicksNow += TimeSpan.FromSeconds((float)timeSecs).Ticks;
                } // end for j
            } // end for i

            if (using_original_time)
            {
                totalTime += firstTroopTrainingLeftTime * (GetFirstTroopBoostMultiplier() - 1.0f);
            }

            return totalTime;
        }

        public int GetTotalCrystalCost(long ticksNow)
        {
            // Prices the unboosted remaining time; no building-specific cost multiplier is applied
            // here.
            float remainTimeSecs = GetQueueTroopsTrainingLeftTime(ticksNow, true);
            return CrystalHelper.CalculateSpeedupCost(0, TimeSpan.FromSeconds(remainTimeSecs).Ticks);
        }

        /// <summary>
        /// Event triggered when a event is finished
        /// </summary>
        public void OnEvent(long ticksTrigger, long ticksNow)
        {
            // Collects, reschedules from the leftover ticks, drops expired boosts and saves. The
            // result of Collect is not checked, so rescheduling runs even when nothing was
            // collected.
            long remainTicks = 0;

            // Collects one Troop or more (if TickBuild is smaller than the staring time)
            Collect(out remainTicks, ticksTrigger, ticksNow);

            // Start produce another Troop           
            StartProcuceTroops(ticksNow, remainTicks);

            // Removes Boost passed their times
            data.OnBoostRemoved(ticksNow);

            Save();
        }

        /// <summary>
        /// Build the military unit: may generate a event
        /// </summary>
        public bool OnBuildTroops(long ticksNow, eEntityAssetId troopsId, int count)
        {
            // Queues or cancels units, and starts a new event with zero elapsed ticks only when
            // Add reports that the head changed. The state is saved only on success.
            bool isStartEvent;
            bool ok = Add(out isStartEvent, troopsId, count);
            if (!ok)
            {
                return false;
            }

            // New Event?
            if (isStartEvent)
            {
                StartProcuceTroops(ticksNow, 0);
            }

            Save();
            return true;
        }

        /// <summary>
        /// Ignores time and drains the queue head by head, moving each node's full count into the
        /// inventory. If storage cuts a node short, the partial progress is saved and false is
        /// returned. A node that returns 0 because it was already empty still counts as complete,
        /// so the loop moves on to the next node.
        /// </summary>
        public bool OnBuildAll()
        {
            for (; ; )
            {
                Node n = GetFirstData();
                if (n == null)
                {
                    Save();
                    break;
                }

                int buildCount = n.Count;
                int collectCount = _Collect_TroopsToInv(n, buildCount);
                bool ok = collectCount == buildCount;
                if (!ok)
                {
                    data.LogError("Collect_Add: Collect_Troops return error ");
                    Save();
                    return false;
                }
            } // end for each

            data.entity.State = WorldEntityState.Idle;
            Save();
            return true;
        }

        public long GetRemainingTicks(long ticksNow)
        {
            // Returns elapsed ticks of the head unit: its unboosted build time minus the ticks
            // left to the trigger. For example, a 60 s build that triggers in 20 s gives 40 s. It
            // returns -1 when there is no head or no event.
            Node n = GetFirstData();
            if (n == null)
            {
                return -1;
            }

            EventDto armyEvent = data.FindEvent();
            if (armyEvent == null)
            {
                return -1;
            }

            int troopTime = GetBuildTimeSec(n.Id, data);
            long troopTicks = TimeSpan.FromSeconds(troopTime).Ticks;
            long finishTicksToGo = armyEvent.TicksTrigger - ticksNow;

            return troopTicks - finishTicksToGo;
        }

        public long GetCurrentTrainingTimeStarted()
        {
            // Start time recorded on the current event, or 0 when none is scheduled.
            EventDto eventDto = data.FindEvent();
            if (eventDto == null)
            {
                return 0;
            }

            return eventDto.TicksStarted;
        }

        /// <summary>
        /// Saves the head unit's elapsed ticks, computed as in GetRemainingTicks, into
        /// UpgradeSaveTicks, or 0 when nothing is training. It doesn't call Save itself.
        /// </summary>
        public void OnStartUpgrade(long ticksNow)
        {
            UpgradeSaveTicks = 0;

            Node n = GetFirstData();
            if (n == null)
            {
                return;
            }

            EventDto armyEvent = data.FindEvent();
            if (armyEvent == null)
            {
                return;
            }

            int troopTime = GetBuildTimeSec(n.Id, data);
            long troopTicks = TimeSpan.FromSeconds(troopTime).Ticks;
            long finishTicksToGo = armyEvent.TicksTrigger - ticksNow;
            UpgradeSaveTicks = troopTicks - finishTicksToGo;
        }
    }
}
