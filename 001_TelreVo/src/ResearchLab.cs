/*
 * Drives a research building. The in-progress research lives in a ResearchLabParamData object that
 * GetParamData rebuilds from the Dto on each call. A floating medal child object shows the
 * character or spell being researched, and it is hidden outside normal world mode, during
 * regeneration and upgrades. Starting research, its timed completion in OnEvent, and paid
 * completion in FinishResearchNow all go through the param data and then refresh the event, the
 * command buttons and the medal. Listeners on OnCharResearchCompleted hear about finished
 * character research with the new level.
 */
using System.Collections;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;
using System;

public class ResearchLab : BuildingEntity
{
    public UIUnitDeployedIcon unitMedalPrefab;
    public delegate void onCharResearchCompleted(eEntityAssetId typeId, int newLevel);
    /// <summary>
    /// Called from NotifyOnComplete with the character asset and the level it reaches. It is only
    /// invoked for character research.
    /// </summary>
    public onCharResearchCompleted OnCharResearchCompleted = null;
    public UIUnitDeployedIcon unitMedal { get; private set; }

    public ResearchLabParamData GetParamData()
    {
        ResearchLabParamData pd = ResearchLabParamData.Create(Dto);
        pd.SetData(data);
        return pd;
    }

    protected override bool HasActionLabel()
    {
        return true;
    }

    public override void Initialize(WorldEntityDto serverData)
    {
        base.Initialize(serverData);
        // The medal is cloned from the prefab, parented under the in-game UI attachment and
        // hidden. It is shown right away only if the lab was loaded mid-research, in the
        // Collecting state.
        GameObject unitMedalPrefabClone = Instantiate(unitMedalPrefab.gameObject) as GameObject;
        unitMedal = unitMedalPrefabClone.GetComponent<UIUnitDeployedIcon>();
        unitMedal.transform.parent = InGameUIAttachment.transform;
        unitMedal.SetActive(false);
        unitMedal.transform.localPosition = new Vector3(0, 190, -67);
        unitMedal.transform.localEulerAngles = new Vector3(0 + 40, 180 + 135, 0);

        if (serverData.State == WorldEntityState.Collecting)
        {
            UpdateUnitMedal();
        }
    }

    public void UpdateUnitMedal()
    {
        ResearchLabParamData pd = GetParamData();
        UpdateUnitMedal(pd);
    }

    public void UpdateUnitMedal(ResearchLabParamData pd)
    {
        // Outside normal world mode the medal is always hidden, whatever is being researched.
        if (World.Instance.mode != World.eMode.NORMAL)
        {
            DisableUnitMedal();
            return;
        }

        // The research type picks the icon: characters use SetChar, spells use SetOrb, and
        // anything else, including no research, hides the medal.
        if (pd.currentResearchType == (ushort)eItemTypeId.ITY_CHAR)
        {
            eEntityAssetId eId = (eEntityAssetId)pd.currentResearchItemId;

            if (!unitMedal.activeSelf())
            {
                unitMedal.SetActive(true);
            }
            unitMedal.SetChar(eId, 0, 1);
        }
        else if (pd.currentResearchType == (ushort)eItemTypeId.ITY_SPELL)
        {
            eSpellId eId = (eSpellId)pd.currentResearchItemId;

            if (!unitMedal.activeSelf())
            {
                unitMedal.SetActive(true);
            }
            unitMedal.SetOrb(eId, 0, 1);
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

    IEnumerator ReenableTimerCR()
    {
        yield return new WaitForSeconds(2.0f);
        ReenableTimer();
    }

    /// <summary>
    /// Rebuilds the timer label after regeneration has cleared it. Remaining seconds become ticks
    /// through TimeSpan, so 90 seconds adds 900,000,000 ticks to the clock. Zero or less shows an
    /// empty timer.
    /// </summary>
    void ReenableTimer()
    {
        ResearchLabParamData pd = GetParamData();
        if (pd != null)
        {
            float remainingTime = pd.GetCurrentResearchTimeLeft(World.Instance.Clock.Ticks);
            if (remainingTime > 0)
            {
                long trigger = World.Instance.Clock.Ticks + TimeSpan.FromSeconds(remainingTime).Ticks;
                SetUIAttachment(UIStatic.eLabelType.Timer, true, trigger, pd.GetCurrentResearchTimeStarted(), null, null, null);

            }
            else
            {
                SetUIAttachment(UIStatic.eLabelType.Timer, true, 0, 0, null, null, null);
            }
            UpdateUnitMedal(pd);
        }
    }

    public override void OnEvent(EventDto eventDto)
    {
        // Only a Collecting lab treats the event as research completion. Other states fall through
        // to the base handling, and the medal is hidden.
        if (data.entity.State == WorldEntityState.Collecting)
        {
            ResearchLabParamData pd = GetParamData();
            if (pd == null)
            {
                UniversalLogger.LogInfo("ResearchLab OnEvent: Cannot get ParamData id:" + data.entity.Id);
                return;
            }
            // The listener is notified before pd.OnEvent runs, so the level it reads is the stored
            // one before completion is applied.
            NotifyOnComplete(pd);
            pd.OnEvent();
            UpdateUnitMedal(pd);
            RefreshCommandButtons();
            MasterAudio.PlaySound(MasterAudio.SoundType.DEFAULT_TrainComp, this.WorldCentre);

            // Cancel the timer set in the queue, incase we fast track
            UIStatic.Instance.CancelTimer(this);

            // reset timer if event change to next
            if (Dto.State == WorldEntityState.Idle)
            {
                SetUIAttachment(UIStatic.eLabelType.Timer, true, 0, 0, null, null, null);
            }
        }
        else
        {
            base.OnEvent(eventDto);
            DisableUnitMedal();
        }
    }

    void NotifyOnComplete(ResearchLabParamData param)
    {
        if (OnCharResearchCompleted == null)
            return;

        if (param.currentResearchType == (ushort)eItemTypeId.ITY_CHAR)
        {
            eEntityAssetId type = (eEntityAssetId)param.currentResearchItemId;

            // The troop level array is indexed from the first character id. With id
            // CharactersFirst+3 and a stored level of 2, listeners receive level 3.
            int index = param.currentResearchItemId - (int)eEntityAssetIdEnums.CharactersFirst;
            ResearchStateDto researchState = data.player.Inventory.ResearchState;
            OnCharResearchCompleted(type, researchState.TroopsLevel[index] + 1);
        }

        UpdateUnitMedal(param);
    }

    // Spend the crystal to fninish research immediately
    public bool FinishResearchNow(long ticksNow)
    {
        // Without a pending event there is nothing to speed up, so nothing is charged and the
        // method returns false.
        EventDto eventDto = data.FindEvent();

        if (eventDto == null)
        {
            return false;
        }

        // The cost comes from the ticks left between now and the event trigger. It is paid before
        // the event is invalidated, so research that cannot be paid keeps running.
        int crystalAmt = CrystalHelper.CalculateSpeedupCost(ticksNow, eventDto.TicksTrigger);

        // deduct the crystal cost
        bool Success = data.InventoryAdd(eItemTypeId.ITY_CRYSTAL, -crystalAmt, "ResearchLab_FinishResearchNow");
        if (!Success)
        {
            return false;
        }

        // invalidate event
        data.InvalidateEvent(eventDto);

        ResearchLabParamData pd = GetParamData();
        if (pd == null)
        {
            UniversalLogger.LogInfo("OnFinishNow OnEvent: Cannot get ParamData id:" + data.entity.Id);
            return false;
        }

        NotifyOnComplete(pd);
        Success = pd.OnEvent();
        // The lab goes back to Idle only if the param data accepted completion. The medal is
        // hidden in both cases.
        if (Success)
        {
            Dto.State = WorldEntityState.Idle;
            OnEventChanged();
            RefreshCommandButtons();
            MasterAudio.PlaySound(MasterAudio.SoundType.DEFAULT_TrainComp, this.WorldCentre);
        }

        DisableUnitMedal();
        return Success;

    }

    public bool CanResearchSpell(eSpellId spellId)
    {
        ResearchLabParamData param = GetParamData();
        SpellRequireProperties spellProp;
        // Returns only the yes/no answer; the requirement details from the out parameter are
        // discarded.
        return param.CanResearchSpell(spellId, out spellProp);
    }

    public bool CanResearchChar(eEntityAssetId assetId)
    {
        ResearchLabParamData param = GetParamData();
        CharacterRequireProperties charProp;
        return param.CanResearchChar(assetId, out charProp);
    }

    /// <summary>
    /// Param data validates and starts the research. The event, buttons and medal are refreshed
    /// only if it succeeds.
    /// </summary>
    public bool ResearchChar(long ticksNow, eEntityAssetId assetId)
    {
        ResearchLabParamData param = GetParamData();
        bool success = param.OnResearchChar(ticksNow, assetId);
        if (success)
        {
            OnEventChanged();
            RefreshCommandButtons();
            UpdateUnitMedal(param);
        }
        return success;
    }

    public bool ResearchSpell(long ticksNow, eSpellId spellId)
    {
        ResearchLabParamData param = GetParamData();
        bool success = param.OnResearchSpell(ticksNow, spellId);
        if (success)
        {
            OnEventChanged();
            RefreshCommandButtons();
            UpdateUnitMedal(param);
        }
        return success;
    }

    public override bool OnStartUpgrade(long ticksNow)
    {
        // The medal is hidden before the base upgrade starts.
        DisableUnitMedal();
        return base.OnStartUpgrade(ticksNow);
    }
}
