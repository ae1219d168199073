/*
 * Drives the achievement window: Show opens it, fills the panel and takes the modal input lock,
 * and Close clears the panel and releases that lock. Claim pays out one achievement level, and
 * AvailableCount counts the levels that are ready to claim. Claim runs its steps in a fixed order.
 * It checks that the level is unclaimed, grants the items, marks the level claimed and shows the
 * localized message. It then queues the completion command at the current tick and finally applies
 * XP and the crystal effects.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Ninja;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.ServiceModel;

/// <summary>
/// 업적 UI
/// </summary>
public class UIAchievement : UIEntity
{	
	public  UIButton        btnClose;
	/// <summary>
	/// Panel filled by Show and emptied by Close.
	/// </summary>
	public  UIAchievement_Panel panel;
	   
	public override string debugName()
	{
		return "UIAchievement";
	}

	public override void Start()
	{
		base.Start();
		btnClose.evClick += OnClose;
	}

	public void OnClose(UIButton sender)
	{
		Close();
	}

	public void Close()
	{
		// The lock released here is the one taken in Show, so each Show should be paired with a
		// Close.
		panel.Clear();
		SetActive(false);
		InputManager.Instance.SetUIModalLock(false);
	}
	
	public void Show()
	{
		SetActive(true);	
		panel.Show();						
		InputManager.Instance.SetUIModalLock(true);
		
		UIMain.Instance.UpdateInputGUIElements(null);
	}	

	public void Claim(PlayerAchievementFuncId funId)
	{
		PlayerDto        playerDto   = Player.Instance.UserState.Dto;
		PlayerAchievementData Datas    = GameData.Instance.data.PlayerAchievementData;
		AchievementDto         achivementDto = Player.Instance.UserState.Dto.Achievement;
		InventoryMax       maxHb   = Player.Instance.UserState.InventoryMax;
		Localization       local   = GameData.Instance.data.Localization;
		
		// Returning here leaves inventory, XP and commands untouched for a level that is already
		// claimed.
		if(achivementDto.IsClaim(funId.ToString()))
		{
			return;
		}
		PlayerAchievementItem data = Datas.Get(funId);
		if(data == null)
		{
			return;
		}
		// Items are granted before the level is marked claimed. A false from either step ends the
		// method before any message, command or XP.
		bool retVal = InventoryHelper.Add(playerDto.Id, playerDto.Inventory, data, maxHb, Player.Instance.UserState.Transaction);
		if(!retVal)
		{
			return;
		}
		retVal = achivementDto.Claim(funId.ToString());
		if(!retVal)
		{
			return;
		}		
		// Sums both reward slots by type, cast to int. For example, XP 50 plus XP 30 gives xpSum
		// 80, and XP 50 plus crystal 10 gives 50 and 10.
		int xpSum = 0;
		int crystalSum = 0;
		if(data.reward1Type == eItemTypeId.ITY_XP)
		{
			xpSum += (int)data.reward1Amount;
		}
		if(data.reward2Type == eItemTypeId.ITY_XP)
		{
			xpSum += (int)data.reward2Amount; 
		}
				
		if(data.reward1Type == eItemTypeId.ITY_CRYSTAL)
		{
			crystalSum += (int)data.reward1Amount;
		}
		if(data.reward2Type == eItemTypeId.ITY_CRYSTAL)
		{
			crystalSum += (int)data.reward2Amount; 
		}
				
		string resultMsg = local.Get(eLocalizationId.MSG_GEN_ACHIEVEMENT_REWARD_CLAIMED);
		
		// Indexes the base table by the integer value of baseId, so each base entry must sit at
		// its own id's position.
		PlayerAchievementBase playerAchievementBase = GameData.Instance.data.PlayerAchievementBaseData.data[(int)data.baseId];
		string resultText = string.Format(resultMsg, local.Get(playerAchievementBase.name));
		
		UniversalLogger.LogInfo("Achievement Clam " + data.id);
		UIStatic.Instance.logger.LogInfo(resultText);
		long ticks = World.Instance.Clock.Ticks;
				
		AchievementCompleteCommandDto command = new AchievementCompleteCommandDto();		
		command.AchievementFuncId = funId.ToString();
		// The command carries the level id as a string and is stamped with the world tick read
		// just above.
		World.Instance.QueueCommand(command, ticks);

		if(xpSum > 0)
		{
			Player.Instance.UserState.AwardXP(xpSum);
		}

		if(crystalSum > 0)
		{			
			UIStatic.Instance.splashNotify.ShowCrystal(crystalSum);
			MasterAudio.PlaySound(MasterAudio.SoundType.ITY_CRYSTAL_Collect);
		}

		UIMain.Instance.Refresh();
	}
	   
	/// <summary>
	/// Skips entries whose id is NULL or COUNT, entries already claimed, and entries whose progress
	/// lookup fails.
	/// </summary>
	public int AvailableCount()
	{
		PlayerAchievementItem[] pfDatas = GameData.Instance.data.PlayerAchievementData.data;
		PlayerDto        playerDto    = Player.Instance.UserState.Dto;
		AchievementDto   achievementDto = Player.Instance.UserState.Dto.Achievement;
		
		int retVal = 0;
		for (int i = 0; i < pfDatas.Length; i++)
		{
			if (pfDatas[i].id == PlayerAchievementFuncId.COUNT)
			{
				continue;
			}
			if (pfDatas[i].id == PlayerAchievementFuncId.NULL)
			{
				continue;
			}
			if (achievementDto.IsClaim(pfDatas[i].id.ToString()))
			{
				continue;
			}
			
			float currProgress;
			float reqProgress;
			bool boRetVal = AchievementHelper.GetProgress(playerDto, World.Instance.Dto, pfDatas[i], out currProgress, out reqProgress);
			if(!boRetVal)
			{
				continue;
			}
			
			// Counts when progress meets the requirement: 5 of 5 counts, 4 of 5 does not.
			if (currProgress < reqProgress)
			{
				continue;
			}

			retVal++;
		}
		return retVal;
	}
}
