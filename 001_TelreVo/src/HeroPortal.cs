/*
 * Runs hero upgrades from a building and shows the upgrading hero as a medal above it. mParamData
 * is pointed at data before each use, both when an upgrade starts and when its completion event
 * arrives. While the entity is BUSY, OnEvent completes the upgrade. It applies the event, cancels
 * the timers on the portal and the hero's throne, and logs any unlocked ability. It then refreshes
 * the UI and the medal and plays a sound.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class HeroPortal : BuildingEntity
{
	public UIUnitDeployedIcon unitMedalPrefab;
	public UIUnitDeployedIcon unitMedal {get; private set;}
	private HeroPortalParamData mParamData = new HeroPortalParamData();
	
	public bool OnUpgradeHero(eEntityAssetId heroId, long ticksNow)
	{
		mParamData.SetData(data);
		bool success = mParamData.OnUpgradeHero(heroId, ticksNow);
		if (success)
		{
			OnEventChanged();
			RefreshCommandButtons();
			UpdateUnitMedal();
		}
		return success;
	}
	
	/// <summary>
	/// Creates the medal once, on first use. UpdateUnitMedal and DisableUnitMedal call this first,
	/// so unitMedal is set after either of them.
	/// </summary>
	public void InitUnitMedal()
	{
		if (unitMedal == null)
		{
			GameObject o = Instantiate(unitMedalPrefab.gameObject) as GameObject;
			unitMedal = o.GetComponent<UIUnitDeployedIcon>();
			unitMedal.transform.parent = InGameUIAttachment.transform;
			unitMedal.SetActive(false);
			unitMedal.transform.localPosition = new Vector3(14f, 170f, -107f);
			unitMedal.transform.localEulerAngles = new Vector3(40f, 315f, 0f);
		}
	}
	
	public void UpdateUnitMedal()
	{
		InitUnitMedal();
		
		// The medal shows only in VISIT mode, and only while Param names an upgrading hero.
		if (World.Instance.mode != World.eMode.VISIT)
		{
			DisableUnitMedal();
			return;
		}
		
		eEntityAssetId upgradingHeroId = GetUpgradingHeroId();
		if (upgradingHeroId != eEntityAssetId.CBS_NULL)
		{
			if (unitMedal.activeSelf() == false)
				unitMedal.SetActive(true);
			
			unitMedal.SetChar(upgradingHeroId, 0, 1);
		}
		else
		{
			DisableUnitMedal();
		}
	}
	
	public void DisableUnitMedal()
	{
		InitUnitMedal();
		unitMedal.SetActive(false);
	}
	
	public override void SetRegenerateState()
	{
		base.SetRegenerateState();
		DisableUnitMedal();
	}
	
	protected override void InitializeVisualStartState (bool destroyRecovery = false)
	{
		base.InitializeVisualStartState (destroyRecovery);
		
		// A regenerating portal hides the medal; otherwise the medal follows the upgrade state.
		if (IsRegenerating())
		{
			DisableUnitMedal();
		}
		else
			UpdateUnitMedal();
	}
	
	public bool OnFinishUpgradeHeroNow(long ticksNow)
	{
        // Finish-now is only possible while a hero upgrade runs (BUSY). Otherwise it returns false
        // and charges nothing.
        if (data.entity.State != WorldEntityState.BUSY)
            return false;

		bool success = DeductFinishNowCost(ticksNow);
		if (success)
		{
			OnFinishNow(ticksNow);
		}
		return success;
	}
	
	public override void OnEvent (EventDto eventDto)
	{
		if (data.entity.State != WorldEntityState.BUSY)
		{
			base.OnEvent (eventDto);
		}
		else
		{
			// Read before the event is applied, so the id refers to the upgrade this event
			// completes.
			eEntityAssetId upgradingHeroId = GetUpgradingHeroId();
			mParamData.SetData(data);
			mParamData.OnEvent(World.Instance.Clock.Ticks);
			
			UIStatic.Instance.CancelTimer(this);
			
			if (upgradingHeroId != eEntityAssetId.CBS_NULL)
			{
				HeroThrone throne = World.Instance.GetHeroThrone(upgradingHeroId);
				if (throne != null)
				{
	                UIStatic.Instance.CancelTimer(throne);
					int level = throne.GetHeroLevel();
					CharacterLevelProperties curLevelProp = GameData.Instance.data.CharacterData.GetLevelProperties(upgradingHeroId, level);
					// When the throne's hero level unlocks a spell, the message is built from the
					// hero's name, the spell's name and its unlock level. The names are looked up
					// as MSG_NAME_ plus the enum name.
					if (curLevelProp != null && curLevelProp.unlockItemType == eItemTypeId.ITY_SPELL)
					{
					    TelreVo.Ninja.GameData.Localization dic = GameData.Instance.data.Localization;
                        string unlockMessage = dic.Get(eLocalizationId.MSG_GEN_HERO_ABILITY_GAIN_ACTIVE);
                        unlockMessage = string.Format(unlockMessage,dic.Get("MSG_NAME_" + upgradingHeroId),dic.Get("MSG_NAME_" + curLevelProp.unlockItem),curLevelProp.unlockItemLevel);
                        UIStatic.Instance.logger.LogInfo(unlockMessage);
					}
				}
			}
			
			UIMain.Instance.UpdateAchievementCount(); // Achievement
			UIMain.Instance.Refresh();
			RefreshCommandButtons();
			UpdateUnitMedal();
			
			// Sound
			MasterAudio.PlaySound(MasterAudio.SoundType.DEFAULT_TrainComp, WorldCentre);
            if (Dto.State == WorldEntityState.Completed)
            {
                SetUIAttachment(UIStatic.eLabelType.Timer, true);
            }
		}
	}
	
	public eEntityAssetId GetUpgradingHeroId()
	{
		// Param stores the hero as an enum name. A missing key yields CBS_NULL, which the callers
		// here treat as no upgrade running.
		if (Dto.Param.ContainsKey("UpgradingHeroId"))
		{
			return (eEntityAssetId) System.Enum.Parse(typeof(eEntityAssetId), Dto.Param["UpgradingHeroId"]);
		}
		return eEntityAssetId.CBS_NULL;
	}
}
