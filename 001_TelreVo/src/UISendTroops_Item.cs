/*
 * One troop-type button in the send-troops panel. Refersh shows the troop's icon at its level,
 * raising level 0 to 1. It also shows how many of that troop the player has left after sends and
 * the player's own send count. The button is enabled only if some troops are left, this troop's
 * storeCapacity fits the request's available capacity, and the player's donations are below the
 * maximum. A disabled button gets the disable border and Enabled set to false.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.GameData;

public class UISendTroops_Item : UIButton 
{
    public eEntityAssetId charId { get; set; }
	public UIEntityIcon   icon   { get; set; }
	public int            storeCapacity { get; set; }
	public UIChannelChat_Item.TroopsData troopsData { get; set; }

    public exGUIBorder    enableBorder;
    public exGUIBorder    disableBorder;

    public UITextMeshShadow textLeft;
    public UITextMeshShadow textSendCount;

    public override string debugName() { return "UISendTroops_Item"; }

    public void Refersh()
    {
        if (eEntityAssetIdEnums.IsCharacters(charId) == false)
            return;

        int level = World.Instance.GetCharLevel(charId);
        if (level == 0)
            level = 1;

        icon.SetIcon(charId, level);
        icon.SetScale(new Vector2(2, 2));

        // 살아 있는 용병들
        PlayerDto player_Dto = Player.Instance.UserState.Dto;
        InventoryDto inv_Dto = player_Dto.Inventory;
        // Troops are indexed by their offset from CharactersFirst, the same mapping
        // UISendTroops_Panel.LoadData uses to create items.
        int index = (int) charId - (int)eEntityAssetIdEnums.CharactersFirst;

        Localization loca = GameData.Instance.data.Localization;

        int mySendCount;
        int sendCount;

        int allHave = inv_Dto.Troops[index];
        troopsData.GetMySendCount(charId, out mySendCount, out sendCount);

        // If 5 are held and sendCount is 2, 3 are left; a negative result is clamped to 0.
        int left = allHave - sendCount;
        if (left < 0) left = 0;

        string left_msg = string.Format(loca.Get(eLocalizationId.MSG_GEN_TROOPS_LEFT), left);
        textLeft.SetText(left_msg);
		textSendCount.SetText(""+mySendCount);

        bool enable = true;
        if (left <= 0)
        {
            enable = false;
        }

        // Stat Capacity
        if (enable)
        {
            int curr = troopsData.GetAvaliableCap();

            // For example, a troop with storeCapacity 3 is disabled when only 2 capacity is
            // available.
            if (storeCapacity > curr) // 넣을 수 없을 때
                enable = false;
        }

        if (enable)
        {
            int myDonateCount = troopsData.GetAllMySendCount();
            // The donation limit applies across every troop type the player has sent to this
            // request.
            if (myDonateCount >= (int)GameDefinitions.DEF_GUILD_MAX_TROOP_DONATION_COUNT)
                enable = false;
        }



        if (enable == true)
        {
            SetBorder(enableBorder);
            Enabled = true;
        }
        else
        {
            SetBorder(disableBorder);
            Enabled = false;
        }
    }
}
