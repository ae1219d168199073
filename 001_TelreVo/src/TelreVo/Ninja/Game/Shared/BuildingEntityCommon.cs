/*
 * Drives the lifecycle of one building entity in a player's world: building and upgrading,
 * production and collection, boosts, selling, ammo and alternate mode. Game tables come from the
 * subclass through GetGameData, while world, entity, player and transaction are public fields the
 * caller fills before use. A build or upgrade sets the entity Busy and schedules an event; when it
 * fires, OnEvent raises the level and StartProduce sets Active and schedules the moment storage
 * becomes full. Produced amounts are derived in ProduceAmount from how far that event is from now,
 * and Idle marks a full store. Boost windows live as tick strings in entity.Param, and the
 * collect, steal and produce paths call OnBoostRemoved first to unwind an expired boost.
 */
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using Store.Model;

namespace TelreVo.Ninja.Game.Shared
{
    /// <summary>
    /// The transaction field is read only by OnBuild; every other method relies on world, entity
    /// and player being set before it is called.
    /// </summary>
    public abstract class BuildingEntityCommon
    {
        /// <summary>
        /// Param values under these keys hold tick counts as decimal strings; GetBoostMultiplier
        /// and OnBoostRemoved treat a boost as present only when both keys exist.
        /// </summary>
        public const string boostStartKey = "BoostStart";
        public const string boostEndKey = "BoostEnd";
        /// <summary>
        /// Holds the amount produced before an upgrade started, written by OnStartUpgrade and
        /// consumed once by StartProduce to shorten the first production cycle after the upgrade.
        /// </summary>
        public const string resourceBeforeUpgradeKey = "ResourceBeforeUpgrade";
        
        public WorldDto world;
        public WorldEntityDto entity;
        public PlayerDto player;
        public TransactionData transaction;

        /// <summary>
        /// Supplies the building, function, spell, character and hero tables that every lookup here
        /// goes through; it is called again on each lookup rather than cached.
        /// </summary>
        public abstract GameDataCommon GetGameData();

        public bool CanUpgrade()
        {
            // Cannot upgrade in build busy state
            if (entity.State == WorldEntityState.Busy)
            {
                return false;
            }

            BuildingProperties buildProp = GetBuildingProp();
            if (buildProp == null)
            {
                return false;
            }

            // A level equal to the max is already final; the next-level lookup below can still
            // fail for a level under the max, and that also blocks the upgrade.
            if (entity.Level >= buildProp.GetMaxLevel())
            {
                return false;
            }

            BuildingLevelProperties nextLvlProp = GetBuildingLevelProp(entity.Level + 1);
            if (nextLvlProp == null)
            {
                return false;
            }

            return true;
        }

        public bool CanSell()
        {
            if (entity.State == WorldEntityState.Busy)
            {
                return false;
            }
            BuildingProperties buildProp = GetBuildingProp();
            // A SellPercent of zero or less marks the building as unsellable.
            return buildProp.SellPercent > 0;
        }

        public bool OnSell()
        {
            // The refund is taken from level 1 data whatever the current level, so a level 5
            // building sells back a share of its level 1 cost.
            BuildingLevelProperties nextLvlProp = GetBuildingLevelProp(1);
            BuildingProperties prop = GetBuildingProp();
            // Example: PayAmt 1000 and SellPercent 0.35 give 350; any fraction is dropped by
            // Floor.
            int amount = (int)System.Math.Floor(nextLvlProp.PayAmt * prop.SellPercent);
            DecorationHelper.UpdateInfluence(world, GetGameData());
            
            // Passes true for the drop-overflow flag, whereas OnBuild passes false when deducting;
            // removing the entity from the world is not done in this method.
            return InventoryHelper.Add(player.Id, player.Inventory, GetInventoryMax(), nextLvlProp.PayType, amount, "BuildingEntityCommon_OnSell_" + entity.AssetId, true, string.Empty, string.Empty);            
        }

        public bool CanBoost()
        {
            if (entity.State == WorldEntityState.Busy)
            {
                return false;
            }
            // A missing function data row gives a cost of 0 through GetBoostCost, which also
            // blocks boosting.
            return GetBoostCost() > 0;
        }

        public long GetBoostRemainTicks(long ticksNow)
        {
            if (!entity.Param.ContainsKey(boostEndKey))
            {
                return 0;
            }
            // The stored value is parsed on each call; a non-numeric value makes long.Parse throw.
            long timeLeft = (long.Parse(entity.Param[boostEndKey]) - ticksNow);
            // Once the end tick has passed the result is clamped to 0 rather than going negative.
            return (timeLeft >=0) ? timeLeft : 0;
        }

        public bool IsBoostStartBetween(long startTicks, long endTicks)
        {
            if (!entity.Param.ContainsKey(boostStartKey))
            {
                return false;
            }
            
            long st = long.Parse(entity.Param[boostStartKey]);
            // The window is half-open: a start exactly on startTicks counts, one exactly on
            // endTicks does not.
            return (st >= startTicks) && (st < endTicks);            
        }

        public bool IsBoostEndBetween(long startTicks, long endTicks)
        {
            if (!entity.Param.ContainsKey(boostEndKey))
            {
                return false;
            }

            long et = long.Parse(entity.Param[boostEndKey]);
            // Same half-open test as IsBoostStartBetween, applied to the stored end tick.
            return (et >= startTicks) && (et < endTicks);
        }

        public int GetBoostCost()
        {
            BuildingFunctionData.Data buildFunData = GetBuildFunData();
            if (buildFunData == null)
            {
                return 0;
            }
            return buildFunData.boostCrystalsAmt;
        }

        public bool OnBoostApplied(long ticksNow)
        {
            if (entity.State == WorldEntityState.Busy)
            {
                return false;
            }

            // Clears a boost whose end has already passed, so its effect on the event is unwound
            // first; a boost still running is left in place and its start and end keys are
            // overwritten further down.
            OnBoostRemoved(ticksNow);
            
            BuildingFunctionData.Data buildFunData = GetBuildFunData();
            // A zero crystal price is treated as not boostable, matching CanBoost.
            if (buildFunData == null || buildFunData.boostCrystalsAmt == 0)
            {
                return false;
            }                        

            // Only a running production event is shortened; in any other state only the boost
            // window is recorded.
            if (entity.State == WorldEntityState.Active)
            {              
                EventDto e = FindEvent();
                if (e == null)
                {
                    LogError("Cannot get event ID " + entity.Id + " AssetId " + entity.AssetId);
                    return false;
                }
                // Divides the time left on the event by the multiplier: with 600 s remaining and a
                // multiplier of 2 the event moves to 300 s from now. An event already overdue
                // gives a negative value and is refused.
                long replacementEventTicks = (long)((e.TicksTrigger - ticksNow) / buildFunData.boostMultiplier);
                if (replacementEventTicks < 0)
                {
                    LogError("Cannot apply boost to current event " + entity.Id + "AssetId " + entity.AssetId);
                    return false;
                }
                ReplaceEvent(ticksNow + replacementEventTicks, ticksNow);
               
            }
            // update boost multiplier
            if (!entity.Param.ContainsKey(boostStartKey))
            {
                // Start and end are stored as tick strings; the ContainsKey branches avoid calling
                // Add on a key that already exists.
                entity.Param.Add(boostStartKey, ticksNow.ToString());
            }
            else
            {
                entity.Param[boostStartKey] = ticksNow.ToString();
            }
            // The end tick is the start plus boostTotalSec converted to ticks, e.g. 3600 s adds
            // 36,000,000,000 ticks.
            long ticksEnd = ticksNow + TimeSpan.FromSeconds(buildFunData.boostTotalSec).Ticks;
            if (!entity.Param.ContainsKey(boostEndKey))
            {
                entity.Param.Add(boostEndKey, ticksEnd.ToString());
            }
            else
            {
                entity.Param[boostEndKey] = ticksEnd.ToString();
            }

            // Notifier.Refresh runs after every successful boost change, here and in
            // OnBoostRemoved.
            Notifier.Refresh();
            return true;
        }

        public bool OnBoostRemoved(long ticksNow)
        {
            // Returns false and leaves everything untouched when either boost key is missing.
            if (!entity.Param.ContainsKey(boostStartKey) || !entity.Param.ContainsKey(boostEndKey))
            {
                return false;
            }

            long boostEndTicks = long.Parse(entity.Param[boostEndKey]);
            // True only once ticksNow is strictly past the end tick; at the exact end tick the
            // boost still counts as running, as in GetBoostMultiplier.
            bool boosted = (ticksNow > boostEndTicks);
            
            if (!boosted)
            {
                return false;
            }

            BuildingFunctionData.Data buildFunData = GetBuildFunData();
                        
            // Only production buildings have their event rescaled; for others the keys are simply
            // removed.
            if (buildFunData.produceType != eItemTypeId.NULL)
            {
                if (entity.State == WorldEntityState.Active)
                { 
                    EventDto e = FindEvent();
                    if (e == null)
                    {
                        LogError("Cannot get event ID " + entity.Id + " AssetId " + entity.AssetId);
                        return false;
                    }
                    // The part of the event scheduled after the boost ended was computed at
                    // boosted speed, so it is stretched back by the multiplier: an event 100 s
                    // past the boost end with multiplier 2 moves to 200 s past it.
                    long changedEventTicks = (long)((e.TicksTrigger - boostEndTicks) * buildFunData.boostMultiplier);
                    // An event that fell due before the boost ended needs no change.
                    if (e.TicksTrigger >= boostEndTicks)
                    {
                        long replacementEventTicks = boostEndTicks + changedEventTicks;
                        // If the stretched time is already past, production has finished: the
                        // building goes Idle, meaning storage is full, and its event is dropped.
                        if (replacementEventTicks <= ticksNow)
                        {
                            entity.State = WorldEntityState.Idle;
                            InvalidateEvent();
                        }
                        else
                        {
                            ReplaceEvent(replacementEventTicks, ticksNow);
                        }
                    } 
                }
            }
            
            // The keys are removed on every path that gets here, including non-producing buildings
            // and states other than Active.
            entity.Param.Remove(boostStartKey);
            entity.Param.Remove(boostEndKey);
            
            Notifier.Refresh();
            return true;
        }

        /// <returns>int value, -1 not a production building, otherwise the amount produced so far</returns>
        public int ProduceAmount(long ticksNow)
        {
            // The amount is not kept as a counter; it is derived from how far the entity's event
            // is from firing, since that event is due when storage is full.
            BuildingFunctionData.Data buildFunData = GetBuildFunData();
            if (buildFunData == null)
            {
                return -1;
            }

            if (buildFunData.produceType == eItemTypeId.NULL)
            {
                return -1;
            }

            int producedAmt = 0;

            // Idle is the state set once the production event has fired, so storage is full.
            if (entity.State == WorldEntityState.Idle)
            {
                // full
                producedAmt = buildFunData.produceAmtMax;
            }
            else if (entity.State == WorldEntityState.Active)
            {                
                EventDto e = FindEvent();
                if (e == null)
                {
                    LogError("Cannot get event ID " + entity.Id + " AssetId " + entity.AssetId);
                    // A missing event is reported as 0, the same value as an empty store.
                    return 0;
                }
                long overallTicksTarget = e.TicksTrigger;
                if (entity.Param.ContainsKey(boostEndKey))
                {
                    long boostOnTicksTarget = long.Parse(entity.Param[boostEndKey]);
                    // If a boost ended before now but the event was scheduled after it, the stored
                    // trigger still reflects boosted speed; it is stretched as in OnBoostRemoved,
                    // without changing the stored event.
                    if (ticksNow > boostOnTicksTarget && e.TicksTrigger > boostOnTicksTarget)
                    {
                        overallTicksTarget = (long)((e.TicksTrigger - boostOnTicksTarget) * buildFunData.boostMultiplier) + boostOnTicksTarget;
                    }
                }
                // Ticks to seconds at 10,000,000 ticks per second.
                float remainPeriod = (overallTicksTarget - ticksNow) / 10000000f;
                // What is still to be produced before full is subtracted from the max: max 1000, 2
                // per second, multiplier 1 and 150 s left give 1000 - 300 = 700. Ceiling rounds
                // the remainder up, so the amount rounds down.
                producedAmt = buildFunData.produceAmtMax -
                    (int)System.Math.Ceiling(buildFunData.producePerSec() * GetBoostMultiplier(ticksNow) * remainPeriod);
                
                // Reached when the target is already behind now, giving negative remaining time;
                // the value is clamped to the max.
                if (producedAmt > buildFunData.produceAmtMax)
                {
                    LogError("World " + world.Id + "produce more than max, enitiy id " + entity.Id);
                    producedAmt = System.Math.Min(producedAmt, buildFunData.produceAmtMax);      
                }

                // When remaining time times the rate exceeds the max, the subtraction goes
                // negative and is clamped to 0.
                if (producedAmt < 0)
                {
                    LogWarning("World " + world.Id + "produce less than zero, entity id " + entity.Id);
                    producedAmt = 0;
                }
            }
            // States other than Idle and Active, such as Normal or Busy, fall through with 0.
            return producedAmt;
        }

        public bool IsProduceBuilding()
        {
            // Missing function data counts as not producing, through ProduceType.
            if (ProduceType() == eItemTypeId.NULL)
            {
                return false;
            }

            return true;
        }

        public eItemTypeId ProduceType()
        {
            BuildingFunctionData.Data buildFunData = GetBuildFunData();
            if (buildFunData == null)
            {
                return eItemTypeId.NULL;
            }
            return buildFunData.produceType;
        }

        public bool IsCanCollect(long ticksNow, out float amount, BuildingFunctionData.Data funcData = null)
        {
            // A caller may pass function data it already has; ProduceAmount below still looks up
            // its own.
            BuildingFunctionData.Data buildFunData = funcData != null ? funcData : GetBuildFunData();
            amount = 0;
            if (buildFunData == null)
            {
                return false;
            }

            if (buildFunData.produceType == eItemTypeId.NULL)
            {
                return false;
            }

            // An Idle building is collectable, but amount stays 0 here rather than the max.
            if (entity.State == WorldEntityState.Idle)
            {
                return true;
            }
            
            if (entity.State != WorldEntityState.Active)
            {
                return false;
            }

            int producedAmt = ProduceAmount(ticksNow);
            amount = producedAmt;
            // The threshold is strict: an amount equal to produceIconAmt is not collectable.
            if (producedAmt > buildFunData.produceIconAmt)
            {
                return true;
                
            }            
            return false;          
        }

        public bool StealProduct(long ticksNow, float percentAmount)
        {
            BuildingFunctionData.Data buildFunData = GetBuildFunData();
            InventoryDto inv = player.Inventory;


            if (buildFunData == null)
            {
                return false;
            }

            if (inv == null)
            {
                return false;
            }

            if (buildFunData.produceType == eItemTypeId.NULL)
            {
                return false;
            }

            // A percentage of zero takes nothing and leaves the timer alone.
            if (percentAmount == 0)
            {
                return false;
            }

            // Expired boosts are unwound first so ProduceAmount and GetBoostMultiplier below see
            // the unboosted schedule.
            OnBoostRemoved(ticksNow);
            int producedAmt = ProduceAmount(ticksNow);
            // take amount being stolen
            int remainAmt = (int)((1f - percentAmount) * producedAmt);

            //reset production state
            entity.State = WorldEntityState.Active;
            // The product left behind is (1 - percentAmount) of what was produced, truncated, and
            // the timer restarts as if that much were stored: 400 produced with 0.25 taken leaves
            // 300; with max 1000 and 2 per second at multiplier 1 the event is set 350 s out. No
            // inventory is credited here.
            int remainProdSec =
                (int)((buildFunData.produceAmtMax - remainAmt) / (buildFunData.producePerSec() * GetBoostMultiplier(ticksNow)));
            // Moving the event is the only record of the theft, since stored product is read back
            // from the event time.
            bool replaced = WorldDtoHelper.ReplaceEvent(world, ticksNow, remainProdSec, entity.Id);
            return replaced;
        }

        public bool CollectProduct(long ticksNow)
        {
            // Looks up function data for the current level and delegates to the overload below.
            BuildingFunctionData.Data buildFunData = GetBuildFunData();
            return CollectProduct(ticksNow, buildFunData);
        }

        public bool CollectProduct(long ticksNow, BuildingFunctionData.Data buildFunData)
        {
            InventoryDto inv = player.Inventory;
            if (buildFunData == null)
            {
                return false;
            }

            if (inv == null)
            {
                return false;
            }

            if (buildFunData.produceType == eItemTypeId.NULL)
            {
                return false;
            }

            // Expired boosts are unwound before reading the amount so time after the boost ended
            // counts at normal speed.
            OnBoostRemoved(ticksNow);
            int producedAmt = ProduceAmount(ticksNow);

            //reset production state
            entity.State = WorldEntityState.Active;
            // Default when everything fits: a full cycle, shortened by any boost still running.
            int remainProdSec = (int)(buildFunData.ProduceMaxAmtTimeInSec() / GetBoostMultiplier(ticksNow));

            InventoryMax invMax = GetInventoryMax();
            
            // apply player influence on amount with decoration score in effect
            float effect = DecorationHelper.GetCollectInfluenceMultiplier(entity, GetGameData(), player.RatingReadOnly);
            // The decoration multiplier scales only the credited amount; e.g. 500 produced with
            // effect 1.2 credits 600. Overflow below is divided by it again to get back to raw
            // production units.
            producedAmt = (int)(producedAmt * effect);

            // produce product 
            switch (buildFunData.produceType)
            {
                case eItemTypeId.ITY_GOLD_DUST:
                    // Strictly below the cap the whole amount is credited and the full-cycle timer
                    // stands; reaching the cap exactly takes the else branch with zero overflow,
                    // which gives the same timer.
                    if (producedAmt + inv.GoldDust < invMax.GoldDustMax)
                    {
                        inv.GoldDust += producedAmt;
                    }
                    else
                    {                        
                        // What does not fit stays in the building: overflow is turned back into
                        // raw units and the next event is set as if that much were stored.
                        // Example: max 1000, 500 produced, effect 1, stock 900, cap 1200 give
                        // overflow 200, remainAmt 800, and at 2 per second 400 s; stock becomes
                        // 1200.
                        int remainAmt = buildFunData.produceAmtMax - (int)((producedAmt + inv.GoldDust - invMax.GoldDustMax) / effect);                        
                        remainProdSec = (int)(remainAmt / (buildFunData.producePerSec() * GetBoostMultiplier(ticksNow)));
                        inv.GoldDust = invMax.GoldDustMax;
                    }
                    // The handler, when set, gets the new stock and its cap after either branch.
                    if (InventoryHelper.OnInventoryResourceChange != null)
                    {
                        InventoryHelper.OnInventoryResourceChange(buildFunData.produceType, inv.GoldDust, invMax.GoldDustMax);
                    }
                    break;
                // Essence and rainbow essence follow the same credit-and-overflow rule as gold
                // dust, each against its own cap.
                case eItemTypeId.ITY_ESSENCE:
                    if (producedAmt + inv.Essence < invMax.EssenceMax)
                    {
                        inv.Essence += producedAmt;
                    }
                    else
                    {
                        int remainAmt = buildFunData.produceAmtMax - (int)((producedAmt + inv.Essence - invMax.EssenceMax) / effect);
                        remainProdSec = (int)(remainAmt / (buildFunData.producePerSec() * GetBoostMultiplier(ticksNow)));
                        inv.Essence = invMax.EssenceMax;
                    }
                    if (InventoryHelper.OnInventoryResourceChange != null)
                    {
                        InventoryHelper.OnInventoryResourceChange(buildFunData.produceType, inv.Essence, invMax.EssenceMax);
                    }
                    break;
                case eItemTypeId.ITY_RAINBOWESSENCE:
                    if (producedAmt + inv.RainbowEssence < invMax.RainbowEssenceMax)
                    {
                        inv.RainbowEssence += producedAmt;
                    }
                    else
                    {
                        int remainAmt = buildFunData.produceAmtMax - (int)((producedAmt + inv.RainbowEssence - invMax.RainbowEssenceMax) / effect);
                        remainProdSec = (int)(remainAmt / (buildFunData.producePerSec() * GetBoostMultiplier(ticksNow)));
                        inv.RainbowEssence = invMax.RainbowEssenceMax;
                    }
                    if (InventoryHelper.OnInventoryResourceChange != null)
                    {
                        InventoryHelper.OnInventoryResourceChange(buildFunData.produceType, inv.RainbowEssence, invMax.RainbowEssenceMax);
                    }
                    break;
                // Other produce types credit nothing, but the production timer is still restarted
                // below.
                default:
                    break;
            }
            
            // Restarts the event from now with the chosen seconds; its result is the method's
            // result even though the inventory has already changed.
            return WorldDtoHelper.ReplaceEvent(world, ticksNow, remainProdSec, entity.Id);
        }

        public bool StartProduce(long ticksTrigger, long ticksNow)
        {
            BuildingFunctionData.Data buildFunData = GetBuildFunData();
            if (buildFunData == null)
            {
                return false;
            }

            if (buildFunData.produceType == eItemTypeId.NULL)
            {
                return false;
            }
            // Active is set before OnBoostRemoved, which only rescales the event of an Active
            // building.
            entity.State = WorldEntityState.Active;

            // Boost expiry is judged at ticksTrigger, the moment production starts, not at
            // ticksNow.
            OnBoostRemoved(ticksTrigger);

            int resourceBeforeUpgrade = 0;
            if (entity.Param.ContainsKey(resourceBeforeUpgradeKey))
            {
                // The saved amount is removed as it is read, so it shortens only this first cycle.
                resourceBeforeUpgrade = int.Parse(entity.Param[resourceBeforeUpgradeKey]);
                entity.Param.Remove(resourceBeforeUpgradeKey);
            }

            // schedule event
            float remainProdSec = ((buildFunData.produceAmtMax - resourceBeforeUpgrade) / buildFunData.producePerSec());
            // Time to fill what remains, shortened by a boost running at ticksTrigger: max 1000,
            // 400 saved and 2 per second give 300 s, or 150 s at multiplier 2.
            int boostEffectiveSec = (int)(remainProdSec / GetBoostMultiplier(ticksTrigger));
            // Scheduled from ticksTrigger, so time between the trigger and now already counts as
            // production.
            bool replaced = WorldDtoHelper.ReplaceEvent(world, ticksTrigger, boostEffectiveSec, entity.Id);
            if (!replaced)
            {
                return false;
            }
            EventDto e = FindEvent();
            // If the new event is already due, such as after a long gap since the trigger, it is
            // fired at once through OnEvent; a second pass covers an event OnEvent may have
            // rescheduled when unwinding an expired boost. At most two passes are made.
            if (e != null && e.TicksTrigger <= ticksNow)
            {
                InvalidateEvent();
                OnEvent(ticksNow, e.TicksTrigger);
                e = FindEvent();
                if (e != null && e.TicksTrigger <= ticksNow)
                {
                    InvalidateEvent();
                    OnEvent(ticksNow, e.TicksTrigger);
                }
            }
            // Returns true even if the catch-up OnEvent calls fail.
            return true;
        }

        /// <summary>
        /// Handles the entity's event firing at ticksTrigger, processed at ticksNow: Busy means a
        /// build or upgrade finished, Active means production reached full.
        /// </summary>
        public bool OnEvent(long ticksNow, long ticksTrigger)
        {
            BuildingProperties buildProp = GetBuildingProp();
            InventoryDto inv = player.Inventory;

            if (buildProp == null)
            {
                return false;
            }

            if (inv == null)
            {
                return false;
            }

            BuildingFunctionData.Data buildFunData = null; 
            // Level 0 skips the function data lookup; the data is only read in the Active branch.
            if (entity.Level != 0) {
                buildFunData = GetBuildFunData();
                if (buildFunData == null)
                {
                    return false;
                }
            }

            if (entity.State == WorldEntityState.Busy)
            {
                // Completing a build or upgrade raises the level by one, never past the max.
                entity.Level++;
                if (entity.Level > buildProp.GetMaxLevel())
                {
                    entity.Level = buildProp.GetMaxLevel();
                }
                // Normal is the resting state; StartProduce then switches producers to Active from
                // ticksTrigger, while non-producers return early and stay Normal. Its result is
                // ignored.
                entity.State = WorldEntityState.Normal;
                // Influence is recomputed after the level change.
                DecorationHelper.UpdateInfluence(world, GetGameData());

                // Start production                
                StartProduce(ticksTrigger, ticksNow);
                return true;
            }
            else if (entity.State == WorldEntityState.Active)
            {
                if (buildFunData.produceType == eItemTypeId.NULL)
                {
                    LogError("BuildingEntityCommon: OnEvent State = Busy, but not a poduction building id " + player.Id + " AssetID " + entity.AssetId);
                    return false;
                }
                // If an expired boost was unwound, OnBoostRemoved has already moved the event or
                // set Idle; otherwise the firing means storage is full.
                if (!OnBoostRemoved(ticksTrigger))
                {
                    entity.State = WorldEntityState.Idle;
                }
            }
            else
            {
                LogError("BuildingEntityCommon: OnEvent Unhandled State " + entity.State + " id " + entity.Id + " AssetID " + entity.AssetId);
                return false;
            }
            return true;
        }

        public bool OnBuild(long ticksNow)
        {
            GameDataCommon gameData = GetGameData();
            BuildingLevelProperties nextLvlProp = GetBuildingLevelProp(entity.Level + 1);
            BuildingProperties buildProp = GetBuildingProp();

            if (gameData == null)
            {
                return false;
            }

            if (nextLvlProp == null)
            {
                return false;
            }

            // check unlock condition
            if (!CanUnlock(nextLvlProp.unlockReqType, nextLvlProp.unlockReqValue))
            {
                LogWarning("BuildingEntityCommon OnBuild Cannot Unlock entity Id" + entity.Id + " type " + nextLvlProp.unlockReqType + " value: " + nextLvlProp.unlockReqValue);
                return false;
            }
                        
            // check max capacity
            bool checkMaxCapacity = true;
            // Instant builds of decorations, traps and fairy resources skip the GetFairysNestInfo
            // check; every other build needs the used count below the max.
            if (nextLvlProp.TotalBuildTimeSecs == 0)
            {
                if (buildProp.Type == eEntityTypeId.BTY_OBS_DECO || buildProp.Type == eEntityTypeId.BTY_DEF_TRAP || buildProp.Type == eEntityTypeId.BTY_RES_FAIRY)
                {
                    checkMaxCapacity = false;
                }
            }

            if (checkMaxCapacity)
            {                
                int numFsUsed = 0, numFsMax = 0;
                WorldDtoHelper.GetFairysNestInfo(world, out numFsUsed, out numFsMax);
                // Fails once the used count reaches the max returned by GetFairysNestInfo.
                if (numFsUsed >= numFsMax)
                {
                    LogWarning("BuildingEntityCommon: OnBuild GetFairysNestInfo fsUsed " + numFsUsed + " fsMax " + numFsMax);
                    return false;
                }
            } 
            
            // detect if exceed max number; the count includes this building, already in the world
            int numBuilt = WorldDtoHelper.BuildingCount(world, entity.AssetId);
            // The allowed count depends on the current tree of life level; 0 or less means the
            // asset is not listed there and the build is rejected.
            int maxBuilt = gameData.BuildingTreeData.GetNumAvailable(WorldDtoHelper.TreeOfLifeLevel(world), entity.AssetId);
            if (maxBuilt <= 0)
            {
                LogWarning("BuildingEntityCommon: OnBuild cannot find in BuildingTreeData.GetNumAvailable assetId " + entity.AssetId);
                return false;
            }
            else if (numBuilt > maxBuilt)
            {
                LogWarning("BuildingEntityCommon: OnBuild Cannot build more than (" + numBuilt + "/" + maxBuilt + ") PlayerId " + player.Id + " EntityId " + entity.Id + " AssetID " + entity.AssetId);
                return false;
            }
            
            int amt = 0;
            // A CostMult of exactly 1 charges the flat PayAmt.
            if (nextLvlProp.CostMult == 1)
            {
                amt = nextLvlProp.PayAmt;
            }
            else
            {
                // Special Case for fairy nest, since we want to calculate based on upgrade
                if (entity.AssetId == eEntityAssetId.BBS_FAIRYS_NEST.ToString())
                {
                   numBuilt--;
                }

                // Otherwise the price doubles per copy counted: PayAmt 100 with numBuilt 3 costs
                // 2^3 x 100 = 800, while a fairy nest with the same count costs 2^2 x 100 = 400
                // after the decrement.
                amt = (int)System.Math.Pow(2, numBuilt) * nextLvlProp.PayAmt;
            }


            // deduct resource
            bool canDeduct = InventoryHelper.Add(player.Id, player.Inventory, GetInventoryMax(), 
                nextLvlProp.PayType, -amt, "BuildingEntityCommon_OnBuild_" + entity.AssetId, false, transaction.UserId, transaction.GameCenterId);
            // The deduction passes a negative amount with drop-overflow off and the transaction's
            // user and game center ids.
            if (!canDeduct)
            {
                LogWarning("BuildingEntityCommon: OnBuild Cannot take resoruce from player type " + nextLvlProp.PayType 
                    + " Amt" + amt);
                return false;
            }

            // add event
            bool added = AddEvent(ticksNow, nextLvlProp.TotalBuildTimeSecs);
            // The completion event is added through AddEvent with the next level's build time;
            // OnEvent raises the level when it fires.
            if (!added)
            {
                LogError("BuildingEntityCommon: OnBuild Cannot AddEvent Entity id " 
                    + entity.Id + " AssetID " + entity.AssetId);
                return false;
            }

            // set on production state
            entity.State = WorldEntityState.Busy;
            return true;
        }

        public bool DeductRelicCost()
        {
            // Enum.Parse throws if AssetId is not an eEntityAssetId name. The collection looked up
            // is the one whose reward is this asset at the next level.
            RelicCollectionProperties collProp = GetGameData().HeroData.GetRelicCollectionPropertiesByReward((eEntityAssetId)Enum.Parse(typeof(eEntityAssetId), entity.AssetId), entity.Level + 1);
            // Relics are removed only when the whole collection is present; nothing is taken from
            // a partial set.
            if (collProp != null && HeroHelper.IsRelicCollectionComplete(player.Inventory, collProp))
            {
                HeroHelper.RemoveRelicCollection(player.Inventory, collProp);
                return true;
            }
            else
            {
                LogWarning("BuildingEntityCommon: DeductRelicCost Cannot take relics from player "
                    + player.Id + " EntityId " + entity.Id + " AssetID " + entity.AssetId);
                return false;
            }
        }

        public bool OnCancel(long ticksNow)
        {           
            // Only a build or upgrade in progress can be cancelled; any other state returns false.
            if (entity.State == WorldEntityState.Busy)
            {
                BuildingLevelProperties nextLvlProp = GetBuildingLevelProp(entity.Level + 1);
                if (nextLvlProp == null)
                {
                    LogWarning("BuildingEntityCommon OnBuild Cannot State GetBuildingLevel at lv:" + (entity.Level + 1));
                    return false;
                }

                // The refund is a fixed percentage of the next level's PayAmt, truncated: 1000 at
                // 50 percent returns 500. It uses PayAmt alone, without the doubling OnBuild
                // applies when CostMult is not 1.
                float resAmt = nextLvlProp.PayAmt * GameDefinitions.DEF_BUILD_BUILD_UPGRADE_CANCEL_RETURN_PERCENT / 100f;
                bool added = InventoryAdd(nextLvlProp.PayType, (int)resAmt, "BuildingEntityCommon_OnCancel_" + entity.AssetId, true);
                if (!added)
                {
                    return false;
                }

                // The level is left unchanged; StartProduce restarts production from now and
                // consumes any amount OnStartUpgrade saved.
                InvalidateEvent();
                entity.State = WorldEntityState.Normal;                
                StartProduce(ticksNow, ticksNow);
                return true;
            }
            return false;
        }

        public bool HasAltMode()
        {
            BuildingProperties buildProp = GetBuildingProp();
            if (buildProp == null)
            {
                return false;
            }

            // Reads the hasAltMode bit of the building's battle attribute flags.
            return ((buildProp.BattleProps.attributes & EntityFlag.hasAltMode) != 0);
        }

        public bool HasUnlimitedAmmo()
        {
            // Zero max ammo, which includes buildings with no spell or missing data, means
            // unlimited.
            return (GetMaxAmmoCount() == 0);
        }


        public int GetMaxAmmoCount()
        {
            BuildingFunctionData.Data buildFunData = GetBuildFunData();
            if (buildFunData == null)
            {
                return 0;
            }
            if (buildFunData.spellBaseID == eSpellId.NULL)
            {
                return 0;
            }

            // Ammo capacity comes from the spell's level properties at the building's own level.
            SpellLevelProperties spellLevelProp = GetGameData().SpellData.GetProperties(buildFunData.spellBaseID).GetLevelProperties(entity.Level);
            if (spellLevelProp == null)
            {
                return 0;
            }

            return spellLevelProp.ammoCount;
        }

        public int GetAmmoCount()
        {
            return AmmoParamData.GetAmmoCount(entity);
        }

        public eItemTypeId GetReloadPayType()
        {
            SpellRequireProperties reqProps = GetSpellRequireProps();
            if (reqProps == null)
            {
                return eItemTypeId.NULL;
            }

            return reqProps.ammoPayType;
        }

        public int GetReloadCost()
        {
            SpellRequireProperties reqProps = GetSpellRequireProps();
            if (reqProps == null)
            {
                return 0;
            }

            int lastLoadedAmmo = GetAmmoCount();
            float ammoCost = reqProps.ammoPayAmt;
            int maxLoadableAmmo = GetMaxAmmoCount();
            // Cost covers only missing rounds: max 10, loaded 7 and 1.5 per round give 4.5, and
            // adding 0.5 before truncating yields 5.
            float total = ((maxLoadableAmmo - lastLoadedAmmo) * ammoCost);

            // round up
            return (int)(total + 0.5f);                       
        }

        public bool OnSwitchMode()
        {
            // activate 
            if (!HasAltMode())
            {
                return false;
            }

            // Flips the stored alt-mode flag on each call.
            AltModeParamData.SetAltMode(entity, !AltModeParamData.IsAltMode(entity));
            return true;
        }

        public bool CanReload()
        {
            if (HasUnlimitedAmmo())
            {
                return false;
            }
            // A building already at or above max ammo cannot reload.
            return ( GetAmmoCount() < GetMaxAmmoCount() );
        }

        public bool OnReload()
        {
            if (!CanReload())
            {
                return false;
            }

            // Fills to max without charging; GetReloadCost and GetReloadPayType give the price.
            AmmoParamData.SetAmmoCount(entity, GetMaxAmmoCount());
            return true;
        }        

        public bool OnStartUpgrade(long ticksNow)
        {
            BuildingLevelProperties nextLvlProp = GetBuildingLevelProp(entity.Level + 1);
            if (nextLvlProp == null)
            {
                LogWarning("BuildingEntityCommon OnStartUpgrade Cannot State GetBuildingLevel at lv:" + (entity.Level + 1));
                return false;
            }

            // check unlock condition
            if (!CanUnlock(nextLvlProp.unlockReqType, nextLvlProp.unlockReqValue))
            {
                LogWarning("BuildingEntityCommon OnStartUpgrade Cannot Unlock entity Id" + entity.Id + " type " + nextLvlProp.unlockReqType + " value: " + nextLvlProp.unlockReqValue);
                return false;
            }
            
            // Upgrades charge the flat PayAmt; any other cost multiplier is rejected.
            if (nextLvlProp.CostMult != 1)
            {
                LogError("BuildingEntityCommon: OnStartUpgrade internal error, only support CostMult = 1, entity id: " + entity.Id);
                return false;            
            }

            // deduct resource
            bool canDeduct = InventoryAdd(nextLvlProp.PayType, -nextLvlProp.PayAmt, "BuildingEntityCommon_OnStartUpgrade_" + entity.AssetId);
            // The deduction uses GetInventoryMax and, unlike OnBuild, no transaction ids.
            if (!canDeduct)
            {
                LogWarning("BuildingEntityCommon: OnStartUpgrade Cannot take resoruce from player type " + nextLvlProp.PayType
                    + " Amt" + nextLvlProp.PayAmt);
                return false;
            }

            // Product made so far is saved so that StartProduce, once the upgrade completes,
            // resumes from it; non-producers return -1 and empty ones 0, and neither saves
            // anything.
            int producedAmt = ProduceAmount(ticksNow);
            if (producedAmt > 0)
            {
                // Removing first lets Add run without a duplicate key.
                if (entity.Param.ContainsKey(resourceBeforeUpgradeKey))
                {
                    entity.Param.Remove(resourceBeforeUpgradeKey);
                }
                entity.Param.Add(resourceBeforeUpgradeKey, producedAmt.ToString());
            }

            // The production event is dropped before the upgrade event is added; both are looked
            // up by the entity id.
            InvalidateEvent();

            // add event
            bool added = AddEvent(ticksNow, nextLvlProp.TotalBuildTimeSecs);
            if (!added)
            {
                LogWarning("BuildingEntityCommon: OnStartUpgrade Cannot AddEvent Entity id "
                    + entity.Id + " AssetID " + entity.AssetId);
                return false;
            }

            // set on production state
            entity.State = WorldEntityState.Busy;
            return true;
        }
        
        public bool CanAdd(eItemTypeId type, int amount, InventoryMax invMax)
        {
            // Checks with drop-overflow off, against the inventory cap the caller passes.
            return InventoryHelper.CanAdd(player.Id, player.Inventory, invMax, type, amount, false);            
        }

        public bool InventoryAdd(eItemTypeId type, int amount, InventoryMax invMax, string source, bool dropOverFlow = false, string userId = "", string gameCenterId = "")
        {
            return InventoryHelper.Add(player.Id, player.Inventory, invMax, type, amount, source, dropOverFlow, userId, gameCenterId);            
        }

        public bool InventoryAdd(eItemTypeId type, int amount, string source, bool dropOverFlow = false, string userId = "", string gameCenterId = "")
        {            
            // Same as the overload above but takes the cap from GetInventoryMax.
            return InventoryHelper.Add(player.Id, player.Inventory, GetInventoryMax(), type, amount, source, dropOverFlow, userId, gameCenterId);
        }
        
        public bool IsHaveAnyGuildTroops()
        {
            return InventoryHelper.IsHaveAnyGuildTroops(player.Inventory);
        }

        public int GetInventoryTroopsCapacity()
        {
            return InventoryHelper.GetTroopsCapacity(player.Inventory, GetGameData().CharacterData);
        }

        public int RemainTroopsCapacity()
        {            
            int freeSpace = GetInventoryTroopsCapacity();
            int capacity = World.Instance.ArmyFortCapacity;
            // Subtracts what GetTroopsCapacity reports for the inventory from the army fort
            // capacity, read from the World singleton rather than the world field.
            return capacity - freeSpace;
        }        

        public int GetBuildingMaxLevel()
        {
            return GetBuildingProp().GetMaxLevel();
        }

        public int GetStorageCapacity()
        {
            BuildingFunctionData.Data data = GetBuildFunData();
            if (data == null)
            {
                return 0;
            }
            int count = 0;
            // A slot's cap counts here only when its queue value is 0 and in GetQueueCapacity only
            // when it is 1; e.g. caps 20 and 5 with queue 0 and 1 give storage 20 and queue 5.
            count += data.storage1.cap * (1 - data.storage1.queue);
            count += data.storage2.cap * (1 - data.storage2.queue);
            count += data.storage3.cap * (1 - data.storage3.queue);
            return count;
        }

        public int GetQueueCapacity()
        {
            BuildingFunctionData.Data data = GetBuildFunData();
            if (data == null)
            {
                return 0;
            }
            int count = 0;
            count += data.storage1.cap * data.storage1.queue;
            count += data.storage2.cap * data.storage2.queue;
            count += data.storage3.cap * data.storage3.queue;
            return count;
        }

        public bool IsStorage()
        {
            return IsStorage(entity.Level);
        }

        public bool IsStorage(int lv)
        {
            // Looks at function data for the given level, so a level other than the current one
            // can be checked.
            return InventoryCommon.IsStorage(GetBuildFunDataByLevel(lv));
        }

        public BuildingFunctionData.Data GetBuildFunDataMaxLevel()
        {
            BuildingFunctionData.Data buildFunData = GetGameData().BuildingFunctionData.Get(entity.AssetId, GetBuildingMaxLevel());
            return buildFunData;
        }

        public BuildingFunctionData.Data GetBuildFunDataByLevel(int lv)
        {
            BuildingFunctionData.Data buildFunData = GetGameData().BuildingFunctionData.Get(entity.AssetId, lv);
            return buildFunData;
        }

        public BuildingFunctionData.Data GetBuildFunData()
        {
            // Keyed by asset id and current level, so the data changes as soon as OnEvent raises
            // the level.
            return GetGameData().BuildingFunctionData.Get(entity.AssetId, entity.Level);
        }

        public BuildingProperties GetBuildingProp()
        {
            BuildingProperties buildProp = GetGameData().BuildingData.GetProperties(entity.AssetId);
            return buildProp;
        }

        public BuildingLevelProperties GetBuildingLevelProp(int lv)
        {
            BuildingProperties buildProp = GetBuildingProp();
            BuildingLevelProperties nextLvlProp = buildProp.GetLevelData(lv);
            return nextLvlProp;
        }

        public bool CanCharactersTrainOrDonate(eEntityAssetId id)
        {
            return GetGameData().CharacterData.CanTrainOrDonate(id);
        }

        public CharacterRequireProperties GetCharRequireProperties(eEntityAssetId id, int lv)
        {
            return GetGameData().CharacterData.GetRequireProperties(id, lv);
        }

        public SpellRequireProperties GetSpellRequireProps()
        {
            BuildingFunctionData.Data buildFunData = GetBuildFunData();
            if (buildFunData == null)
            {
                return null;
            }
            if (buildFunData.spellBaseID == eSpellId.NULL)
            {
                return null;
            }

            // Looked up by spell id and the building's level.
            return GetGameData().SpellData.GetRequireProperties(buildFunData.spellBaseID, entity.Level);
        }


        public int GetAllArmyFortCapacity()
        {
            return World.Instance.ArmyFortCapacity;
        }

        public InventoryMax GetInventoryMax()
        {
            // The cap comes from the Player singleton's map state, not from the player field.
            return Player.Instance.MapState.InventoryMax;
        }

        public float GetBoostMultiplier(long ticksNow)
        {
            if (!entity.Param.ContainsKey(boostStartKey) || !entity.Param.ContainsKey(boostEndKey))
            {
                return 1f;
            }
            long ts = long.Parse(entity.Param[boostStartKey]);
            long te = long.Parse(entity.Param[boostEndKey]);
            // Both ends are inclusive, so the multiplier applies at exactly the end tick; outside
            // the window, or without both keys, it is 1.
            if (ticksNow >= ts && ticksNow <= te)
            {
                return GetBuildFunData().boostMultiplier;
            }
            return 1f;
        }

        // ---- Helper Functions

        public void LogInfo(string msg)
        {
            // Unlike LogError and LogWarning, info messages carry no player id prefix.
            UniversalLogger.LogInfo(msg);
        }

        public void LogError(string msg)
        {
            UniversalLogger.LogError("Player " + player.Id + " " + msg);
        }

        public void LogWarning(string msg)
        {
            UniversalLogger.LogWarning("Player " + player.Id + " " + msg);
        }

        public EventDto FindEvent()
        {
            return WorldDtoHelper.FindEvent(world, entity.Id);
        }

        /// <summary>
        /// The AddEvent overloads differ by the second argument's type: a long is an absolute
        /// trigger tick, an int is seconds after ticksNow, and an int argument binds to the seconds
        /// form.
        /// </summary>
        public bool AddEvent(long ticks, long ticksNow)
        {
            return WorldDtoHelper.AddEvent(world, ticks, entity.Id, ticksNow);
        }

        public bool AddEvent(long ticksNow, int secondsFromNow)
        {
            return WorldDtoHelper.AddEvent(world, ticksNow, secondsFromNow, entity.Id, ticksNow);
        }

        /// <summary>
        /// ReplaceEvent follows the same long-versus-int split as AddEvent.
        /// </summary>
        public bool ReplaceEvent(long ticks, long ticksNow)
        {
            return WorldDtoHelper.ReplaceEvent(world, ticks, entity.Id, ticksNow);
        }

        public bool ReplaceEvent(long ticksNow, int secondsFromNow)
        {
            return WorldDtoHelper.ReplaceEvent(world, ticksNow, secondsFromNow, entity.Id);
        }

        public bool InvalidateEvent()
        {
            return WorldDtoHelper.InvalidateEvent(world, entity.Id);
        }

        public bool InvalidateEvent(EventDto ev)
        {
            // Invalidates by the event's listener id, which need not be this entity's id.
            return WorldDtoHelper.InvalidateEvent(world, ev.ListenerId);
        }

        public bool CanUnlock(BuildingLevelProperties req)
        {
            return CanUnlock(req.unlockReqType, req.unlockReqValue);
        }

        public bool CanUnlock(UnlockRequireType unlockReqType, int unlockReqValue)
        {
            return PlayerDtoHelper.CanUnlock(player, world, unlockReqType, unlockReqValue);
        }

        public int CalculateSpeedupCost(long ticksNow)
        {
            EventDto ev = FindEvent();
            if (ev == null)
            {
                // -1 signals that there is no pending event to speed up.
                return -1;
            }
            return CrystalHelper.CalculateSpeedupCost(ticksNow, ev.TicksTrigger);
        }

        public int ApplySpeedupCostMultiplier(int cost)
        {
            BuildingFunctionData.Data data = GetBuildFunData();
            if (data != null)
            {
                // Only a positive percentage rescales, truncating: cost 50 at 80 percent gives 40;
                // a missing row or a zero percentage leaves the cost as is.
                if (data.speedupCostPercent > 0)
                {
                    cost = (int)(cost * (data.speedupCostPercent / 100f));
                }
            }
            return cost;
        }
    }
}
