/*
 * Shows completed-mission popups one at a time from a queue, claiming each mission when it is
 * dequeued for display and granting its rewards when the player closes it. Show enqueues an item
 * and hands _Show to the popup manager only when the queue goes from empty to one entry. _Show
 * dequeues, claims, and fills the hint, title, speech bubble and two reward slots. OnClose grants
 * the rewards, hides the visual parts, and two seconds later either shows the next queued item or
 * closes, flashing the mission arrow if missions are still available.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;



public class UIMissionPopup : UIEntity {

    public UIButton  btnClose;
    public UISpeechBubble speech;
    public UITextMeshShadow title;
    public UITextMeshShadow rewardsTitle;
    public UIResourceLabel rewards1;
    public UIResourceLabel rewards2;
    public UIUnitDeployedIcon deployedIcon1;
    public UIUnitDeployedIcon deployedIcon2;
    public UIEntityIcon iconPrefab;
    public exSprite character;
    public GameObject background;
    public exSprite hintImage;
    public UITextMeshShadow hintMessage;

    /// <summary>
    /// The mission on screen, set by _Show and cleared by OnClose; OnClose and Reward do nothing
    /// while it is null.
    /// </summary>
    private PlayerMissionItem item;

    /// <summary>
    /// Missions waiting to be shown; the one on screen has already been dequeued, and later entries
    /// are drained by WaitAndProcess rather than by the popup manager.
    /// </summary>
    public Queue<PlayerMissionItem> q = new Queue<PlayerMissionItem>();

    /// <summary>
    /// Local positions captured once by GetOrgPosition; Vector3.zero here means not captured yet.
    /// </summary>
    private Vector3 orgClosePos = Vector3.zero;
    private Vector3 orgSpeechPos = Vector3.zero;
    private Vector3 orgReward1ResPos = Vector3.zero;
    private Vector3 orgReward2ResPos = Vector3.zero;
    private Vector3 orgReward1CharPos = Vector3.zero;
    private Vector3 orgReward2CharPos = Vector3.zero;
    private Vector3 orgRewardsTitlePos = Vector3.zero;
    private Vector3 orgTitlePos = Vector3.zero;

    public override string debugName() {
        return "UIMissionPopup";
    }

    public override void Start() {
        base.Start();
        btnClose.evClick += OnClose;
    }

    public void OnClose(UIButton sender)
    {
        // A second click during the two-second wait lands here, because item is cleared before the
        // coroutine starts, so rewards cannot be granted twice.
        if (item == null)
            return;
        Reward();
        MasterAudio.PlaySound(MasterAudio.SoundType.DEFAULT_AchieveClear);

        item = null;
        SetVisible(false);
        // The sender is passed along so that only a real button click, not the null call from
        // Show, can trigger the mission arrow flash.
        StartCoroutine(WaitAndProcess(2.0f, sender));
    }

    IEnumerator WaitAndProcess(float seconds, UIButton sender) {
        yield return new WaitForSeconds(seconds);

        // Restores the parts hidden by SetVisible(false) before either closing or showing the next
        // item.
        SetVisible(true);

        if (q.Count == 0) {

            _Close();

            if (sender != null) {

                PlayerDto player = Player.Instance.UserState.Dto;
                int nCount = TelreVo.Ninja.Game.Shared.MissionHelper.AvailableMissionCount(player.Mission);

                // For example, two missions still available gives nCount 2, so the arrow flashes
                // for 15 seconds.
                if (nCount > 0)
                    UIMain.Instance.missionArrow.Flash(15.0f);
            }           
        }        
        else _Show();
    }

    void ShowRewardLog(eItemTypeId itemType, int amount, eEntityAssetId aid, int level)
    {
        Localization loc = GameData.Instance.data.Localization;
        // NULL marks an empty reward slot, so nothing is shown or logged for it.
        if ( itemType == eItemTypeId.NULL )
            return;
        if (itemType == eItemTypeId.ITY_CRYSTAL)
        {
            UIStatic.Instance.splashNotify.ShowCrystal(amount);
        }
        else if ( itemType == eItemTypeId.ITY_CHAR )
        {
            string rewardFormat = loc.Get(eLocalizationId.MSG_GEN_GUILD_STREAM_REWARD);
            CharacterProperties properties = GameData.Instance.data.CharacterData.GetProperties(aid);
            // An unknown character id logs nothing and spawns no ambient units.
            if ( properties == null )
                return;
            string name = loc.Get(properties.name);

            UIStatic.Instance.logger.LogInfo(string.Format(rewardFormat, amount, name));

            BuildingEntity training = World.Instance.FindEntityByAssetId(eEntityAssetId.BBS_TRAINING_SHED);
            // One ambient unit per awarded character, spawned at the training shed; an amount of 3
            // makes three calls.
            for (int i = 0; i < amount; i++)
            {
                AmbientCharacterManager.Instance.OnUnitCreated(training, aid);
            }
        }
        else
        {
            string rewardFormat = loc.Get(eLocalizationId.MSG_GEN_GUILD_STREAM_REWARD);
            UIStatic.Instance.logger.LogInfo(string.Format(rewardFormat, amount, loc.Get(itemType)));
        }    
    }

    private void SendClaim(PlayerMissionItem item)
    {
        MissionDto missions = Player.Instance.UserState.Dto.Mission;
        // The mission is marked claimed in the local mission state by its base id as a string.
        missions.Claim(item.baseId.ToString());

        // The listed mission types queue no completion command; every other type queues one.
        switch (item.typeId)
        {
            case PlayerMissionTypeId.PAT_BUILD_COLLECT_RESOURCE_STRUCTURE:
            case PlayerMissionTypeId.PAT_BUILD_ENHANCE_COMPLETE_NOW_USE:
            case PlayerMissionTypeId.PAT_BUILD_MAKE_COMPLETE_NOW_USE:
            case PlayerMissionTypeId.PAT_SHOP_ITEM_PURCHASE:
            case PlayerMissionTypeId.PAT_CHAR_TRAIN_COMPLETE_NOW_USE:
                break;
            default:
                // The command is scheduled one tick after the current world clock tick.
                long currentTime = World.Instance.Clock.Ticks + 1L;
                MissionCompleteCommandDto completeCommand = new MissionCompleteCommandDto() {
                    MissionBaseId = item.baseId.ToString(), };

                World.Instance.QueueCommand(completeCommand, currentTime);
                break;
        }

    }

    private void Reward()
    {
        if (item == null)
            return;

        InventoryMax inventoryMax = Player.Instance.UserState.InventoryMax;
        PlayerDto player = Player.Instance.UserState.Dto;

        // Credits the mission's rewards to the player's inventory, within the inventory maximums
        // and under the current transaction.
        InventoryHelper.Add(player.Id, player.Inventory, item, inventoryMax, 
            Player.Instance.UserState.Transaction);

        // Both slots are logged; the amounts are cast to int for display and logging.
        ShowRewardLog(item.reward1Type, (int)item.reward1Amount, item.reward1Id, item.reward1Level );
        ShowRewardLog(item.reward2Type, (int)item.reward2Amount, item.reward2Id, item.reward2Level);

        // Refreshes labels and the main UI so the new resources and units show at once.
        World.Instance.RefreshArmyFortLabels();
        UIMain.Instance.Refresh();
    }
    
    private void SetVisible(bool visible)
    {
        // Only these three parts are toggled; titles and reward slots follow the entity's own
        // active state.
        speech.gameObject.SetActive(visible);
        character.gameObject.SetActive(visible);
        background.SetActive(visible);
    }

    /// <summary>
    /// Deactivates the popup and tells the popup manager it is hidden.
    /// </summary>
    public void _Close() {
        SetActive(false);
        UIMain.Instance.popupManager.Hide();
    }

    public void Show(PlayerMissionItem n)
    {
        Localization loc = GameData.Instance.data.Localization;

        // A chat message that localizes to "Null" (case-insensitive) falls back to a default
        // message id.
        if (String.Compare(loc.Get(n.chatMessage), "Null", true) == 0)
            n.chatMessage = eLocalizationId.MSG_CHAT_PMB_COLLECT_RES_GOLD_DUST_PIT;

        // If even the fallback localizes to "Null", no popup is shown: OnClose(null) grants the
        // rewards at once, and without a sender no arrow flash follows.
        if (String.Compare(loc.Get(n.chatMessage), "Null", true) == 0) {
            item = n;
            OnClose(null);
            return;
        }

        q.Enqueue(n);
        // Only the first item waiting in the queue registers with the popup manager.
        if (q.Count == 1)
            UIMain.Instance.popupManager.QueuePopup(_Show);

    }

    private void GetOrgPosition()
    {
        if (orgClosePos == Vector3.zero)
        {
            orgClosePos = btnClose.transform.localPosition.Clone();
            // A captured position that really is zero is nudged on x by 0.000001 so it no longer
            // reads as uncaptured and is not captured again.
            if (orgClosePos == Vector3.zero)
                orgClosePos.x += 0.000001f;
        }

        if (orgSpeechPos == Vector3.zero)
        {
            orgSpeechPos = speech.Content.transform.localPosition.Clone();
            if (orgSpeechPos == Vector3.zero)
                orgSpeechPos.x += 0.000001f;
        }

        if (orgReward1ResPos == Vector3.zero)
        {
            orgReward1ResPos = rewards1.transform.localPosition.Clone();
            if (orgReward1ResPos == Vector3.zero)
                orgReward1ResPos.x += 0.000001f;
        }

        if (orgReward2ResPos == Vector3.zero)
        {
            orgReward2ResPos = rewards2.transform.localPosition.Clone();
            if (orgReward2ResPos == Vector3.zero)
                orgReward2ResPos.x += 0.000001f;
        }

        if (orgReward1CharPos == Vector3.zero)
        {
            orgReward1CharPos = deployedIcon1.transform.localPosition.Clone();
            if (orgReward1CharPos == Vector3.zero)
                orgReward1CharPos.x += 0.000001f;
        }

        if (orgReward2CharPos == Vector3.zero)
        {
            orgReward2CharPos = deployedIcon2.transform.localPosition.Clone();
            if (orgReward2CharPos == Vector3.zero)
                orgReward2CharPos.x += 0.000001f;
        }

        if (orgRewardsTitlePos == Vector3.zero)
        {
            orgRewardsTitlePos = rewardsTitle.transform.localPosition.Clone();
            if (orgRewardsTitlePos == Vector3.zero)
                orgRewardsTitlePos.x += 0.000001f;
        }

        if (orgTitlePos == Vector3.zero)
        {
            orgTitlePos = title.transform.localPosition.Clone();
            if (orgTitlePos == Vector3.zero)
                orgTitlePos.x += 0.000001f;
        }

    }

    public void _Show()
    {
        // Called with nothing queued, the popup simply closes.
        if (q.Count == 0)
        {
            _Close();
            return;
        }

        SetActive(true);
        PlayerMissionItem n = q.Dequeue();
        // The claim is sent when the popup appears, before the player closes it; the rewards are
        // granted later in OnClose.
        SendClaim(n);

        // The hint texture comes from Resources under "UI/Mission/" plus the item's hint name; if
        // the load does not yield a Texture2D, the as-cast gives null.
        Texture2D tex = Resources.Load("UI/Mission/" + n.hintresource) as Texture2D;
        hintImage.renderer.sharedMaterial.mainTexture = tex;
        MasterAudio.PlaySound(MasterAudio.SoundType.ITY_CRYSTAL_Collect);
        item = n;

        GetOrgPosition();

        Localization loc = GameData.Instance.data.Localization;
        
        hintMessage.SetText(n.hintMessage);
        title.SetText(eLocalizationId.MSG_GEN_MISSION_COMPLETE_TITLE);

        speech.Content.gameObject.SetActive(true);
        speech.Set(loc.Get(n.chatMessage), false);

        // Each reward slot shows a character icon with a count for characters, a resource label
        // for other types, and neither for NULL, the empty slot.
        if (item.reward1Type == eItemTypeId.NULL)
        {
            rewards1.SetActive(false);
            deployedIcon1.SetActive(false);
        } 
        else if (item.reward1Type == eItemTypeId.ITY_CHAR)
        {
            rewards1.SetActive(false);
            deployedIcon1.SetActive(true);
            deployedIcon1.SetChar(item.reward1Id, 0, item.reward1Level);
            deployedIcon1.count.SetText("" + item.reward1Amount);
        }
        else
        {
            deployedIcon1.SetActive(false);
            rewards1.SetActive(true);
            rewards1.Set(item.reward1Type, (int)item.reward1Amount, UIResourceLabel.State.s_Normal);
        }


        // The second slot follows the same three cases as the first.
        if (item.reward2Type == eItemTypeId.NULL)
        {
            rewards2.SetActive(false);
            deployedIcon2.SetActive(false);
        }
        else if (item.reward2Type == eItemTypeId.ITY_CHAR)
        {
            rewards2.SetActive(false);
            deployedIcon2.SetActive(true);
            deployedIcon2.SetChar(item.reward2Id, 0, item.reward2Level);
            deployedIcon2.count.SetText("" + item.reward2Amount);
        }
        else
        {
            deployedIcon2.SetActive(false);
            rewards2.SetActive(true);
            rewards2.Set(item.reward2Type, (int)item.reward2Amount, UIResourceLabel.State.s_Normal);
        }

    }

}
