/*
 * Keeps device notifications and an in-game list of pending messages in step with the online
 * world. Refresh marks the schedule stale. The next Update in normal online mode rebuilds it: it
 * flushes due in-game messages, cancels device notifications and clears the list, then schedules
 * from world events, immunity, building boosts, maintenance and a next-day reminder. Every Update
 * in that mode also moves due entries from the list to the UI logger. All state is static and
 * shared by every caller.
 */
using System;
using System.Collections.Generic;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

public class Notifier
{
    /// <summary>
    /// Starts true, so nothing is scheduled until Refresh has been called at least once.
    /// </summary>
    private static bool isUpdated = true;
    /// <summary>
    /// Holds every scheduled item, including in-game-only ones. Entries leave the list once their
    /// trigger time has passed or when Clear runs.
    /// </summary>
    private static List<Notification> notifications = new List<Notification>();

    //---------------------------------------------

    public static void Update()
    {
        // Outside normal online mode nothing is rebuilt or flushed. A pending Refresh stays
        // pending until that mode is active again.
        if (World.Instance.mode != World.eMode.normalonline)
        {
            return;
        }

        RefreshNotifications();
        UpdateInGameNotifications();
    }

    //---------------------------------------------

    public static void Clear()
    {
        // Clears the device schedule and the in-game list together so the two stay matched.
        EtceteraTwoBinding.cancelAllLocalNotifications();
        notifications.Clear();
    }

    //---------------------------------------------

    public static void Refresh()
    {
        // Only marks the schedule stale. The rebuild happens on the next Update in normal online
        // mode.
        isUpdated = false;
    }

    //---------------------------------------------

    private static void ScheduleLocalNotification(long triggerTicks, long ticksNow, string text, string action, bool inGameOnly = false)
    {
        // Times now or in the past are dropped, so callers can subtract lead times freely. For
        // example, maintenance 5 minutes away makes the 30- and 10-minute warnings fall in the
        // past, and they are skipped.
        if (triggerTicks <= ticksNow)
        {
            return;
        }

        // A tick is 100 ns, and the cast truncates: a difference of 25,000,000 ticks is 2.5 s and
        // becomes 2.
        int secondsFromNow = (int)TimeSpan.FromTicks(triggerTicks - ticksNow).TotalSeconds;
        UniversalLogger.LogInfo(String.Format("[Notification] secondsFromNow={0}, msg={1}", secondsFromNow, text));
        // In-game-only items skip the device and go only into the list.
        if (!inGameOnly)
        {
            EtceteraTwoBinding.scheduleLocalNotification(secondsFromNow, text, action);
        }
        notifications.Add(new Notification(triggerTicks, text, action));
    }

        //---------------------------------------------

    private static void AddLocalNotifications()
    {
        // Due messages are flushed first because Clear would otherwise discard them unshown.
        UpdateInGameNotifications();
        Clear();
        AddLocalEventNotifications();
        AddLocalImmunityNotifications();
        AddLocalBuildingBoostNotifications();
        AddLocalMaintenanceNotification();
        AddLocalComeBackAndPlayNotification();
    }

    //---------------------------------------------

    private static void AddLocalEventNotifications()
    {
        World world = World.Instance;

        // Events that fail IsInvalid, or whose listener entity is not in the world, are skipped.
        foreach (EventDto eventDto in world.Dto.Events)
        {
            if (EventDto.IsInvalid(eventDto))
            {
                continue;
            }

            Entity entity = world.FindEntity(eventDto.ListenerId);
            if (null == entity)
            {
                continue;
            }

            // Every handler called by AddLocalEventNotification checks the entity kind and returns
            // early if it does not match, so at most the matching ones schedule anything.
            AddLocalEventNotification(entity, eventDto.TicksTrigger, world.Clock.Ticks);
        }
    }

    //---------------------------------------------

    private static void AddLocalImmunityNotifications()
    {
        // An end time of 0 means there is no immunity to announce.
        long immunityTickEnd = PlayerDtoHelper.GetImmunityEndTicks(Player.Instance.UserState.Dto, World.Instance.Clock.Ticks);
        if (immunityTickEnd == 0)
        {
            return;
        }

        GameData.Data gameData = GameData.Instance.data;
        World world = World.Instance;
        long ticksNow = world.Clock.Ticks;
        string okayBtn = gameData.Localization.Get(eLocalizationId.MSG_GEN_OKAY_BTN);

        long deltaTicks = TimeSpan.FromMinutes(5).Ticks;
        // Two notifications are scheduled: one 5 minutes before the end and one at the end. With
        // under 5 minutes left, only the second survives the past-time check.
        long willDisappearTicks = immunityTickEnd - deltaTicks;
        ScheduleLocalNotification(willDisappearTicks, ticksNow, gameData.Localization.Get(eLocalizationId.MSG_GEN_LOCAL_NOTIFICATION_IMMUNITY_WILL_DISAPPEAR), okayBtn);
        ScheduleLocalNotification(immunityTickEnd, ticksNow, gameData.Localization.Get(eLocalizationId.MSG_GEN_LOCAL_NOTIFICATION_IMMUNITY_DISAPPEARS), okayBtn);
    }

    //---------------------------------------------

    private static void AddLocalEventNotification(Entity entity, long triggerTicks, long ticksNow)
    {
        AddLocalBuildingConstructionNotification(entity, triggerTicks, ticksNow);
        AddLocalSpellForgeNotifications(entity, triggerTicks, ticksNow);
        AddLocalTrainingShedNotifications(entity, triggerTicks, ticksNow);
        AddLocalResearchLabNotifications(entity, triggerTicks, ticksNow);
    }

    //---------------------------------------------

    private static void AddLocalBuildingConstructionNotification(Entity entity, long triggerTicks, long ticksNow)
    {
        // Handles only building-type items and excludes BTY_OBS_OBS entities.
        if (entity.itemType != eItemTypeId.ITY_BUILD)
        {
            return;
        }

        if (entity.type == eEntityTypeId.BTY_OBS_OBS)
        {
            return;
        }

        GameData.Data gameData = GameData.Instance.data;
        BuildingData buildingData = gameData.BuildingData;
        BuildingProperties prop = buildingData.GetProperties(entity.assetId);
        string buildingName = gameData.Localization.Get(prop.Name);
        // Chooses between the hero and building variants of each message.
        bool isHero = eEntityTypeId.BTY_ARM_HERO == entity.type;

        // Level 0 and incomplete gives the first-build text. A nonzero level and incomplete gives
        // the upgrade text with the next level, so level 3 shows 4. Any other state schedules
        // nothing.
        if (entity.Level == 0 && entity.Dto.State == WorldEntityState.INCOMPLETE)
        {
            string okay = gameData.Localization.Get(eLocalizationId.MSG_GEN_OKAY_BTN);
            string text = gameData.Localization.Get(isHero ? eLocalizationId.MSG_GEN_LOCAL_NOTIFICATION_HERO_BUILT : eLocalizationId.MSG_GEN_LOCAL_NOTIFICATION_BUILDING_BUILT);
            text = string.Format(text, buildingName);
            ScheduleLocalNotification(triggerTicks, ticksNow, text, okay);
        }
        else
        if (entity.Level != 0 && entity.Dto.State == WorldEntityState.INCOMPLETE)
        {
            string okay = gameData.Localization.Get(eLocalizationId.MSG_GEN_OKAY_BTN);
            string text = gameData.Localization.Get(isHero ? eLocalizationId.MSG_GEN_LOCAL_NOTIFICATION_HERO_UPGRADE : eLocalizationId.MSG_GEN_LOCAL_NOTIFICATION_BUILDING_UPGRADE);
            text = string.Format(text, buildingName, entity.Level + 1);
            ScheduleLocalNotification(triggerTicks, ticksNow, text, okay);
        }
    }

    //---------------------------------------------

    private static void AddLocalSpellForgeNotifications(Entity entity, long triggerTicks, long ticksNow)
    {
        if (entity.assetId != eEntityAssetId.BBS_SPELL_FORGE)
        {
            return;
        }

        // The cast relies on the assetId check above.
        SpellForge spellForge = (SpellForge)entity;
        SpellForgeParamData data = spellForge.GetParamData();

        // An empty build queue means there is nothing to finish, so nothing is scheduled.
        if (data.BuildQueue.Count == 0)
        {
            return;
        }

        GameData.Data gameData = GameData.Instance.data;
        string okay = gameData.Localization.Get(eLocalizationId.MSG_GEN_OKAY_BTN);
        // The event's triggerTicks is not used. The remaining training seconds become ticks added
        // to now, so 90 s left gives now plus 900,000,000 ticks.
        long spellTicksLeft = TimeSpan.FromSeconds(data.GetQueueSpellsTrainingLeftTime(World.Instance.Clock.Ticks, false)).Ticks;
        long triggerTicksFromNow = ticksNow + spellTicksLeft;
        ScheduleLocalNotification(triggerTicksFromNow, ticksNow, gameData.Localization.Get(eLocalizationId.MSG_GEN_SPELL_SPEED_UP_SUCCESS), okay);
    }

    //---------------------------------------------
 
    private static void AddLocalTrainingShedNotifications(Entity entity, long triggerTicks, long ticksNow)
    {
        if (entity.assetId != eEntityAssetId.BBS_TRAINING_SHED)
        {
            return;
        }

        TrainingShed trainingShed = (TrainingShed)entity;
        TrainingShedParamData data = trainingShed.GetParamData();

        if (data.TroopsList.Count == 0)
        {
            return;
        }

        GameData.Data gameData = GameData.Instance.data;
        string okay = gameData.Localization.Get(eLocalizationId.MSG_GEN_OKAY_BTN);
        // Same as the spell forge: 60 s of queued troops left gives a trigger at now plus
        // 600,000,000 ticks.
        long troopTicksLeft = TimeSpan.FromSeconds(data.GetQueueTroopsTrainingLeftTime(World.Instance.Clock.Ticks, false)).Ticks;
        long triggerTicksFromNow = ticksNow + troopTicksLeft;
        ScheduleLocalNotification(triggerTicksFromNow, ticksNow, gameData.Localization.Get(eLocalizationId.MSG_GEN_TROOP_SPEED_UP_SUCCESS), okay);
    }

    //---------------------------------------------

    private static void AddLocalResearchLabNotifications(Entity entity, long triggerTicks, long ticksNow)
    {
        if (entity.assetId != eEntityAssetId.BBS_RESEARCH_LAB)
        {
            return;
        }

        ResearchLab researchLab = (ResearchLab)entity;
        ResearchLabParamData data = researchLab.GetParamData();

        // A value of -1 in either field means no research is running.
        if (data.currentResearchItemId == -1  || data.currentResearchType == -1) 
        {
            return;
        }

        GameData.Data gameData = GameData.Instance.data;
        string okay = gameData.Localization.Get(eLocalizationId.MSG_GEN_OKAY_BTN);
        string text = gameData.Localization.Get(eLocalizationId.MSG_GEN_LOCAL_NOTIFICATION_UPGRADE_READY);
        // The message is formatted with the localized research name and the value from
        // currentResearchLevel.
        text = string.Format(text, gameData.Localization.Get(data.currentResearchName()), data.currentResearchLevel());
        ScheduleLocalNotification(triggerTicks, ticksNow, text, okay);
    }

    //---------------------------------------------

    private static void AddLocalBuildingBoostNotifications()
    {
        World world = World.Instance;
        long ticksNow = world.Clock.Ticks;
        GameData.Data gameData = GameData.Instance.data;
        string okay = gameData.Localization.Get(eLocalizationId.MSG_GEN_OKAY_BTN);

        foreach (BuildingEntity building in world.Buildings)
        {
            // Used below as a duration added to now, with 0 meaning no active boost.
            long buildingTickEnd = building.data.GetBoostRemainTicks(ticksNow);
            if (buildingTickEnd == 0)
            {
                continue;
            }

            string buildingName = gameData.Localization.Get(building.data.GetBuildingProp().Name);
            string boostEndsString = gameData.Localization.Get(eLocalizationId.MSG_GEN_LOCAL_NOTIFICATION_BOOST_DISAPPEARS);
            boostEndsString = string.Format(boostEndsString, buildingName);
            long deltaTicks = TimeSpan.FromMinutes(5).Ticks;
            // The warning is set 5 minutes before the boost ends. With 20 minutes remaining it
            // triggers at now plus 15 minutes; with under 5 minutes remaining it is skipped.
            long boostEndsTicks = ticksNow + buildingTickEnd - deltaTicks;
            ScheduleLocalNotification(boostEndsTicks, ticksNow, boostEndsString, okay);
        }
    }

    //---------------------------------------------

    private static void AddLocalMaintenanceNotification()
    {
        // 0 means no maintenance is planned. A maintenance time already in the past is also
        // ignored below.
        long ticksMaintenance = Player.Instance.MaintenanceTicks;
        if (ticksMaintenance == 0)
        {
            return;
        }

        World world = World.Instance;
        long ticksNow = world.Clock.Ticks;
        if (ticksMaintenance < ticksNow)
        {
            return;
        }

        GameData.Data gameData = GameData.Instance.data;
        string okay = gameData.Localization.Get(eLocalizationId.MSG_GEN_OKAY_BTN);
        string message = gameData.Localization.Get(eLocalizationId.MSG_GEN_MAINTENANCE_SOON_TEXT);

        // foreach converts each float to int, so warnings are set 30, 10 and 1 minute before
        // maintenance, and that minute count is the format argument.
        float[] times = {30, 10, 1};
        foreach (int minutes in times)
        {
        long deltaTicks = TimeSpan.FromMinutes(minutes).Ticks;
        long notifyTicks = ticksMaintenance - deltaTicks;
            // Passing true keeps these warnings in-game only, so they never reach the device.
            ScheduleLocalNotification(notifyTicks, ticksNow, String.Format(message, minutes), okay, true);
        }
        
    }

    //---------------------------------------------

    private static void AddLocalComeBackAndPlayNotification()
    {
        TelreVo.Ninja.GameData.Localization localization = GameData.Instance.data.Localization;
        string ok = localization.Get(eLocalizationId.MSG_GEN_OKAY_BTN);
        string text = localization.Get(eLocalizationId.MSG_GEN_COME_BACK_NOTIFICATION);

        // Uses wall-clock UTC rather than the world clock. The trigger is always one day ahead, so
        // it is always scheduled, and each rebuild moves it forward again.
        DateTime now = DateTime.UtcNow;
        long triggerTicks = now.AddDays(1).Ticks;

        ScheduleLocalNotification(triggerTicks, now.Ticks, text, ok);
    }

    //---------------------------------------------

    private static void RefreshNotifications()
    {
        if (isUpdated)
        {
            return;
        }

        // The flag is reset before rebuilding, so one Refresh leads to exactly one rebuild.
        isUpdated = true;
        AddLocalNotifications();
    }

    //---------------------------------------------

    private static void UpdateInGameNotifications()
    {
        long ticksNow = World.Instance.Clock.Ticks;

        // Iterating backwards keeps RemoveAt from shifting entries that have not been visited yet.
        for (int i = notifications.Count - 1; i >= 0; i--)
        {
            Notification notification = notifications[i];
            if (notification.TriggerTicks > ticksNow)
            {
                continue;
            }

            // Entries whose trigger time is at or before now are removed and their text is written
            // to the UI logger.
            notifications.RemoveAt(i);
            UIStatic.Instance.logger.LogInfo(notification.Text);
        }
    }
}
