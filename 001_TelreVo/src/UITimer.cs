/*
 * Countdown and status widget attached to a building. Show records the building, start ticks and a
 * padded target, then plays the fade-in. A one-second repeating PerSecondUpdate, started in Start
 * and cancelled in OnDestroy, redraws the label and progress bar and calls Refresh when the icon
 * falls out of step with the building's state. When the target passes, the timeout callback runs.
 * Refresh chooses a per-building routine by type or asset id, and each routine sets the status
 * text or resource icon. Hide plays the fade-out, and OnAnimationEnd destroys the object once that
 * clip has ended.
 */
using System;
using UnityEngine;
using TelreVo;
using TelreVo.Ninja;
using TelreVo.Ninja.Game;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;
using TelreVo.Ninja.Net;

[RequireComponent(typeof(Animation))]
public class UITimer : MonoBehaviour
{
	private BuildingEntity parent;
	private long	targetTicks;
	private long	startTicks;
	
	private void Start()
	{
		InvokeRepeating("PerSecondUpdate", 0f, 1f);
	}
	
	private void OnDestroy()
	{
		CancelInvoke();	
	}
	
	public UITextMeshShadow label;
	public UIBuildingStatus status;
	public UIProgressBar progress;
	public exSpriteBorder progressBar;
	public AnimationClip fadeInClip;
	public AnimationClip fadeOutClip;
	public UIInGameButton bgInfo;
	public UIInGameButton bgAlert;
	
	private WorldEntityState iconState;
	private TimerTimeoutCallback OnTimeout { get; set; }
	
	
	public void Show(BuildingEntity parent, Transform attachment, long targetTicksParam, long startTicksParam, TimerTimeoutCallback timeoutCallback = null)
	{
		SetParent(parent, attachment);
		
		// A target of zero or less starts no countdown: the label and progress bar are not
		// activated, and the previous target stays in place.
		if(targetTicksParam > 0)
		{
			// WARNING: timeout by 1 second
			targetTicks = targetTicksParam + TimeSpan.FromSeconds(1).Ticks;
			startTicks = startTicksParam;
			
			progress.SetActive(true);
			label.SetActive(true);
			SetBarColors();
		}
		
		OnTimeout = timeoutCallback;
		if(fadeInClip != null)
		{
			animation.clip = fadeInClip;
			animation.Play();	
		}
		
		// Because NONE rarely matches the building's state, the first per-second tick usually
		// calls Refresh.
		iconState = WorldEntityState.NONE;
	}
	
	// NOTE: apply sprite colors here if needed.
	private void UpdateBarColors()
	{
		// Shifts the color from red to green as the countdown runs; halfway through it is (0.5,
		// 0.5, 0). Color.Lerp clamps the fraction to 0–1.
		progressBar.color = Color.Lerp(Color.red, Color.green, 
		                               (float)(World.Instance.Clock.Ticks - startTicks) /
		                               (float)(targetTicks - startTicks));
	}
	private void SetBarColors()
	{
		// Building and producing states get fixed colors; any other state keeps the current color.
		if(parent.Dto.State == WorldEntityState.BUILDING)
		{
			progressBar.color = new Color(0.333f, 0.843f, 0.105f);
		}
		else if(parent.Dto.State == WorldEntityState.PRODUCING)
		{
			progressBar.color = new Color(0.956f, 0.596f, 0.027f);
		}
	}
	
	public bool IsIconStatusVisible()
	{
		return status.gameObject.activeSelf;
	}
		
	public void ShowTrainingShed()
	{
		if(parent.Dto.State == WorldEntityState.ALIVE)
		{
			status.gameObject.SetActive(true);
			status.SetStatusText(eLocalizationId.MSG_GEN_BUILDING_TEXT_TRAIN);
		}
		else if(parent.Dto.State == WorldEntityState.COOLDOWN)
		{
			status.gameObject.SetActive(true);
			status.SetStatusText(eLocalizationId.MSG_GEN_BUILDING_TEXT_ALERT);
		}
	}
	
	public void ShowResearchLab()
	{
		if(parent.Dto.State == WorldEntityState.ALIVE)
		{
			status.gameObject.SetActive(true);
			status.SetStatusText(eLocalizationId.MSG_GEN_BUILDING_TEXT_RESEARCH);
		}
	}
	
	public void ShowHeroPortal()
	{
		if(parent.Dto.State == WorldEntityState.ALIVE)
		{
			status.gameObject.SetActive(true);
			status.SetStatusText(eLocalizationId.MSG_GEN_BUILDING_TEXT_GUARDIANS);
		}
	}
	
	public void ShowSpellForge()
	{
		if(parent.Dto.State == WorldEntityState.ALIVE ||
		   parent.Dto.State == WorldEntityState.BUILDING)
		{
			status.gameObject.SetActive(true);
			
			eLocalizationId localizationId = parent.IsCollectTypeFull()
				? eLocalizationId.MSG_GEN_BUILDING_TEXT_FULL
				: eLocalizationId.MSG_GEN_BUILDING_TEXT_PRODUCE;
			
			status.SetStatusText(localizationId);
		}
	}
	
	public void ShowGuildFort()
	{
		if(!gameObject.activeSelf)
			return;
		
		// Stops before showing anything while the fort is destroyed or being built, the player has
		// no guild, or the fort is cooling down.
		if( parent.Dto.State == WorldEntityState.DESTROYED ||
		   parent.Dto.State == WorldEntityState.BUILDING)
			return;
		
		if(!PlayerDtoHelper.IsInGuild(Player.Instance.UserState.Summary))
			return;
		
		if( ((GuildFort)parent).isCooldown)
			return;
		
		if(!status.gameObject.activeSelf) status.gameObject.SetActive(true);
		
		// The fort counts as full when the guild's remaining troop capacity for this fort's level
		// is exactly zero.
		bool isFull = 
			InventoryHelper.GuildRemainTroopsCapacity(Player.Instance.UserState.Dto.Inventory
			                                          , World.Instance.Dto
			                                          , GameData.Instance.data
			                                          , parent.Level) == 0;
		
		eLocalizationId localizationId = isFull
			? eLocalizationId.MSG_GEN_BUILDING_TEXT_FULL
			: eLocalizationId.MSG_GEN_BUILDING_TEXT_DONATE;
		
		status.SetStatusText(localizationId);
	}
	
	public void ShowArmyFort()
	{
		// The full label appears only while the fort is alive; in every other case the status is
		// hidden.
		bool isFull = parent.data.RemainTroopsCapacity() <= 0U
			&& parent.Dto.State == WorldEntityState.ALIVE;
		
		if(isFull)
		{
			status.gameObject.SetActive(true);
			
			eLocalizationId localizationId = eLocalizationId.MSG_GEN_BUILDING_TEXT_FULL;
			
			status.SetStatusText(localizationId);
		}
		else
		{
			status.gameObject.SetActive(false);
		}
	}
	
	public void ShowModeResource()
	{
		// The countdown label shows only while the building is being built or regenerating.
		if(parent.Dto.State == WorldEntityState.BUILDING ||
		   parent.IsRegenerating())
		{
			label.gameObject.SetActive(true);
		}
		else
		{
			label.gameObject.SetActive(false);
		}
		
		float second;
		if(parent.IsCanCollect(out second))
		{
			if(!status.gameObject.activeSelf)
			{
				status.gameObject.SetActive(true);
			}
			
			BuildingFunctionData.Data data = parent.GetBuildFuncData();
			eItemTypeId type = data.produceType;
			
			status.SetIconResource(type, parent.IsCollectTypeFull());
			// Clicks on either callout background go to the building's own handler.
			bgInfo.OnClick = parent.OnCalloutClick;
			bgAlert.OnClick = parent.OnCalloutClick;
		}
		else
		{
			if(status.gameObject.activeSelf)
			{
				status.gameObject.SetActive(false);
			}
		}
	}
	
	public void SetIconStatusVisible(bool visible)
	{
		if(status.gameObject.activeSelf != visible)
		{
			status.gameObject.SetActive(visible);
		}
	}
	
	public void ShowModeNormal()
	{
	}
	
	public void Hide()
	{
		if(fadeOutClip != null)
		{
			animation.clip = fadeOutClip;
			animation.Play();
		}
		else
		{
			gameObject.SetActive(false);		
		}
	}
	
	private void PerSecondUpdate()
	{
		if(!gameObject.activeSelf) return;
		
		// Refreshes when no icon and no countdown are shown, when the state has changed since the
		// last Refresh, or when something can be collected but the icon is hidden.
		if(
			(!status.gameObject.activeSelf && targetTicks == 0) ||
		   
		   // status dto state no longer align with ui
		   (iconState != parent.Dto.State) ||
		   (parent.IsCanCollect() && !status.gameObject.activeSelf)
			)
			{
				Refresh();
			}
		
		if(targetTicks > 0)
		{
			if(parent.IsRegenerating())
			{
				UpdateBarColors();
			}
			
			TimeSpan delta = new TimeSpan(targetTicks - World.Instance.Clock.Ticks);	
			
			if(label.gameObject.activeSelf)
			{
				label.SetText(StringUtils.FormatTimeString(delta, string.Empty));			
			}
			
			if(progress.activeSelf())
			{
				long elapsed = World.Instance.Clock.Ticks - startTicks;
				long total = targetTicks - startTicks;
				// Example: with 100 s in total and 25 s elapsed, the bar reads 25.
				progress.value = (((float)elapsed) / ((float)total)) * 100.0f;
			}
			
			// The int cast truncates toward zero, so this fires only once the clock is at least
			// one full second past targetTicks.
			if((int)delta.TotalSeconds < 0)
			{
				// Cleared before the callback, so the timeout fires once; a callback that shows a
				// new countdown sets its own target.
				targetTicks = 0;
				if(OnTimeout != null)
					OnTimeout(parent);
				
				Refresh();
			}
		}
	}
	
	public void Refresh()
	{
		if(parent.type == eEntityTypeId.BTY_RES_GENERAL)
		{
			ShowModeResource();
		}
		else if(parent.assetId == eEntityAssetId.BBS_TRAINING_SHED)
		{
			ShowTrainingShed();
		}
		else if(parent.assetId == eEntityAssetId.BBS_RESEARCH_LAB)
		{
			ShowResearchLab();
		}
		else if(parent.assetId == eEntityAssetId.BBS_HERO_PORTAL)
		{
			ShowHeroPortal();
		}
		else if(parent.assetId == eEntityAssetId.BBS_SPELL_FORGE)
		{
			ShowSpellForge();
		}
		else if(parent.assetId == eEntityAssetId.BBS_ARMY_FORT)
		{
			ShowArmyFort();
		}
		else if(parent.assetId == eEntityAssetId.BBS_GUILD_FORT)
		{
			ShowGuildFort();
		}
		else
		{
			ShowModeNormal();
		}
		
		// Regeneration hides the status icon even if the routine above just showed it.
		if(parent.IsRegenerating())
		{		
			status.gameObject.SetActive(false);
		}
		
		// Recorded so that PerSecondUpdate can tell when the building's state changes again.
		iconState = parent.Dto.State;
	}
	
	private void OnAnimationEnd()
	{
		// Only the end of the fade-out destroys the widget; the end of the fade-in leaves it in
		// place.
		if(fadeOutClip != null && animation.clip.name == fadeOutClip.name)
		{
			Destroy(gameObject);			
		}
	}
	
	public void SetParent(BuildingEntity parent, UnityEngine.Transform attachment)
	{
		this.parent = parent;
		gameObject.transform.parent = attachment;
		gameObject.transform.localPosition = UnityEngine.Vector3.zero;
	}
	
	public int GetLeftSec()
	{
		// Clamped to zero, then cut to whole seconds; 2.7 s left returns 2.
		long currentTicks = targetTicks - World.Instance.Clock.Ticks;
		if(currentTicks < 0)	currentTicks = 0;
		TimeSpan delta = TimeSpan.FromTicks(currentTicks);
		return (int)delta.TotalSeconds;
	}
}
