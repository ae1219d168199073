/*
 * Daily login reward popup. Show queues _Show with the popup manager. _Show lays out one tile per
 * reward day from a template, stamps the days already reached, writes a tip about the current or
 * next reward, and advances the stored login counter locally. Pressing Go plays the stamp
 * animation on that day's tile; the tile calls SendClaimCommand when its animation ends. The
 * server reply is handed to ShowReward on the Unity dispatcher, which switches to the reward view.
 * OnClose then adds the reward to the local inventory or reports that it went to the inbox, and
 * hides the popup manager.
 */
using TelreVo.Ninja;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Net;
using System;
using UnityEngine;

public class UILoginReward : UIEntity
{
    public UILoginReward_Item itemTemplate;
    public UIButton btnGo;
    public UITextMeshShadow textTips;
    public GameObject dialogMain;
    public GameObject dialogReward;
    public UIButton btnClose;
    public UIResourceLabel resourceReward; 
    /// <summary>
    /// Set by ShowReward and read by OnClose; it stays null if the dialog is closed before any
    /// reply arrives.
    /// </summary>
    private ClaimLoginRewardResponseDto rewardDto;

    public override string debugName() { return "UIDailyReward"; }

    public override void Start()
    {
        base.Start();
        btnGo.evClick += OnGo;
        btnClose.evClick += OnClose;
    }

    public void OnClose(UIButton sender)
    {
        var loc = GameData.Instance.data.Localization;

        SetActive(false);

        // With no reply yet, closing only hides the dialog and the popup.
        if (rewardDto != null)
        {
            // A reward sent by mail gets a notice and triggers an inbox fetch. Otherwise the item
            // is added to the local inventory under the "LoginReward" tag.
            if (rewardDto.IsSentByMail)
            {
                UIStatic.Instance.logger.LogError(eLocalizationId.MSG_GEN_DAILY_LOGIN_REWARD_SENT_INBOX);
                UIMain.Instance.rightPanel._GetMsg(); //Trigger inbox load manually
            }
            else
            {
                var inventory = Player.Instance.UserState;
                var max = inventory.InventoryMax;
                InventoryHelper.Add(inventory.Dto.Id, inventory.Dto.Inventory, max, (eItemTypeId)rewardDto.ItemType, rewardDto.ItemNum, "LoginReward", false, string.Empty, string.Empty);

                eItemTypeId item = (eItemTypeId)rewardDto.ItemType;
                // Crystals also get the splash notification.
                switch (item)
                {
                    case eItemTypeId.ITY_CRYSTAL:
                    UIStatic.Instance.splashNotify.ShowCrystal(rewardDto.ItemNum);
                    break;
                }

                // NULL item type skips the chat message and the main UI refresh.
                if (item != eItemTypeId.NULL)
                {
                    String fmt = loc.Get(eLocalizationId.MSG_GEN_GUILD_STREAM_REWARD);
                    UIStatic.Instance.logger.LogInfo(String.Format(fmt, rewardDto.ItemNum, loc.Get(item)));
                    UIMain.Instance.Refresh();
                }
            }
        }

        UIMain.Instance.popupManager.Hide();
    }

    public void SendClaimCommand()
    {
        ClaimLoginReward cmd = new ClaimLoginReward();
        Connection.Instance.Server.ClaimLoginReward(cmd, OnCmdClaim);
    }

    public void OnGo(UIButton sender)
    {
        btnGo.Enabled = false;

        InventoryDto inv = Player.Instance.UserState.Dto.Inventory;

        // Tiles are named "LoginReward_Day_" plus their dayCount in _Show. The counter there has
        // already been advanced, so this finds the tile for the day being claimed.
        var anim = FindChild("LoginReward_Day_" + inv.LoginRewardCounter);
        if (anim != null)
        {
            var item = anim.GetComponent<UILoginReward_Item>();
            if (item != null)
            {
                item.PlayAnimation();
            }
        }
        else
        {
            // If no tile matches the counter, the claim is sent without any animation.
            SendClaimCommand();
        }
    }

    private void OnCmdClaim(Response response)
    {
        var rspDto = (ClaimLoginRewardResponseDto)response.Object;

        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            ShowReward(rspDto);
        }, true);
    }

    private void ShowReward(ClaimLoginRewardResponseDto dto)
    {
        rewardDto = dto;

        dialogReward.gameObject.SetActive(true);
        dialogMain.gameObject.SetActive(false);

        var loc = GameData.Instance.data.Localization;

        // On success, the last-request time is stamped with the world clock. A NULL item or a
        // failed reply goes straight to OnClose.
        if (dto.IsOk)
        {
            Player.Instance.UserState.Dto.Inventory.LoginRewardLastRequestTicks = World.Instance.Clock.Ticks;
            eItemTypeId item = (eItemTypeId)dto.ItemType;
            if (item == eItemTypeId.NULL)
            {
                OnClose(null);
            }
            else
            {
                resourceReward.Set(item, "" +  dto.ItemNum + " " + loc.Get(item), UIResourceLabel.State.s_Normal);
            }
        }
        else
        {
            OnClose(null);
        }
    }

    public void Show()
    {
        // Queued rather than shown directly so it waits for other popups.
        UIMain.Instance.popupManager.QueuePopup(_Show);
    }

    public void _Show()
    {
        btnGo.Enabled = true;

        dialogReward.gameObject.SetActive(false);
        dialogMain.gameObject.SetActive(true);
        SetActive(true);

        var rewards = GameData.Instance.data.LoginReward;
        var loc = GameData.Instance.data.Localization;
        var packData = GameData.Instance.data.RewardPackData;

        InventoryDto inventoryDto = Player.Instance.UserState.Dto.Inventory;
        
        int currDayCount = inventoryDto.LoginRewardCounter;
        // Once the counter reaches the last entry's dayCount, display restarts from 0 and no tile
        // is stamped; e.g. a last dayCount of 7 with counter 7 gives 0.
        if (currDayCount >= rewards.data[rewards.data.Length - 1].dayCount)
        {
            currDayCount = 0;
        }

        // Tiles go in rows of five, 300 units apart: tiles 1–5 have x offsets 0–1200 at y 0, and
        // tile 6 starts the next row at x 0, y -300.
        Int32 unitCnt = 1;
        float offsetX = 0f;
        float offsetY = 0f;

        foreach (var info in rewards.data)
        {   
            Vector3 pos = itemTemplate.gameObject.transform.position;
            pos.x += offsetX;
            pos.y += offsetY;

            offsetX += 300f;
            if (unitCnt % 5 == 0)
            {
                offsetY -= 300f;
                offsetX = 0f;
            }
            unitCnt++;

            var item = GameObject.Instantiate(itemTemplate.gameObject, pos, Quaternion.identity) as GameObject;
            item.transform.parent = itemTemplate.transform.parent;
            item.SetActive(true);
            item.name = "LoginReward_Day_" + info.dayCount;

            var list = item.GetComponent<UILoginReward_Item>();
            if (list == null)
                continue;
            
            String msg = loc.Get(eLocalizationId.MSG_GEN_DAY_COUNTER);
            list.label.SetText(String.Format(msg, info.dayCount));

            // Days already passed show a stamp; later days show the pack's last reward item in the
            // max-reward format.
            if (currDayCount >= info.dayCount)
            {
                list.stamp.gameObject.SetActive(true); 
                list.resourceLabel.SetActive(false);
            }
            else
            {
                list.stamp.gameObject.SetActive(false);
                list.resourceLabel.SetActive(true);

                RewardPackProperties pack = packData.GetProperties(info.rewardPackId);
                // A missing pack leaves the tile with only its day label.
                if (pack == null)
                    continue;

                RewardPackItem packItem = pack.rewards[pack.rewards.Count - 1];
 				msg = loc.Get(eLocalizationId.MSG_GEN_DAILY_LOGIN_MAX_REWARD);
                list.resourceLabel.Set (packItem.itemType, String.Format(msg, packItem.itemNum), UIResourceLabel.State.s_Normal);
            }

        }

        // The counter is advanced locally before any claim; OnGo then uses this advanced value to
        // pick its tile.
        inventoryDto.LoginRewardCounter = InventoryHelper.IncreaseLoginCounter(inventoryDto.LoginRewardCounter, rewards);


        //IsBonusDay
        var item2 = rewards.GetByDayCount(inventoryDto.LoginRewardCounter);
        // On a reward day the tip names that day's reward. Otherwise it names the next reward day
        // and that day's reward, using the pack's last item in each case.
        if (item2 != null)
        {
            String loginText = loc.Get(eLocalizationId.MSG_GEN_DAILY_LOGIN_ON_REWARD_DAY);

            RewardPackProperties pack2 = packData.GetProperties(item2.rewardPackId);
            if (pack2 != null)
            {
                RewardPackItem item3 = pack2.rewards[pack2.rewards.Count - 1];
                textTips.SetText(String.Format(loginText, inventoryDto.LoginRewardCounter, item3.itemNum, loc.Get(item3.itemType)));
            }
        }
        else
        {
            var nextItem = rewards.GetNextByDayCount(inventoryDto.LoginRewardCounter);
            if (nextItem != null)
            {
                String fmt = loc.Get(eLocalizationId.MSG_GEN_DAILY_LOGIN_NOT_ON_REWARD_DAY);

                RewardPackProperties pack4 = packData.GetProperties(nextItem.rewardPackId);
                if (pack4 != null)
                {
                    RewardPackItem item3 = pack4.rewards[pack4.rewards.Count - 1];
                    textTips.SetText(String.Format(fmt, inventoryDto.LoginRewardCounter, nextItem.dayCount, item3.itemNum, loc.Get(item3.itemType)));
                }
            }
        }

        // The template stays in the scene only as a source for clones and is hidden once they are
        // made.
        itemTemplate.SetActive(false);
    }
}
