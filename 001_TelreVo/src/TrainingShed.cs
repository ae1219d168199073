/*
 * Training-shed building that keeps a troop-training queue in a cached TrainingShedParamData and
 * shows a medal icon for the troop at the head of that queue. Each queue change (building one
 * troop, finishing all, a timed event, a cancel, an upgrade start) fetches the param data, updates
 * it, saves it or refreshes the UI, and then shows or hides the medal. When an upgrade starts, the
 * tick is handed to the param data first. The upgrade-complete event and OnCancel restart
 * production from pd.UpgradeSaveTicks and then zero it. Initialize creates unitMedal, so it must
 * run before any medal method.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class TrainingShed : BuildingEntity
{
    public UIUnitDeployedIcon unitMedalPrefab;

    public UIUnitDeployedIcon unitMedal
    {
        get;
        private set;
    }

    /// <summary>
    /// Built on first use from Dto and data, then reused; nothing in this class clears it.
    /// </summary>
    TelreVo.Ninja.Game.Shared.TrainingShedParamData cacheParamData;
    public TelreVo.Ninja.Game.Shared.TrainingShedParamData GetParamData()
    {
        if (cacheParamData != null)
        {
            return cacheParamData;
        }

        TelreVo.Ninja.Game.Shared.TrainingShedParamData pd = TelreVo.Ninja.Game.Shared.TrainingShedParamData.Create(this.Dto);
        pd.SetData(this.data);

        cacheParamData = pd;

        return pd;
    }

    public override bool CheckAndResetEventFlowFlag()
    {
        return true;
    }

    protected override bool HasActionLabel()
    {
        return true;
    }

    /// <summary>
    /// Regeneration hides the medal, and OnRegenerated restores the timer label and the medal
    /// afterwards.
    /// </summary>
    public override void SetRegenerateState()
    {
        base.SetRegenerateState();
        DisableUnitMedal();
    }

    protected override void OnRegenerated(Entity entity)
    {
        base.OnRegenerated(entity);
        ReenableTimer();
    }

    private void ReenableTimer()
    {
        TelreVo.Ninja.Game.Shared.TrainingShedParamData pd = GetParamData();
        if (pd != null)
        {
            // The remaining seconds of the first troop become an absolute end tick. With 90 s left
            // at tick T, the end is T plus 900,000,000 ticks, since one TimeSpan tick is 100 ns.
            float queueLeftSecs = pd.GetFirstTroopTrainingLeftTime(World.Instance.Clock.Ticks);
            if (queueLeftSecs > 0.0f)
            {
                long startTime = World.Instance.Clock.Ticks;
                long endTime = startTime + TimeSpan.FromSeconds(queueLeftSecs).Ticks;
                SetUIAttachment(UIStatic.eLabelType.Timer, true, endTime, pd.GetCurrentTrainingTimeStarted(), null, null, null);

                UpdateUnitMedal(pd);
            }
            else
            {
                // An empty queue still sets the timer label, with zero start and end; the medal is
                // not touched on this path.
                SetUIAttachment(UIStatic.eLabelType.Timer, true, 0, 0, null, null, null);
            }
        }
    }

    public override void Initialize(WorldEntityDto serverData)
    {
        base.Initialize(serverData);

        // A medal instance is made per shed under the UI attachment and kept hidden. It is shown
        // only when the entity is already Ready.
        GameObject go = UnityEngine.Object.Instantiate(unitMedalPrefab.gameObject) as GameObject;
        unitMedal = go.GetComponent<UIUnitDeployedIcon>();
        unitMedal.transform.parent = InGameUIAttachment.transform;
        unitMedal.SetActive(false);

        unitMedal.transform.localPosition = new Vector3(0, 135, -65);
        unitMedal.transform.localEulerAngles = new Vector3(40, 315, 0);

        if (serverData.State == WorldEntityState.Ready)
        {
            UpdateUnitMedal();
        }
    }

    /// <summary>
    /// isAdd true queues one troop of troopsId and false removes one. A rejection by the character
    /// check or by the param data returns false before any UI update.
    /// </summary>
    public bool OnBuildTroops(long ticksNow, eEntityAssetId troopsId, bool isAdd)
    {
        if (!data.CanCharactersTrainOrDonate(troopsId))
        {
            return false;
        }

        TrainingShedParamData pd = GetParamData();
        if (pd == null)
        {
            data.LogError("TrainingShed OnBuildTroops: Cannot get ParamData id:" + data.entity.Id);
            return false;
        }

        bool isSuccessful = pd.OnBuildTroops(ticksNow, troopsId, isAdd ? 1 : -1);
        if (!isSuccessful)
        {
            return false;
        }

        // Only after a successful change are events, the troops panel and the medal refreshed.
        OnEventChanged();

        UIMain.Instance.troops.Refersh();

        UpdateUnitMedal(pd);
        return true;
    }

    public override void OnSelected(bool hideArrows)
    {
        base.OnSelected(hideArrows);

        UpdateUnitMedal();
    }

    /// <summary>
    /// Completes the whole queue for crystals. The cost is computed at the current tick, and CanAdd
    /// checks that the negative amount fits before Add deducts it. Crystals are deducted before
    /// pd.OnBuildAll runs.
    /// </summary>
    public bool OnBuildAll()
    {
        TrainingShedParamData pd = GetParamData();
        if (pd == null)
        {
            Console.WriteLine("TrainingShed OnBuildAll: Cannot get ParamData id:" + data.entity.Id);
            return false;
        }

        TransactionData txData = Player.Instance.UserState.Transaction;

        int crystalCost = pd.GetTotalCrystalCost(World.Instance.Clock.Ticks);
        PlayerDto dtoPlayer = data.player;
        InventoryMax max = Player.Instance.UserState.InventoryMax;
        if (!InventoryHelper.CanAdd(dtoPlayer.Id, dtoPlayer.Inventory, max, eItemTypeId.ITY_CRYSTAL, -crystalCost, false))
        {
            return false;
        }

        if (!InventoryHelper.Add(dtoPlayer.Id, dtoPlayer.Inventory, max, eItemTypeId.ITY_CRYSTAL, -crystalCost, "TrainingShed_OnBuildAll", false, txData.UserId, txData.GameCenterId))
        {
            return false;
        }

        // Save the list for AmbientCharacter use
        List<eEntityAssetId> allUnits = new List<eEntityAssetId>();
        foreach (TrainingShedParamData.Node node in pd.TroopsList)
        {
            // A node with Count 3 adds its Id three times, so the ambient manager later gets one
            // notification per unit.
            for (int i = 0; i < node.Count; ++i)
            {
                allUnits.Add(node.Id);
            }
        }

        bool isSuccessful = pd.OnBuildAll();
        if (isSuccessful)
        {
            //Refresh events to display the latest status
            data.InvalidateEvent();
            OnEventChanged();
            UIMain.Instance.Refresh();

            UIStatic.Instance.logger.LogInfo(GameData.Instance.data.Localization.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_TROOP_SPEED_UP_SUCCESS));

            if (AmbientCharacterManager.Instance != null)
            {
                foreach (eEntityAssetId id in allUnits)
                {
                    AmbientCharacterManager.Instance.OnUnitCreated(this, id);
                }
            }

            //Disable unit deployed icon
            DisableUnitMedal();
        }

        return isSuccessful;
    }

    public void UpdateUnitMedal()
    {
        TrainingShedParamData pd = GetParamData();
        UpdateUnitMedal(pd);
    }

    /// <summary>
    /// Shows the troop at the head of the queue only in NORMAL mode; an empty queue or any other
    /// mode hides the medal. pd must be non-null.
    /// </summary>
    public void UpdateUnitMedal(TrainingShedParamData pd)
    {
        TrainingShedParamData.Node data = pd.GetFirstData();
        if (data != null && World.Instance.mode == World.eMode.NORMAL) // only appears in normal mode
        {
            if (!unitMedal.activeSelf())
            {
                unitMedal.SetActive(true);
            }
            unitMedal.SetChar(data.Id, 0, 1);
        }
        else
        {
            DisableUnitMedal();
        }
    }

    public void DisableUnitMedal()
    {
        unitMedal.SetActive(false);
    }

    /// <summary>
    /// A null param data hides the medal and returns. A non-Ready state gets base handling, plus
    /// restarted production when upgrading. A Ready state treats the event as training progress.
    /// </summary>
    public override void OnEvent(EventDto eventDto)
    {
        TrainingShedParamData pd = GetParamData();
        if (pd == null)
        {
            DisableUnitMedal();

            Console.WriteLine("TrainingShed OnEvent: Cannot get ParamData id:" + data.entity.Id);
            return;
        }

        if (data.entity.State != WorldEntityState.Ready)
        {
            if (data.entity.State == WorldEntityState.Upgrading)
            {
                // Should call base first, so it will give event reward whenever it is completed.
                base.OnEvent(eventDto);
                data.InvalidateEvent();
                OnEventChanged();

                // Production resumes from the ticks saved when the upgrade paused training, and
                // the saved value is zeroed so a second restart cannot reuse it.
                pd.StartProcuceTroops(World.Instance.Clock.Ticks, pd.UpgradeSaveTicks);
                pd.UpgradeSaveTicks = 0;
                pd.Save();

                OnEventChanged(); // For updating vfx, etc

                UpdateUnitMedal(pd);
            }
            else
            {
                base.OnEvent(eventDto);
                data.InvalidateEvent();
                OnEventChanged();
            }

            return;
        }

        // The head troop is read before pd.OnEvent runs, so the ambient manager is told about the
        // queue head as it stood when the event fired.
        TrainingShedParamData.Node node = pd.GetFirstData();
        if (node != null && AmbientCharacterManager.Instance != null)
        {
            AmbientCharacterManager.Instance.OnUnitCreated(this, node.Id);
        }

        pd.OnEvent(eventDto.TicksTrigger, World.Instance.Clock.Ticks);
        pd.Save();

        OnEventChanged(); // For updating vfx, etc

        UpdateUnitMedal(pd);

        // Refresh events to display the latest status
        UIMain.Instance.Refresh();
    }

    /// <summary>
    /// Worked example with a 60 s build time and a boost multiplier of 2: a boost active now gives
    /// 30. Otherwise, if boosting has a cost, the code checks whether a boost was active 30 s
    /// before the event trigger, and returns 30 if so. Any other case gives 60. The divisor is the
    /// function data's boostMultiplier, not the value that GetBoostMultiplier returns.
    /// </summary>
    public float GetFirstTroopTrainingTime(TrainingShedParamData pd)
    {
        TrainingShedParamData.Node node = pd.GetFirstData();
        if (node == null)
        {
            return 0.0f;
        }

        BuildingFunctionData.Data funcData = GetBuildFuncData();
        float buildTime = pd.GetBuildTimeSec(node.Id, data);

        // If speedup was not yet applied, might want to double check
        EventDto eventDto = data.FindEvent();
        if (eventDto == null)
        {
            return buildTime;
        }

        long ticksNow = World.Instance.Clock.Ticks;
        if (data.GetBoostMultiplier(ticksNow) > 1.0f)
        {
            return buildTime / funcData.boostMultiplier;
        }

        if (data.GetBoostCost() > 0)
        {
            float boostTime = buildTime / funcData.boostMultiplier;
            long triggerTicksAsStart = eventDto.TicksTrigger - TimeSpan.FromSeconds(boostTime).Ticks;
            if (data.GetBoostMultiplier(triggerTicksAsStart) > 1.0f)
            {
                return boostTime;
            }
        }

        return buildTime;
    }

    public override bool OnCancel(long ticksNow)
    {
        bool isSuccess = base.OnCancel(ticksNow);
        // Only a shed above level 0 restarts production after a successful cancel.
        if (isSuccess && this.Dto.Level > 0)
        {
            TrainingShedParamData pd = GetParamData();
            pd.StartProcuceTroops(World.Instance.Clock.Ticks, pd.UpgradeSaveTicks);
            pd.UpgradeSaveTicks = 0;
            pd.Save();

            UpdateUnitMedal(pd);
        }

        return isSuccess;
    }

    public override bool OnStartUpgrade(long ticksNow)
    {
        TrainingShedParamData pd = GetParamData();
        if (pd == null)
        {
            Console.WriteLine("TrainingShed OnEvent: Cannot get ParamData id:" + data.entity.Id);
            return false;
        }

        // The param data hears about the upgrade before the base call. If the upgrade fails, the
        // saved ticks are zeroed. The data is saved and the medal hidden either way.
        pd.OnStartUpgrade(ticksNow);

        bool success = base.OnStartUpgrade(ticksNow);
        if (!success)
        {
            // Cannot upgrade, reset this setting because we pause the training
            pd.UpgradeSaveTicks = 0;
        }

        pd.Save();

        DisableUnitMedal();
        return success;
    }
}
