/*
 * Drives a spell-crafting building. Its state is a queue of spells serialized as JSON in the
 * entity's Param dictionary. GetParamData deserializes a new SpellForgeParamData on each call, so
 * every mutating path calls pd.Save after a successful change and then refreshes the event, the
 * medal and the UI. Command buttons are refreshed only when the entity state changed during the
 * operation. A medal object shows the spell at the head of the queue, and
 * GetFirstSpellTrainingTime estimates that spell's duration, allowing for a speed boost.
 */
using System;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using JsonFx.Json;

using UnityEngine;

public class SpellForge : BuildingEntity
{
    public UIUnitDeployedIcon unitMedalPrefab;

    public UIUnitDeployedIcon unitMedal { get; private set; }

    public SpellForgeParamData GetParamData()
    {
        SpellForgeParamData pd = null;
        // A missing key yields an empty param object rather than null, so the null checks in the
        // callers never fire for this path.
        if (this.Dto.Param.ContainsKey(SpellForgeParamData.name))
        {
            string str = this.Dto.Param[SpellForgeParamData.name];
            pd = JsonReader.Deserialize<SpellForgeParamData>(str);
        }
        else
        {
            pd = new SpellForgeParamData();
        }
        pd.SetData(data);
        return pd;
    }


    protected override bool HasActionLabel()
    {
        return true;
    }

    // regenerate sp overlay will erase the current label so re enable timer labal
    public override bool CheckAndResetEventFlowFlag()
    {
        // always try to reset
        return true;
    }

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

    public override void Initialize(WorldEntityDto serverData)
    {

        base.Initialize(serverData);
        GameObject unitMedalPrefabClone = Instantiate(unitMedalPrefab.gameObject) as GameObject;
        unitMedal = unitMedalPrefabClone.GetComponent<UIUnitDeployedIcon>();
        unitMedal.transform.parent = InGameUIAttachment.transform;
        unitMedal.SetActive(false);
        unitMedal.transform.localPosition = new Vector3(0, 135, -65);
        unitMedal.transform.localEulerAngles = new Vector3(0 + 40, 180 + 135, 0);

        if (serverData.State == WorldEntityState.Collecting)
        {
            UpdateUnitMedal();
        }
    }

    void ReenableTimer()
    {
        SpellForgeParamData pd = GetParamData();
        if (pd != null)
        {
            // Unlike the research lab, the medal is refreshed only while training time remains.
            float remainingTime = pd.GetFirstSpellTrainingLeftTime(World.Instance.Clock.Ticks);
            if (remainingTime > 0)
            {
                long trigger = World.Instance.Clock.Ticks + TimeSpan.FromSeconds(remainingTime).Ticks;
                SetUIAttachment(UIStatic.eLabelType.Timer, true, trigger, pd.GetCurrentSpellTimeStarted(), null, null, null);
                UpdateUnitMedal(pd);
            }
            else
            {
                SetUIAttachment(UIStatic.eLabelType.Timer, true, 0, 0, null, null, null);
            }
        }
    }

    public void UpdateUnitMedal()
    {
        SpellForgeParamData pd = GetParamData();
        if (pd != null)
        {
            UpdateUnitMedal(pd);
        }
        else
        {
            DisableUnitMedal();
        }
    }

    public void UpdateUnitMedal(SpellForgeParamData pd)
    {
        // Only the first queued spell is shown; an empty queue or a non-normal world mode hides
        // the medal.
        if (pd.BuildQueue.Count == 0 || World.Instance.mode != World.eMode.NORMAL)
        {
            DisableUnitMedal();
            return;
        }

        if (!unitMedal.activeSelf())
        {
            unitMedal.SetActive(true);
        }

        unitMedal.SetOrb(pd.BuildQueue[0].Id, 0, 1);
    }

    public void DisableUnitMedal()
    {
        unitMedal.SetActive(false);
    }

    public bool BuildSpell(eSpellId spellId, long ticksNow)
    {
        // Capture the state first so that button refresh happens only when the operation changes
        // it.
        WorldEntityState oldState = Dto.State;
        SpellForgeParamData pd = GetParamData();

        bool success = pd.OnBuildSpell(spellId, ticksNow);
        if (success)
        {
            pd.Save();
            OnEventChanged();
            UpdateUnitMedal(pd);
        }

        if (oldState != Dto.State)
        {
            RefreshCommandButtons();
        }

        UIMain.Instance.Refresh();
        return success;
    }

    public bool RemoveSpell(eSpellId spellId, long ticksNow)
    {
        WorldEntityState oldState = Dto.State;
        SpellForgeParamData pd = GetParamData();
        bool success = pd.OnRemoveSpell(spellId, ticksNow);
        if (success)
        {
            pd.Save();
            OnEventChanged();
            DisableUnitMedal();
        }

        if (oldState != Dto.State)
        {
            RefreshCommandButtons();
        }

        UIMain.Instance.Refresh();
        return success;
    }

    public bool FinishBuildingAll()
    {
        SpellForgeParamData pd = GetParamData();
        // Finishing everything goes through the player's transaction state;
        // GetFinishAllCrystalCost reports the matching price at the current clock.
        bool success = pd.OnFinishBuildingAll(World.Instance.Clock.Ticks, Player.Instance.UserState.Transaction);
        if (success)
        {
            pd.Save();
            OnEventChanged();
            RefreshCommandButtons();
            MasterAudio.PlaySound(MasterAudio.SoundType.DEFAULT_ChainLightning, this.WorldCentre);

            DisableUnitMedal();
        }

        UIMain.Instance.Refresh();
        return success;
    }
    public int GetFinishAllCrystalCost()
    {
        SpellForgeParamData pd = GetParamData();
        return pd.GetTotalCrystalCost(World.Instance.Clock.Ticks);
    }

    public override bool IsCollectTypeFull()
    {
        return IsFull();
    }
    public bool IsFull()
    {
        SpellForgeParamData pd = GetParamData();
        return pd.IsFull();
    }

    public override void OnEvent(EventDto eventDto)
    {
        // Only a Collecting forge handles the event as spell completion; every other state is
        // passed to the base class.
        if (data.entity.State != WorldEntityState.Collecting)
        {
            base.OnEvent(eventDto);
            return;
        }


        WorldEntityState oldState = Dto.State;
        SpellForgeParamData pd = GetParamData();
        // The param data gets both the event's trigger time and the current clock time.
        pd.OnEvent(data, eventDto.TicksTrigger, World.Instance.Clock.Ticks);
        pd.Save();
        OnEventChanged();
        UpdateUnitMedal(pd);
        MasterAudio.PlaySound(MasterAudio.SoundType.DEFAULT_ChainLightning, this.WorldCentre);

        if (oldState != Dto.State)
        {
            RefreshCommandButtons();
        }

        UIMain.Instance.UpdateAchievementCount();
        UIMain.Instance.Refresh();
    }
    
    public float GetFirstSpellTrainingTime(SpellForgeParamData pd)
    {
        // Returns the full build time of the queue head, not the time left, and 0 when the queue
        // is empty.
        if (pd.BuildQueue.Count <= 0)
        {
            return 0;
        }

        BuildingFunctionData.Data ullData = data.GetBuildFunData();
        long ticksNow = World.Instance.Clock.Ticks;

        int buildTotalTime = 0;
        ResearchHelper.GetSpellBuildTimeSecs(pd.BuildQueue[0].Id, data.GetGameData().SpellData, data.player.Inventory.ResearchState, out buildTotalTime);
        float timeLeft = (float) buildTotalTime;

        EventDto s = data.FindEvent();
        if (s == null)
        {
            return timeLeft;
        }

        // If a boost is active now, the build time is divided by the configured multiplier: 60
        // seconds with a multiplier of 2 gives 30.
        if (data.GetBoostMultiplier(ticksNow) > 1.0f)
        {
            return timeLeft / ullData.boostMultiplier;
        }

        // When a boost can be bought, the method checks whether the boost is active at the point
        // where a boosted build would start (the trigger minus the boosted duration). If it is,
        // the boosted time is returned.
        if (data.GetBoostCost() > 0)
        {
            float predictedWithBoostTime = timeLeft / ullData.boostMultiplier;

            long predictedWithBoostTicks = s.TicksTrigger - TimeSpan.FromSeconds(predictedWithBoostTime).Ticks;
            if (data.GetBoostMultiplier(predictedWithBoostTicks) > 1.0f)
            {
                return predictedWithBoostTime;
            }
        }

        return timeLeft;
    }

}
