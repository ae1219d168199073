/*
 * A guild window that builds its page list from whether the player's summary has a guild id.
 * Without a guild id it offers join, search and create pages and asks the join page to fetch data
 * from the server. With a guild id it offers the player's guild and search, and shows the shared
 * leaderboard positioned on this window. Show(false) clears pages and buttons, and in both
 * directions the UI modal lock follows the flag. _Join and _Leave write the guild fields on the
 * player summary, then refresh the left panel, the main UI and the guild fort so they reflect the
 * change.
 */
using UnityEngine;

using JsonFx.Json;

using TelreVo.Ninja.Net;

using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

public class UIGuild : UIPage 
{
    public UIButton btnClose;

    public UIGuild_Create pageCreate;
    public UIGuild_Join   pageJoin;
    public UIGuild_MyGuild pageMyGuild;
    public UIGuild_Search pageSearch;

    public UIGuild_InfoPopup infoPopup;
    public UIGuild_EditPopup editPopup;

    public override string debugName() { return "UIGuild"; }
	
	public void Refersh()
	{
	}

    public void HideAllPopup()
    {
        HideActionList();

        infoPopup.SetActive(false);
        editPopup.SetActive(false);

		GUIController.Instance.leaderboard.SetActive(false);
    }

    public void HideActionList()
    {
        infoPopup.HideActionList();
        pageMyGuild.HideActionList();
    }

    public void ShowGuild(string guildId)
    {
        // The current page is hidden so that only the info popup for the requested guild is
        // visible.
        pages[currPage].SetActive(false);
        infoPopup.Show(guildId, false);
    }
	
	public void Show(bool b)
	{
		// The leaderboard starts hidden, so it is visible only in the branch for a player who
		// already has a guild.
		GUIController.Instance.leaderboard.SetActive(false);
		if (b == true)
        {
            // Old pages are cleared before the pages array is replaced with a new set.
            ClearPages();

            UIKeyboard keyboard = InputManager.Instance.keyboard;
            // Any open on-screen keyboard is closed before the pages are rebuilt.
            keyboard.ForceClose();

            PlayerSummaryDto summary = Player.Instance.UserState.Summary;

            if (string.IsNullOrEmpty(summary.GuildId) == true)
            {
                pages = new UIPanel[3];
                pages[0] = pageJoin;
                pages[1] = pageSearch;
                pages[2] = pageCreate;

				GUIController.Instance.leaderboard.SetActive(false);
                pageJoin.GetDataFromServer();
            }
            else
            {
                pages = new UIPanel[2];
                pages[0] = pageMyGuild;
                pages[1] = pageSearch;
				
				GUIController.Instance.leaderboard.UpdatePosition(transform);
				GUIController.Instance.leaderboard.SetActive(true);
            }

            ClearButton();
            CreateButton();
        }
        else
        {
            ClearPages();
            ClearButton();
        }

        // The modal input lock is on while the window is shown and off after it is hidden.
        InputManager.Instance.SetUIModalLock(b);

        SetActive(b);
        ShowPage(0);


		

    }

    public override void Start()
    {
        base.Start();

        btnClose.evClick += OnClose;
    }

    public void OnClose(UIButton sender)
    {
        // Open action lists are closed before the window hides.
        HideActionList();

        Close();
    }

    public void Close()
    {
        UIKeyboard keyboard = InputManager.Instance.keyboard;
        keyboard.ForceClose();

        Show(false);
    }

    public void _Leave()
    {
        PlayerSummaryDto summary = Player.Instance.UserState.Summary;
        // GuildCrest is left unchanged; UILeftPanel.SetGuildData hides the crest anyway once
        // GuildId is empty.
        summary.GuildId     = string.Empty;
        summary.GuildRole   = 0;
        summary.GuildName   = string.Empty;

        UILeftPanel lp = UIMain.Instance.leftPanel;
        lp.CleanRefershGuild();

        UIMain.Instance.Refresh();

        World.Instance.GuildFort.RefreshLabel();
    }

    public void _Join(string guildId, int crest, string name, int role)
    {
        PlayerSummaryDto summary = Player.Instance.UserState.Summary;
        summary.GuildId      = guildId;
        summary.GuildCrest   = crest;
        summary.GuildName    = name;
        summary.GuildRole    = role;

        UILeftPanel lp = UIMain.Instance.leftPanel;
        lp.CleanRefershGuild();

        UIMain.Instance.Refresh();

        World.Instance.GuildFort.RefreshLabel();
		// Unlike _Leave, joining also refreshes the fort's command buttons.
		World.Instance.GuildFort.RefreshCommandButtons();
    }
}
