/*
 * A popup for donating troops to a guild-chat request. SetInfo sets the popup's vertical viewport
 * position from the chat item's y, then binds the item to the panel, loads the troop list and
 * refreshes. Refersh shows the player's total sends, capped at the maximum donation count, as
 * "sent/max", and refreshes every item.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class UISendTroops : UIEntity 
{
    public UISendTroops_Panel panel;
    
    public UIButton           btnClose;
    public UIButton           btnBg;

    public UITextMeshShadow    textStatus;

    public override string debugName() { return "UISendTroops"; }

    public void Refersh()
    {
        int sendCount = panel.channelChatItem.troopsData.GetAllMySendCount();
        int max = (int)GameDefinitions.DEF_GUILD_MAX_TROOP_DONATION_COUNT;
        sendCount = Mathf.Min(sendCount, max);

        textStatus.SetText(""+sendCount+"/"+max);

        panel.Refersh();
    }

	public void SetInfo(UIChannelChat_Item item, float itemY)
	{
        UIChannelChat_Panel cp = UIMain.Instance.leftPanel.guildChat.panel;

        exClipping clipping = cp.GetComponent<exClipping>();
        if (clipping != null)
        {
            float halfHeight = clipping.height;

            // For a clipping height of 400 and itemY of -100, halfDelta is |1 - 0.25| = 0.75 and
            // w_y is 0.625. An item at y 0 gives 0.75, and one at plus or minus the full height
            // gives 0.25.
            float halfDelta = Mathf.Abs(1.0f - Mathf.Abs(itemY)/halfHeight);
            float w_y = 0.5f * halfDelta + 0.25f;

            UISendTroops ST = UIMain.Instance.sendTroops;
            exViewportPosition vp = ST.GetComponent<exViewportPosition>();
            if (vp != null)
                vp.y = w_y;
        }

		SetActive(true);
		// The chat item must be set before LoadData, because each item created there takes this
		// item's troopsData.
		panel.channelChatItem = item;
		panel.LoadData();
        Refersh();
	}

    public override void Start()
    {
        base.Start();

        btnClose.evClick += OnClose;
    }

    public void OnClose(UIButton sender)
    {
        gameObject.SetActive(false);
    }
}
