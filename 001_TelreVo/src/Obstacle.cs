/*
 * Runs a clearable obstacle's life cycle. The reward type and amount come from the entity's Param
 * dictionary. Collect checks inventory capacity, then chains the fairy check and the purchaser
 * check through callbacks. OnResourceCheck_Finish pays the clear cost, schedules a timed event and
 * queues a collect command. When that event fires, OnEvent grants the reward, plays effects,
 * updates achievements and missions, and sets pendingRemove so IsRemove reports the obstacle as
 * gone.
 */
using UnityEngine;
using System;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

public class Obstacle : BuildingEntity
{

    /// <summary>
    /// Set once the reward has been granted so a repeated OnEvent cannot pay out twice. SetDto
    /// resets it when fresh data arrives.
    /// </summary>
    private bool pendingRemove = false;
    public Obstacle()
        : base()
    {
     
    }

    public const string RewardTypeKey = "type";
    public const string RewardAmountKey = "amt";

    public eItemTypeId RewardType { get; private set; }

    public int Amount { get; private set;}

    public override bool SetDto(WorldEntityDto entity, PlayerDto player)
    {
            bool b = base.SetDto(entity, player);
            pendingRemove = false;
            string strVal = string.Empty;
            
            // With no Param the obstacle has no reward and the method returns true whatever the
            // base call returned. If a key is missing, the property keeps its previous value.
            // Enum.Parse and int.Parse throw on text that is not a valid enum name or integer.
            if (Dto.Param == null)
            {
                RewardType = eItemTypeId.ITY_NULL;
                Amount = 0;
                return true;
            }
            if (Dto.Param.TryGetValue(RewardTypeKey, out strVal))
            {
                RewardType = (eItemTypeId)Enum.Parse(typeof(eItemTypeId), strVal);
            }
            if (Dto.Param.TryGetValue(RewardAmountKey, out strVal))
            {
                Amount = int.Parse(strVal);
            }

            return b;
    }


    public override void OnEvent(EventDto eventDto)
    {
        // Guard against a second event after the reward has already been paid and the obstacle
        // marked for removal.
        if (pendingRemove) // already remove the opject 
            return;

        bool addResult = false;

        addResult = InventoryHelper.Add(data.player.Id, data.player.Inventory, data.GetInventoryMax(),RewardType, Amount, "Obstacle_OnEvent");
        
        // If the reward cannot be added, the method stops here, so the state stays unchanged and
        // pendingRemove stays false.
        if (addResult == false)
        {
            UniversalLogger.LogInfo("Error adding reward to inventory");
            return;
        }

        Representation.SpawnVfx(GameData.Instance.vfxResource.DefaultClearObstacle);
        MasterAudio.PlaySound(MasterAudio.SoundType.DEFAULT_ClearObstacle, this.WorldCentre);
        
        if (RewardType == eItemTypeId.ITY_CRYSTAL)
        {
            UIStatic.Instance.splashNotify.ShowCrystal(Amount);
            MasterAudio.PlaySound(MasterAudio.SoundType.ITY_CRYSTAL_Collect, this.WorldCentre); 
        }
        Dto.State = WorldEntityState.Idle;
        pendingRemove = true;
        // Clears the UI selection if it still points at this obstacle, which is about to be
        // removed.
        if (UIMain.Instance.GetCurrentBuilding() == this)
        {
            UIMain.Instance.OnSelectBuilding(null);
            UIMain.Instance.SelectBuilding(null);
        }

        AchievementHelper.RemoveStructureType(data.player.Progression, data.player.Achievement, this.type.ToString(), 1);
        AchievementHelper.RemoveStructureRepop(data.player.Progression, data.player.Achievement, this.assetId.ToString(), GameData.Instance.data.RepopPackData);
        UIMain.Instance.mission.CheckAllType(PlayerMissionTypeId.PAT_BUILD_REMOVE_STRUCTURE_REPOP);
        UIMain.Instance.UpdateAchievementCount();

        UIMain.Instance.Refresh();
    }

    public override bool CanFinishNow()
    {
        return false;
    }

    protected override void OnFinishNow(long ticksNow)
    {
        base.OnFinishNow(ticksNow);

        data.AddEvent(ticksNow, ticksNow);
        if ( UIMain.Instance.GetCurrentBuilding() == this)
        {
            UIMain.Instance.OnSelectBuilding(null);
            UIMain.Instance.SelectBuilding(null);
        }
    }

    public override bool OnCancel(long ticksNow)
    {
        // Refunds the level's clear cost by adding PayAmt of PayType back, and then drops the
        // pending event.
        BuildingLevelProperties prop = data.GetBuildingLevelProp(this.Level);
        InventoryHelper.Add(data.player.Id, data.player.Inventory, data.GetInventoryMax(), prop.PayType, prop.PayAmt, "Obstacle_OnCancel");

        Dto.State = WorldEntityState.Idle;
        data.InvalidateEvent();
        this.OnEventChanged();
        return true;
    } 

    public override void Collect()
    {
        BuildingLevelProperties prop = data.GetBuildingLevelProp(this.Level);

        // Refuses to start if paying would break the inventory cap for PayType. Only gold dust,
        // essence and rainbow essence get a specific message; other types log the MSG_NULL text.
        bool needMoreLimit = Player.Instance.UserState.InventoryMax.IsOverMax(prop.PayType, prop.PayAmt);
        if (needMoreLimit)
        {
            eLocalizationId msgErrorNoMore = eLocalizationId.MSG_NULL;

            switch(prop.PayType)
            {
                case eItemTypeId.ITY_GOLD_DUST:
                msgErrorNoMore = eLocalizationId.MSG_GEN_RESOURCE_CAP_FULL_GOLDDUST;
                break;
                   case eItemTypeId.ITY_ESSENCE:
                msgErrorNoMore = eLocalizationId.MSG_GEN_RESOURCE_CAP_FULL_ESSENCE;
                break;
                case eItemTypeId.ITY_RAINBOWESSENCE:
                msgErrorNoMore = eLocalizationId.MSG_GEN_RESOURCE_CAP_FULL_RAINBOW_ESSENCE;
                break;
            }

            UIStatic.Instance.logger.LogError(GameData.Instance.data.Localization.Get(msgErrorNoMore));
            return;
        }

        UIMain.Instance.fairyChecker.Check(this.OnFairyCheck_Finish);
    }
    public void OnFairyCheck_Finish(bool isSuccess)
    {
        // Second step of the Collect chain. It runs only after the fairy check succeeds and hands
        // over to the purchaser with the clear cost.
        if (!isSuccess) return;

        BuildingLevelProperties prop = data.GetBuildingLevelProp(this.Level);
        UniversalLogger.LogInfo("Required to clear "  +  prop.PayType + " " + prop.PayAmt);

        UIMain.Instance.purchaser.Check(prop.PayType, prop.PayAmt, OnResourceCheck_Finish);
    }

    public void SetContextualIcon(UIButtonClearObstacle clearBtn)
    {

      
        BuildingLevelProperties prop = data.GetBuildingLevelProp(this.Level);

        InventoryDto inventoryDto = Player.Instance.UserState.Dto.Inventory;
        // The button shows the cost dimmed when the current inventory cannot cover it.
        bool canDeduct = InventoryHelper.HasEnoughResource(prop.PayType, inventoryDto, prop.PayAmt);

        clearBtn.resourceLabel.Set(
            prop.PayType,
            prop.PayAmt,
            canDeduct ? UIResourceLabel.State.Normal : UIResourceLabel.State.Dimmed);
    }
    public override void SimulationUpdate(float dt)
    {
    }
    public override void TickUpdate(float dt)
    {

    }

    public void OnResourceCheck_Finish(bool isSuccess)
    {
        if (!isSuccess) return;

        BuildingLevelProperties prop = data.GetBuildingLevelProp(this.Level);
        // A negative amount deducts the clear cost.
        InventoryHelper.Add(data.player.Id, data.player.Inventory, data.GetInventoryMax(), prop.PayType, -prop.PayAmt,"Obstacle_OnResourceCheck_Finish");

        int timeInSeconds = prop.TotalBuildTimeSecs;
        // The event lasts TotalBuildTimeSecs. If it cannot be created, the cost just deducted is
        // added back and the obstacle stays as it was.
        if (!data.AddEvent(World.Instance.Clock.Ticks, timeInSeconds))
        {
            UniversalLogger.LogError("Unable to create collect event for obstacle");
            InventoryHelper.Add(data.player.Id, data.player.Inventory, data.GetInventoryMax(), prop.PayType, prop.PayAmt, "Obstacle_OnResourceCheck_Finish");
            return;
        }
        OnEventChanged();
        // The state changes only after the event exists, so CanClear, which needs Idle, turns
        // false while clearing is under way.
        Dto.State = WorldEntityState.Building;

        var cmd = new BuildingCollectCommandDto(Dto.Id);
        World.Instance.QueueCommand(cmd, World.Instance.Clock.Ticks);

        RefreshCommandButtons();
        UIMain.Instance.Refresh();

        if (AmbientCharacterManager.Instance != null)
        {
            // Asks the ambient manager, when present, to send a fairy character to this obstacle.
            AmbientCharacterManager.Instance.OnUnitRequested(this, eEntityAssetId.CBS_CHAR_NPC_FAIRY);
        }
    }

    public override bool CanClear()
    {
        return Dto.State == WorldEntityState.Idle;
    }
    public override bool IsRemove()
    {
        return pendingRemove;
    }
}
