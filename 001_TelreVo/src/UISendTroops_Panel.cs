/*
 * A fixed, non-scrolling horizontal list of troop buttons for the send-troops popup. LoadData
 * clears the list and adds an item for each Inventory.Troops entry whose character passes
 * CanTrainOrDonate, mapping index i to CharactersFirst + i. A click sends a GuildSendTroops
 * request and, without waiting for the reply, records the donation in troopsData, refreshes the
 * items and the chat item, and closes the popup with a thanks message once the donation limit, the
 * request's capacity or the player's troops run out. On success the server reply adds capacity to
 * TroopsDonated and, through the Unity thread dispatcher, removes one troop and updates training,
 * achievements and missions. On failure it logs an error and hides the popup.
 */
using UnityEngine;

using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.GameData;

using TelreVo.Ninja.Net;

public class UISendTroops_Panel : UIHBox
{
    public UIEntityIcon   iconPrefab;

    public UIChannelChat_Item channelChatItem { get; set; }

    public override string debugName() { return "UISendTroops_Panel"; }
    
	public override void Awake()
	{
		base.Awake();

		// Scrolling is turned off after base.Awake, so the list always stays in one row.
		vScroll = false;
		hScroll = false;
		canScroll = false;
	}

    public void Refersh()
    {
        foreach (UISendTroops_Item item in _list)
        {
            item.Refersh();
        }
    }

    public void LoadData()
    {
        // Existing items are cleared first, so calling LoadData again rebuilds the list instead of
        // adding to it.
        base.Clear();

        int[] troops = Player.Instance.UserState.Dto.Inventory.Troops;
        for (int i = 0; i < troops.Length; i++)
        {
            eEntityAssetId charId = (eEntityAssetId) ((int)eEntityAssetIdEnums.CharactersFirst + i);

            // NO Infirmary or Not Unlock
            if (GameData.Instance.data.CharacterData.CanTrainOrDonate(charId) == false) 
                continue;

            Add(charId);
        }
    }

    void Add(eEntityAssetId charId)
    {
        GameObject  newItem = NewAppendItem_Only();
        newItem.transform.parent = gameObject.transform;
        string objectName = charId.ToString();
        // Items are named after the enum value, so charId's name gives an object called
        // "SendTroops_" plus that name.
        newItem.name = "SendTroops_" + objectName;

        UISendTroops_Item item = newItem.GetComponent<UISendTroops_Item>();
        // On these early returns the new object stays parented to the panel but AddPanel is never
        // called for it.
        if (item == null)
            return;

        CharacterProperties chProp = GameData.Instance.data.CharacterData.GetProperties(charId);
        if (chProp == null)
            return;

        GameObject goIcon = Instantiate(iconPrefab.gameObject) as GameObject;
        goIcon.transform.parent = newItem.transform;

        // The icon sits at the item's position but 1 unit lower in z.
        Vector3 iconPosition = new Vector3(newItem.transform.position.x, newItem.transform.position.y, newItem.transform.position.z - 1.0f);
        goIcon.transform.position = iconPosition;
        item.icon               = goIcon.GetComponent<UIEntityIcon>();
        item.charId             = charId;
        item.storeCapacity      = chProp.storeCapacity;
        // Every item shares the chat item's troopsData, so a donation recorded through one item is
        // seen by all of them on Refersh.
        item.troopsData         = channelChatItem.troopsData;
        item.evClick           += OnTroopsClick;

        AddPanel(newItem, true);

        UpdatePosition(newItem);
    }

    public void OnTroopsClick(UIButton sender)
    {
        UISendTroops_Item target = sender.GetComponent<UISendTroops_Item>();
        if (target == null)
            return;

        GuildSendTroops data = new GuildSendTroops();
        data.CharId         = (int)target.charId;
        data.ChannelMsgId   = channelChatItem.data.Id;

        // The request is asynchronous; OnCmdGuildSendTroops handles the reply later.
        Connection.Instance.Server.GuildSendTroops(data, OnCmdGuildSendTroops);

        // = Amb ===============================================
        if (AmbientCharacterManager.Instance != null)
            AmbientCharacterManager.Instance.OnDonateTroop(target.charId);
        // ===================================================

		// Local Handle
		if (World.Instance != null)
		{
			World.Instance.RefreshArmyFortLabels();
		}

        PlayerDto player_Dto = Player.Instance.UserState.Dto; ;
        // The donation is recorded locally under the player's id before the server answers, so the
        // counts and buttons change at once.
        channelChatItem.troopsData.Add(player_Dto.Id, target.charId, target.storeCapacity, true);

        Refersh();

        channelChatItem.SetFromTroopsData();

        // The popup closes at the first of these to apply: the player's donation limit, the
        // request's capacity being full, or the player having no troops left.
        bool end = false;

        UISendTroops window = UIMain.Instance.sendTroops;
        int sendCount = target.troopsData.GetAllMySendCount();
        if (sendCount >= (int)GameDefinitions.DEF_GUILD_MAX_TROOP_DONATION_COUNT)
            end = true;

        if (end == false)
        {
            int curr = target.troopsData.GetCurrentCap();
            if (curr >= target.troopsData.maxCap)
                end = true; 
        }

        if (end == false)
        {
            InventoryDto playerInv = Player.Instance.UserState.Dto.Inventory;
            if (InventoryHelper.IsHaveAnyTroops(playerInv) == false)
                end = true;
        }

        if (end == true)
        {
            UIStatic.Instance.logger.LogInfo(eLocalizationId.MSG_GEN_GUILD_STREAM_THANKS);
            window.SetActive(false);
        }
    }

    void OnCmdGuildSendTroops(TelreVo.Ninja.Net.Response response)
    {
        // A missing or unreadable reply object ends the handler without changing anything.
        GuildSendTroopsResponseDto r = (GuildSendTroopsResponseDto)response.Object;
        if (r == null)
            return;

        CharacterProperties chProp = GameData.Instance.data.CharacterData.GetProperties((eEntityAssetId)r.CharId);
        if (chProp == null)
            return;

        int cap = chProp.storeCapacity;

        if (r.IsOk == true)
        {
            PlayerSummaryDto summary = Player.Instance.UserState.Summary;
            // TroopsDonated grows by the troop's storeCapacity right in the callback, while the
            // inventory and UI changes run through the dispatcher.
            summary.TroopsDonated += cap;

            PlayerDto player_Dto = Player.Instance.UserState.Dto;
            int[]     troops     = player_Dto.Inventory.Troops;

            UnityThreadHelper.Dispatcher.Dispatch(() =>
                                                  {
                int index = r.CharId - (int)eEntityAssetIdEnums.CharactersFirst;
                // For CharId = CharactersFirst + 2 the index is 2; out-of-range ids are skipped,
                // and a count already at 0 is not decremented.
                if (index >= 0 && index < eEntityAssetIdEnums.CharactersCount)
                {
                    if (troops[index] > 0)
                        troops[index]--;
                }
                // training Cont
                World.Instance.ResumeAllTrainingShed();
                AchievementHelper.DonateTroops(player_Dto.Progression, player_Dto.Achievement, cap);
                UIMain.Instance.mission.CheckAllType(PlayerMissionTypeId.PAT_GUILD_DONATE_TROOPS_COUNT);
                UIMain.Instance.UpdateAchievementCount();
                UIMain.Instance.Refresh();
            }, true);
        }
        else
        {
            UnityThreadHelper.Dispatcher.Dispatch(() =>
                                                  {
                // On failure nothing local is rolled back; the player sees a generic error and the
                // popup closes.
                UIStatic.Instance.logger.LogError(eLocalizationId.MSG_GEN_GENERIC_NO_PERFORM_ACTION);
                UIMain.Instance.sendTroops.SetActive(false);
            }, true);
        }
    }
}
