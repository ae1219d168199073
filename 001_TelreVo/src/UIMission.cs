/*
 * Turns mission progress into mission popups once the tutorial is complete. Player actions call
 * the check methods. Each one scans the static mission table in GameData, keeps the entries whose
 * type and parameters match the action and that the player has not yet claimed, and passes each
 * hit to UIMain.Instance.missionPopup.Show. Every check returns early, or returns
 * PlayerMissionBaseId.NULL, until IsEnable reports the tutorial as Complete. Show and Close pair
 * the panel with the input manager's UI modal lock, so each Show needs a matching Close to release
 * the lock.
 */
using UnityEngine;
using TelreVo;

using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Net;

//--------------------------------------------------------------------------
public class UIMission : UIEntity
{
    public UIButton btnClose;
    /// <summary>
    /// Filled by Show and emptied by Close, so stale mission rows do not survive between openings.
    /// </summary>
    public UIMission_Panel panel;

    public override string debugName() { return "UIMission"; }

    //--------------------------------------------------------------------------
    public void Preload ()
    {
        // Opening and closing at once runs the panel's Show/Clear path one time and leaves the
        // window inactive with the modal lock released.
        Show();
        Close();
    }
    
    //--------------------------------------------------------------------------
    public bool IsEnable()
    {
        // The stored progression value is cast to eTutorialStep, and only Complete enables mission
        // checks; every earlier step suppresses all popups below.
        eTutorialStep step = (eTutorialStep)Player.Instance.UserState.GetTutorialProgression();

        if (step == eTutorialStep.Complete)
            return true;

        return false;      
    }

    //--------------------------------------------------------------------------
    public override void Start ()
    {
	    base.Start();
	    
        btnClose.evClick += OnClose;
	}

	//--------------------------------------------------------------------------
	public void OnClose (UIButton sender)
	{
		Close();	
	}

	//--------------------------------------------------------------------------
	public void Close()
	{
		// Clearing comes before deactivation, and any help popup opened from this window is closed
		// with it.
		panel.Clear();
		SetActive(false);
		UIMain.Instance.CloseHelpPopup();
		
		// Releases the lock taken in Show; without it, input to the rest of the UI would stay
		// blocked.
		InputManager.Instance.SetUIModalLock(false);
	}
	
	//--------------------------------------------------------------------------
	public void Show()
	{
		SetActive(true);	
		panel.Show();
		
		// Taking the modal lock before refreshing UIMain's input elements lets that refresh see
		// the window as modal.
		InputManager.Instance.SetUIModalLock(true);
        UIMain.Instance.UpdateInputGUIElements(null);
    }

    //--------------------------------------------------------------------------

    public void RefreshAll ()
    {
        // Repeats the gate that CheckAllType also applies, so a disabled state skips all seven
        // scans.
        if(IsEnable() == false)
        { 
           return;
        }

        // Covers only these seven types; every other mission type is handled by its own event
        // method below.
        CheckAllType(PlayerMissionTypeId.PAT_GUILD_DONATE_TROOPS_COUNT);
        CheckAllType(PlayerMissionTypeId.PAT_PVE_CAMPAIGN_CLEAR);
        CheckAllType(PlayerMissionTypeId.PAT_BUILD_REMOVE_STRUCTURE_REPOP);
        CheckAllType(PlayerMissionTypeId.PAT_BUILD_MAKE_STRUCTURE_TYPE_COUNT);
        CheckAllType(PlayerMissionTypeId.PAT_BUILD_ENHANCE_STRUCTURE);
        CheckAllType(PlayerMissionTypeId.PAT_PVP_WIN_RAID_COUNT);
        CheckAllType(PlayerMissionTypeId.PAT_PVE_DAILY_ITEM_GET);
    }

    //--------------------------------------------------------------------------
 	public void CheckAllType(PlayerMissionTypeId type)
    {
        // Each check reads the live player DTO, summary and world state, so it must run after
        // those have been updated for the action.
        if (IsEnable() == false)
        {
            return;
        }

        PlayerDto playerDto = Player.Instance.UserState.Dto;
        PlayerSummaryDto playerSummaryDto = Player.Instance.UserState.Summary;

        MissionDto mission = playerDto.Mission;

        // Unlike the event methods below, this loop does not stop at the first hit: every
        // completed, unclaimed mission of the type gets a Show call.
        PlayerMissionItem[] list = GameData.Instance.data.PlayerMissionData.data;
        for (int i = 0; i < list.Length; ++i)
        {
            PlayerMissionItem item = list[i];

            if (item == null)
                continue;

            if (item.typeId != type)
                continue;

            // Claims are keyed by the base id's string form, so a mission already claimed never
            // re-pops.
            if (mission.IsClaim(item.baseId.ToString()))
                continue;

            // Completion is judged by MissionHelper against player, summary, world and progression
            // data, not by the action that triggered the check.
            if (!MissionHelper.IsComplete(item, playerDto, playerSummaryDto,
                World.Instance.Dto, GameData.Instance.data.ProgressionData))
                continue;

            UIMain.Instance.missionPopup.Show(item);
        }
    }

    /// <summary>
    /// Returns the base id of the first unclaimed shop-purchase mission whose typeParam1 names this
    /// shop, after showing its popup.
    /// </summary>
    public PlayerMissionBaseId ItemPurchase (eShop_Id shopId)
    {
        if (IsEnable() == false)
        {
            return PlayerMissionBaseId.NULL;
        }

        MissionDto mission = Player.Instance.UserState.Dto.Mission;

        PlayerMissionItem[] list = GameData.Instance.data.PlayerMissionData.data;
        for (int i = 0; i < list.Length; ++i)
        {
            PlayerMissionItem item = list[i];

            if (item == null)
                continue;

            if (item.typeId != PlayerMissionTypeId.PAT_SHOP_ITEM_PURCHASE)
                continue;

            eShop_Id tempShopId;
            // typeParam1 is parsed as an eShop_Id; entries whose parameter does not parse are
            // skipped rather than treated as a mismatch.
            bool b = DrUtils.GetEnum(out tempShopId, item.typeParam1);

            if (!b)
                continue;

            if (tempShopId != shopId)
                continue;

            if (mission.IsClaim(item.baseId.ToString()))
                continue;

            UIMain.Instance.missionPopup.Show(item);

            // Returning here means that at most one popup is shown per purchase, chosen by table
            // order.
            return item.baseId;
        }

        return PlayerMissionBaseId.NULL;
    }

    /// <summary>
    /// Shows the first unclaimed troop-request mission; unlike the others it returns nothing.
    /// </summary>
    public void RequestTroops()
    {
        if (IsEnable() == false)
        {
            return;
        }

        MissionDto mission = Player.Instance.UserState.Dto.Mission;

        PlayerMissionItem[] list = GameData.Instance.data.PlayerMissionData.data;
        for (int i = 0; i < list.Length; ++i)
        {
            PlayerMissionItem item = list[i];

            if (item == null)
                continue;

            if (item.typeId != PlayerMissionTypeId.PAT_GUILD_REQUEST_TROOPS)
                continue;

            if (mission.IsClaim(item.baseId.ToString()))
                continue;

            UIMain.Instance.missionPopup.Show(item);

            break;
        }
    }

    /// <summary>
    /// No parameter check is needed here: any unclaimed use-complete-now-on-training mission
    /// matches, and the first one in table order wins.
    /// </summary>
    public PlayerMissionBaseId TrainCompleteNow()
    {
        if (IsEnable() == false)
        {
            return PlayerMissionBaseId.NULL;
        }

        MissionDto mission = Player.Instance.UserState.Dto.Mission;

        PlayerMissionItem[] list = GameData.Instance.data.PlayerMissionData.data;
        for (int i = 0; i < list.Length; ++i)
        {
            PlayerMissionItem item = list[i];

            if (item == null)
                continue;

            if (item.typeId != PlayerMissionTypeId.PAT_CHAR_TRAIN_COMPLETE_NOW_USE)
                continue;

            if (mission.IsClaim(item.baseId.ToString()))
                continue;

            UIMain.Instance.missionPopup.Show(item);
            
            return item.baseId;
        }

        return PlayerMissionBaseId.NULL;
    }

    /// <summary>
    /// Matches both build-complete-now and enhance-complete-now missions against the asset id and
    /// the level just reached.
    /// </summary>
    public PlayerMissionBaseId BuildCompleteNow(eEntityAssetId aid, int level)
    {
        if (IsEnable() == false)
        {
            return PlayerMissionBaseId.NULL;
        }

        MissionDto mission = Player.Instance.UserState.Dto.Mission;

        PlayerMissionItem[] list = GameData.Instance.data.PlayerMissionData.data;
        for (int i = 0; i < list.Length; ++i)
        {
            PlayerMissionItem item = list[i];

            if (item == null)
                continue;

            eEntityAssetId tempAssetId;
            // typeParam1 is parsed before the type is known, so every entry whose parameter parses
            // to this asset id reaches the level check.
            bool b = DrUtils.GetEnum(out tempAssetId, item.typeParam1);

            if (!b)
                continue;

            if (tempAssetId != aid)
                continue;

            // For a make mission the target is 1; for an enhance mission with typeParam2 "3",
            // level 3 or 4 matches but level 2 does not. Any other type keeps -1 and never
            // matches.
            int targetLevel = -1;
            if (item.typeId == PlayerMissionTypeId.PAT_BUILD_MAKE_COMPLETE_NOW_USE)
                targetLevel = 1;
            else if (item.typeId == PlayerMissionTypeId.PAT_BUILD_ENHANCE_COMPLETE_NOW_USE)
                targetLevel = int.Parse(item.typeParam2);

            // The claim test sits inside the level check, so a claimed match lets the scan move on
            // to later entries.
            if (targetLevel > 0 && level >= targetLevel)
            {
                if (mission.IsClaim(item.baseId.ToString()))
                    continue;

                UIMain.Instance.missionPopup.Show(item);

                return item.baseId;
            }
        }

        return PlayerMissionBaseId.NULL;
    }

    /// <summary>
    /// Matches unclaimed train-start missions whose character id is taken from typeParam2, not
    /// typeParam1.
    /// </summary>
    public PlayerMissionBaseId CharTrainStart(eEntityAssetId charId)
    {
        if (IsEnable() == false)
        {
            return PlayerMissionBaseId.NULL;
        }

        MissionDto mission = Player.Instance.UserState.Dto.Mission;

        PlayerMissionItem[] list = GameData.Instance.data.PlayerMissionData.data;
        for (int i = 0; i < list.Length; ++i)
        {
            PlayerMissionItem item = list[i];

            if (item == null)
                continue;

            if (item.typeId != PlayerMissionTypeId.PAT_CHAR_TRAIN_START)
                continue;

            eEntityAssetId tempAssetId;
            bool b = DrUtils.GetEnum(out tempAssetId, item.typeParam2);

            if (!b)
                continue;

            if (tempAssetId != charId)
                continue;

            if (mission.IsClaim(item.baseId.ToString()))
                continue;

            UIMain.Instance.missionPopup.Show(item);
            
            return item.baseId;
        }

        return PlayerMissionBaseId.NULL;
    }

    /// <summary>
    /// Matches unclaimed collect missions whose typeParam1 parses to the collected building's asset
    /// id, and shows the first one.
    /// </summary>
    public PlayerMissionBaseId CollectResource(eEntityAssetId aid)
    {
        if (IsEnable() == false)
        {
            return PlayerMissionBaseId.NULL;
        }

        MissionDto mission = Player.Instance.UserState.Dto.Mission;

        PlayerMissionItem[] list = GameData.Instance.data.PlayerMissionData.data;
        for (int i = 0; i < list.Length; ++i)
        {
            PlayerMissionItem item = list[i];

            if (item == null)
                continue;

            if (item.typeId != PlayerMissionTypeId.PAT_BUILD_COLLECT)
                continue;

            eEntityAssetId tempAssetId;
            bool b = DrUtils.GetEnum(out tempAssetId, item.typeParam1);

            if (!b)
                continue;

            if (tempAssetId != aid)
                continue;

            if (mission.IsClaim(item.baseId.ToString()))
                continue;

            UIMain.Instance.missionPopup.Show(item);
            
            return item.baseId;
        }

        return PlayerMissionBaseId.NULL;
    }
}

//---------------------------------------------------------------------------------------------------------------------
