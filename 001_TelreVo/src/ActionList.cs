/*
 * Shows a menu of actions on another player, opened from a channel chat message, a leaderboard row
 * or a battle log entry. Each Show overload first calls SetBaseInfo, which resets the buttons
 * through SetDefault so only Visit is on, stores playerId and keeps the dialog and arrow inside
 * the clipping rect. The overload then turns on the buttons that fit the case, and Layout stacks
 * the active ones. Guild role changes wait for ActionListPopup to confirm, then send a request to
 * the server, and the response handlers pass their UI work to UnityThreadHelper.Dispatcher.
 * playerId is the state every action reads, so an action always targets the player from the most
 * recent Show.
 */
using System;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Net;
using JsonFx.Json;
using UnityEngine;
using TelreVo.Ninja;
using TelreVo.Ninja.GameData;
using Localization = TelreVo.Ninja.GameData.Localization;

public class ActionList : MonoBehaviour
{
	public exSpriteBorder		dialog;
	public exSprite				arrow;
	public UITextMeshShadow		playerNameLabel;

	public UIButton			background;
	public UIButton			visitButton;
	public UIButton			assignAsLeaderButton;
	public UIButton			promoteToLeaderButton;
	public UIButton			promoteToElderButton;
	public UIButton			demoteToMemberButton;
	public UIButton			kickoutButton;
	public UIButton			guildinviteButton;
	public UIButton			viewGuildButton;
	public UIButton			reportButton;
	public UIButton			muteButton;
	/// <summary>
	/// Built once in SetDefault with ten entries; its order is the top-to-bottom order Layout uses
	/// for active buttons.
	/// </summary>
	private UIButton[]		buttonList;

	/// <summary>
	/// Set by SetBaseInfo and replaced for guild invite messages. OnViewGuild treats a value
	/// containing "guild_" as a guild id instead of a player id.
	/// </summary>
	private string			playerId;

	/// <summary>
	/// Handlers subscribe to evHandle just before Show; the popup clears its subscribers when it
	/// closes, so each confirmation reaches only the handler added for it.
	/// </summary>
	public ActionListPopup	actionListPopup;

	void Start()
	{
		background.evClick			+= OnClose;
		visitButton.evClick			+= OnVisit;
		promoteToLeaderButton.evClick	+= OnPromoteToLeader;
		// Both leader buttons share one handler, so both send the same GRT_LEADER promote request.
		assignAsLeaderButton.evClick += OnPromoteToLeader;
		promoteToElderButton.evClick	+= OnPromoteToElder;
		demoteToMemberButton.evClick	+= OnDemoteToMember;
		kickoutButton.evClick		+= OnKickout;
		guildinviteButton.evClick	+= OnGuildinvite;
		viewGuildButton.evClick 	+= OnViewGuild;
		reportButton.evClick		+= OnReport;
		muteButton.evClick			+= OnMute;
	}

	private void OnReport(UIButton sender)
	{
		Localization localization = GameData.Instance.data.Localization; 
		string title  =localization.Get(eLocalizationId.MSG_GEN_REPORT_CONFIRM_TITLE);
		string repot = localization.Get(eLocalizationId.MSG_GEN_REPORT_CONFIRM_TEXT);
		// The localized text takes the player name as {0}. Hide runs right after the box opens,
		// and playerId stays set for OnReport_Ok.
		string msg = string.Format (repot, playerNameLabel.GetText ());
		UIMain.Instance.messageBox.Open (title, msg, OnReport_Ok, OnReport_Cancel);
		Hide ();
	}

	private void OnReport_Ok()
	{
		ReportBlackList req = new ReportBlackList ();
		req.PlayerId = playerId;
		
		// The method group resolves to the OnReport(Response) overload, which handles the reply.
		Connection.Instance.Server.ReportBlackList (req, OnReport);
	}

	private void OnReport_Cancel()
	{
		//No action necessary
	}

	/// <summary>
	/// Codes 0, 1 and 2 each map to a logger message. Any other code writes only the log line, and
	/// a null payload returns silently.
	/// </summary>
	private void OnReport(Response response)
	{
		ReportBlackListResponseDto responseDto = (ReportBlackListResponseDto)response.Object;
		if (responseDto == null)
		{
			return;
		}

		UniversalLogger.LogInfo ("OnReport > " + responseDto.RespondCode);
		UILogger log = UIStatic.Instance.logger;
		switch (responseDto.RespondCode) 
		{
			case 0:
				UnityThreadHelper.Dispatcher.Dispatch(()=> log.LogInfo (eLocalizationId.MSG_GEN_PLAYER_REPORTED_SUCCESSFULLY)); 
				break;		
			case 1:
				UnityThreadHelper.Dispatcher.Dispatch(()=> log.LogInfo (eLocalizationId.MSG_GEN_PLAYER_ALREADY_REPORTED)); 
				break;	
			case 2:
				UnityThreadHelper.Dispatcher.Dispatch(()=> log.LogError (eLocalizationId.MSG_GEN_TOO_MANY_REPORTS_SENT)); 
				break;	
		}
	}

	private void OnMute(UIButton sender)
	{
		Localization localization = GameData.Instance.data.Localization; 
		string title  =localization.Get(eLocalizationId.MSG_GEN_MUTE_CONFIRM_TITLE);
		string repot = localization.Get(eLocalizationId.MSG_GEN_MUTE_CONFIRM_TEXT);
		string msg = string.Format (repot, playerNameLabel.GetText ());
		UIMain.Instance.messageBox.Open (title, msg, OnMute_Ok, OnMute_Cancel);
		Hide ();
	}

	public void OnMute_Ok()
	{
		// Mutes by playerId in the local public chat panel only; no server request is made here.
		UIMain.Instance.leftPanel.publicChat.panel.Mute(playerId);
		UIStatic.Instance.logger.LogInfo (eLocalizationId.MSG_GEN_CHAT_MUTE_FEEDBACK_TXT);
	}

	public void OnMute_Cancel()
	{
		//No action necessary
	}

	private void OnViewGuild(UIButton sender)
	{
		// A guild id opens the guild screen without a server call and returns before Hide, so the
		// list stays open in that case.
		if(playerId.Contains ("guild_"))
		{
			ShowGuildScreen (playerId);
			return;
		}

		GetPlayerGuildId req = new GetPlayerGuildId ();
		req.PlayerId = playerId;

		Connection.Instance.Server.GetPlayerGuildId (req, OnCmdGetPlayerGuildId);
		Hide ();
	}

	private void OnCmdGetPlayerGuildId_Show(GetPlayerGuildIdResponseDto dto)
	{
		// Cached chat items are updated with the fetched guild info before the empty check, so
		// this also happens for a player with no guild.
		UIChannelChat_Panel panel = UIMain.Instance.leftPanel.publicChat.panel;

		// update all chat items in cache
		panel.UpdateAllPublicMessageGuildInfo(dto);

		if (string.IsNullOrEmpty (dto.GuildId))
		{
			//not in any guild yet!
			Localization localization = GameData.Instance.data.Localization; 
			string msg = playerNameLabel.GetText () + " " + localization.Get(eLocalizationId.MSG_GEN_NOTIFY_EVENT_LEFT);
			UIStatic.Instance.logger.LogError(msg);
			return;
		}

		ShowGuildScreen (dto.GuildId);
	}

	private void ShowGuildScreen(string guildId)
	{
		UIMain uiMain = UIMain.Instance; 

		// Reuses the full guild screen when it is already open; otherwise it opens the separate
		// viewGuild screen.
		if (uiMain.guild.activeSelf ())
		{
			// UIGuild is active then use that one
			uiMain.guild.ShowGuild (guildId);
		}
		else
		{
			uiMain.viewGuild.ShowGuild (guildId);
		}
	}

	private void OnCmdGetPlayerGuildId(Response response)
	{
		GetPlayerGuildIdResponseDto dto = (GetPlayerGuildIdResponseDto)response.Object;
		if(dto == null)  { return; }
		// The screen update is dispatched, and a null payload shows nothing.
		UnityThreadHelper.Dispatcher.Dispatch(()=>
		                               {
			OnCmdGetPlayerGuildId_Show(dto);
		});
	}

	private void RefershGuildPanel()
	{
		UnityThreadHelper.Dispatcher.Dispatch(()=>
		{
			RefershGuildPanel_();
		});
	}

	/// <summary>
	/// Refreshes only when both the guild screen and its my-guild page are active; otherwise it
	/// does nothing.
	/// </summary>
	private void RefershGuildPanel_()
	{
		UIMain instance = UIMain.Instance;
		UIGuild guild = instance.guild;
		if (!guild.activeSelf())
		{
			return;
		}
		
		UIGuild_MyGuild myGuild = guild.pageMyGuild;
		if (!myGuild.activeSelf())
		{
			return;
		}
		
		myGuild.Refersh();
	}

	private void OnPromoteToLeader(UIButton sender)
	{
		Localization localization = GameData.Instance.data.Localization;
		
		// Ask if user really wants to promote the player
		string title = localization.Get(eLocalizationId.MSG_GEN_PROMOTE_TO_LEADER_CONFIRMATION_TITLE);
		string content = localization.Get(eLocalizationId.MSG_GEN_PROMOTE_TO_LEADER_CONFIRMATION);
		// The confirmation text takes the player name as {0} and the target role name as {1}.
		string msg = string.Format(content, playerNameLabel.GetText (), 
		                           	localization.Get(eLocalizationId.MSG_NAME_GRT_LEADER));
		
		actionListPopup.evHandle += OnPromoteToLeader_SendCmd;
		actionListPopup.Show (title, msg);
	}

	public void OnPromoteToLeader_SendCmd(bool isOk)
	{
		if (isOk)
		{
			// Send promote to leader request to server for current player 
			GuildPromote req = new GuildPromote ();
			req.PlayerId = playerId;
			req.GuildRoleId = (int)GuildRoleType.GRT_LEADER;
			
			Connection.Instance.Server.GuildPromote (req, OnCmdPromoteToLeader);
		}
		// Hide runs for both OK and Cancel.
		Hide ();
	}

	private void OnCmdPromoteToLeader(Response response)
	{
		GuildPromoteResponseDto responseDto = (GuildPromoteResponseDto)response.Object;
		if (responseDto == null)
		{  
			return; 
		}
		
		// Update the current player game data to be elder
		PlayerSummaryDto summaryDto = Player.Instance.UserState.Summary;
		// On success the viewing player's own cached summary role is set to GRT_ELDER directly in
		// this callback, without dispatching.
		if (responseDto.IsOk)
		{
			summaryDto.GuildRole = (int)GuildRoleType.GRT_ELDER;
		}
		
		// The refresh is requested whether or not the request succeeded, and the error message
		// follows it.
		RefershGuildPanel ();
		
		//error checking
		if (!responseDto.IsOk)
		{
			UnityThreadHelper.Dispatcher.Dispatch (() => {
				UIStatic.Instance.logger.LogError(eLocalizationId.MSG_GEN_GENERIC_NO_PERFORM_ACTION);
			});
		}
	}

	private void OnPromoteToElder(UIButton sender)
	{
		Localization localization = GameData.Instance.data.Localization;
		
		// Ask if user really wants to promote the player
		string title = localization.Get(eLocalizationId.MSG_GEN_PROMOTE_TO_ADMIN_CONFIRMATION_TITLE);
		// Promoting to elder uses the ADMIN confirmation texts with the elder role name as {1}.
		string content = localization.Get(eLocalizationId.MSG_GEN_PROMOTE_TO_ADMIN_CONFIRMATION);
		string msg = string.Format(content, playerNameLabel.GetText (), 
		                           	localization.Get(eLocalizationId.MSG_NAME_GRT_ELDER));

		actionListPopup.evHandle += OnPromoteToElder_SendCmd;
		actionListPopup.Show (title, msg);
	}

	public void OnPromoteToElder_SendCmd(bool isOk)
	{		
		if (isOk)
		{
			// Send promote to elder request to server for current player 
			GuildPromote req = new GuildPromote ();
			req.PlayerId = playerId;
			req.GuildRoleId = (int)GuildRoleType.GRT_ELDER;
			                                   
			Connection.Instance.Server.GuildPromote (req, OnCmdPromoteToElder);
		}
		Hide ();
	}

	private void OnCmdPromoteToElder(Response response)
	{
		GuildPromoteResponseDto responseDto = (GuildPromoteResponseDto)response.Object;
		if (responseDto == null)
		{  
			return; 
		}

		RefershGuildPanel ();
		
		//error checking
		if (!responseDto.IsOk)
		{
			UnityThreadHelper.Dispatcher.Dispatch (() => {
				UIStatic.Instance.logger.LogError(eLocalizationId.MSG_GEN_GENERIC_NO_PERFORM_ACTION);
			});
		}
	}

    private void OnDemoteToMember(UIButton sender)
	{
		Localization localization = GameData.Instance.data.Localization; 
		
		// Ask if user really wants to demote the player
		string title  = localization.Get(eLocalizationId.MSG_GEN_DEMOTE_TO_MEMBER_CONFIRMATION_TITLE);
		string content = localization.Get(eLocalizationId.MSG_GEN_DEMOTE_TO_MEMBER_CONFIRMATION);
		string msg = string.Format(content, playerNameLabel.GetText (), 
		                           	localization.Get(eLocalizationId.MSG_NAME_GRT_MEMBER));
		
		actionListPopup.evHandle += OnDemoteToMember_SendCmd;
		actionListPopup.Show (title, msg);
	}

	public void OnDemoteToMember_SendCmd(bool isOk)
	{		
		if (isOk)
		{
			// Send promote to member request to server for current player 
			GuildPromote req = new GuildPromote ();
			req.PlayerId = playerId;
			// Demotion uses the same GuildPromote request; only GuildRoleId selects the new role.
			req.GuildRoleId = (int)GuildRoleType.GRT_MEMBER;
			                                   
			Connection.Instance.Server.GuildPromote (req, OnCmdDemoteToMember);
		}

		Hide ();
	}

	private void OnCmdDemoteToMember(Response response)
	{
		GuildPromoteResponseDto responseDto = (GuildPromoteResponseDto)response.Object;
		if (responseDto == null)
		{
			return; 
		}

		RefershGuildPanel ();
		
		//error checking
		if (!responseDto.IsOk)
		{
			UnityThreadHelper.Dispatcher.Dispatch (() => {
				UIStatic.Instance.logger.LogError(eLocalizationId.MSG_GEN_GENERIC_NO_PERFORM_ACTION);
			});
		}
	}

    private void OnKickout(UIButton sender)
	{
		Localization localization = GameData.Instance.data.Localization; 
		
		// Ask if user really wants to kick out the player
		string title  = localization.Get(eLocalizationId.MSG_GEN_KICK_MEMBER_CONFIRMATION_TITLE);
		string content = localization.Get(eLocalizationId.MSG_GEN_KICK_MEMBER_CONFIRMATION);
		string msg = string.Format(content, playerNameLabel.GetText ());
		
		actionListPopup.evHandle += OnKickout_SendCmd;
		actionListPopup.Show (title, msg);
	}

	public void OnKickout_SendCmd(bool isOk)
	{		
		if (isOk)
		{
			// Send kick out request to server for current player 
			GuildPromote req = new GuildPromote ();
			req.PlayerId = playerId;
			// Kicking out is a GuildPromote with GRT_NULL as the role.
			req.GuildRoleId = (int)GuildRoleType.GRT_NULL;
			                                   
			Connection.Instance.Server.GuildPromote (req, OnCmdKickout);
		}

		Hide ();
	}

	private void OnCmdKickout(Response response)
	{
		GuildPromoteResponseDto responseDto = (GuildPromoteResponseDto)response.Object;
		if (responseDto == null)
		{  
			return; 
		}

		RefershGuildPanel ();
		//error checking
		if (!responseDto.IsOk)
		{
			UnityThreadHelper.Dispatcher.Dispatch (() => {
				UIStatic.Instance.logger.LogError(eLocalizationId.MSG_GEN_GENERIC_NO_PERFORM_ACTION);
			});
		}
	}

    private void OnGuildinvite(UIButton sender)
	{
		// The invite is sent at once, with no confirmation step.
		GuildInvite req = new GuildInvite ();
		req.PlayerId = playerId;
		
		Connection.Instance.Server.GuildInvite (req, OnCmdGuildInvite);
        Hide ();
    }

	private void OnCmdGuildInvite(Response response)
	{
		GuildInviteResponseDto responseDto = (GuildInviteResponseDto)response.Object;
		if (responseDto == null) 
		{ 
			return; 
		}

		// locId starts as MSG_NULL and isError as true, so an unlisted code shows nothing, and
		// only r_ok is logged as info.
		eLocalizationId locId = eLocalizationId.MSG_NULL;
		bool isError = true;
		switch ((GuildInviteResponseDto.Respond)responseDto.RespondCode) 
		{
			case GuildInviteResponseDto.Respond.r_ok:
				locId = eLocalizationId.MSG_GEN_GUILD_INVITATION_OK;
				isError = false;
				break;

			case GuildInviteResponseDto.Respond.r_no_guildfort:
				locId = eLocalizationId.MSG_GEN_GUILD_INVITATION_FAILED_NO_GUILDFORT;
				break;

			case GuildInviteResponseDto.Respond.r_already_in_guild:
				locId = eLocalizationId.MSG_GEN_GUILD_INVITATION_FAILED_ALREADY_IN_GUILD;
				break;

			case GuildInviteResponseDto.Respond.r_already_invite:
				locId = eLocalizationId.MSG_GEN_GUILD_INVITATION_FAILED_AVATAR_ALREADY_HAS_AN_INVITE;
				break;
			
			case GuildInviteResponseDto.Respond.r_fail:
				locId = eLocalizationId.MSG_GEN_GUILD_JOIN_FAIL_GENERIC;
				break;
		}

		if (locId != eLocalizationId.MSG_NULL)
		{
			if (isError)
			{
				UnityThreadHelper.Dispatcher.Dispatch (() => {
					UIStatic.Instance.logger.LogError(locId);
				});
			}
			else
			{
				UnityThreadHelper.Dispatcher.Dispatch (() => {
					UIStatic.Instance.logger.LogInfo(locId);
				});
			}
		}
    }

    private void OnClose(UIButton sender)
	{
        Hide ();
    }

	private void SetDefault()
	{
		// Hides the background and moves the menu to x 323; the channel chat overload later moves
		// it to x -244.
		background.SetActive (false);
		gameObject.transform.position = new Vector3 (323.0f, 0.0f, 0.0f);
		// The object is active while the button texts are set and is turned off again at the end;
		// SetBaseInfo turns it back on.
		gameObject.SetActive (true);

		Localization localization = GameData.Instance.data.Localization; 
		// All labels wrap to the promote-to-leader button's width minus 10.
		float buttonWidth = promoteToLeaderButton.GetSize().x - 10f;

		string ConfirmationMsg = localization.Get(eLocalizationId.MSG_GEN_GUILD_PROMOTE_GUILD_MASTER_BTN);
		string msg = string.Format(ConfirmationMsg,  localization.Get(eLocalizationId.MSG_NAME_GRT_LEADER));
		assignAsLeaderButton.SetActive (true);
		assignAsLeaderButton.SetText (msg, buttonWidth);

		// The promote-to-leader and promote-to-elder labels share one format string, with the role
		// name as {0}.
		ConfirmationMsg = localization.Get(eLocalizationId.MSG_GEN_GUILD_PROMOTE_BTN);
		msg = string.Format(ConfirmationMsg,  localization.Get(eLocalizationId.MSG_NAME_GRT_LEADER));
		promoteToLeaderButton.SetActive (true);
		promoteToLeaderButton.SetText (msg, buttonWidth);

		msg = string.Format(ConfirmationMsg,  localization.Get(eLocalizationId.MSG_NAME_GRT_ELDER));
		promoteToElderButton.SetActive (true);
		promoteToElderButton.SetText (msg, buttonWidth);

		ConfirmationMsg = localization.Get(eLocalizationId.MSG_GEN_GUILD_DEMOTE_BTN);
		msg = string.Format(ConfirmationMsg, localization.Get(eLocalizationId.MSG_NAME_GRT_MEMBER));
		demoteToMemberButton.SetActive (true);
		demoteToMemberButton.SetText (msg, buttonWidth);

		muteButton.SetActive (true);
		muteButton.SetText (localization.Get (eLocalizationId.MSG_GEN_CHAT_MUTE_BTN), buttonWidth);

		gameObject.SetActive (false);

		if (buttonList == null)
		{
			buttonList = new UIButton[10] { visitButton,
											promoteToLeaderButton,
											assignAsLeaderButton,
											promoteToElderButton,
											demoteToMemberButton,
											kickoutButton,
											guildinviteButton,
											viewGuildButton,
											reportButton,
											muteButton };
		}

		// Every button, including those just labelled, is turned off, leaving only Visit on.
		foreach (UIButton button in buttonList)
		{
			button.SetActive(false);
		}

		visitButton.SetActive(true);
	}

    /// <summary>
    /// Turns on role buttons from the viewing player's role and the target's role. A leader viewing
    /// an elder gets assign-as-leader, demote and kick. A leader or an elder viewing a member gets
    /// promote-to-elder and kick. Any other pair adds nothing.
    /// </summary>
    private void ShowGuildControl(int roleId)
    {
        PlayerState curPlayerState = Player.Instance.UserState;

		if (curPlayerState.Summary.GuildRole == (int)GuildRoleType.GRT_LEADER)
		{
			if (roleId == (int)GuildRoleType.GRT_ELDER)
			{

				assignAsLeaderButton.SetActive (true);
				promoteToLeaderButton.SetActive (false);
				demoteToMemberButton.SetActive (true);
				kickoutButton.SetActive (true);
			}
			if (roleId == (int)GuildRoleType.GRT_MEMBER)
			{
				assignAsLeaderButton.SetActive  (false);
				promoteToLeaderButton.SetActive (false);
				promoteToElderButton.SetActive (true);
				kickoutButton.SetActive (true);
			}
		}
		if (curPlayerState.Summary.GuildRole == (int)GuildRoleType.GRT_ELDER && 
			roleId == (int)GuildRoleType.GRT_MEMBER)
		{
			promoteToElderButton.SetActive (true);
			kickoutButton.SetActive (true);
		}
    }

	// Channelchat
	public void Show(UIChannelChat_Item item, exClipping clippingRect)
	{
		ChannelMessage message = item.data; 
		Vector3 position = item.transform.position;
		// Anchors the menu at the item's bottom edge; for example, an item at y 100 and height 40
		// gives y 80.
		position.y -= item.GetSize().y * 0.5f;
		SetBaseInfo (message.PlayerId, message.PlayerName, position, clippingRect);

		// Keeps the y and z from SetBaseInfo and overrides x. The background is turned on only for
		// chat, so a click outside the menu closes it through OnClose.
		gameObject.transform.position = new Vector3 (-244.0f, gameObject.transform.position.y, gameObject.transform.position.z);
		background.SetActive(true);

		switch(message.Type)
		{
			case (int)MessageType.GuildInvite:
				ChannelMessage.GuildInviteData guildInviteData = JsonReader.Deserialize<ChannelMessage.GuildInviteData>(message.Data);
				// A null payload returns before Layout runs.
				if(guildInviteData == null)  { return; }
				
				// For an invite message the actions target the invited player, not the sender, so
				// both playerId and the name label are replaced.
				playerId = guildInviteData.InvitedPlayerId;
				playerNameLabel.SetText (guildInviteData.InvitedPlayerName);
				break;
			case (int)MessageType.GuildMessage:
				ChannelMessage.GuildMessageData guildMessageData = JsonReader.Deserialize<ChannelMessage.GuildMessageData>(message.Data);
				if(guildMessageData == null)  { return; }				

				ShowGuildControl(guildMessageData.GuildRole);
				break;
			case (int)MessageType.PublicMessage:
				ChannelMessage.PublicMessageData dataPublicMessage = JsonReader.Deserialize<ChannelMessage.PublicMessageData>(message.Data);
				if(dataPublicMessage == null)  { return; }
				
				PlayerState userState = Player.Instance.UserState;
                // No guild adds Invite if the viewer is a leader or elder. A different guild adds
                // View Guild, and the same guild adds neither. Report and Mute are turned on for
                // every public message.
                if (string.IsNullOrEmpty (dataPublicMessage.GuildId) ) 
				{
					if(userState.Summary.GuildRole == (int)GuildRoleType.GRT_LEADER
						|| userState.Summary.GuildRole == (int)GuildRoleType.GRT_ELDER)
					{
						guildinviteButton.SetActive(true);
					}
				}
				else if(userState.Summary.GuildId != dataPublicMessage.GuildId)
				{
					viewGuildButton.SetActive(true);
				}
				reportButton.SetActive (true);
				muteButton.SetActive (true);
				break;
		}
		Layout ();
	}

	// LeaderBoard
	public void Show(UILeaderboard_RankingListItem item, exClipping clippingRect)
	{
		SetBaseInfo (item.Entry.PlayerId, item.Details.Name, item.transform.position, clippingRect);

        PlayerSummaryDto summary = Player.Instance.UserState.Summary;
        // Same three-way check as a public chat message, except that a shared guild shows the role
        // controls instead of nothing.
        if (string.IsNullOrEmpty (item.guildId)) 
        {
            if (summary.GuildRole == (int)GuildRoleType.GRT_LEADER
                || summary.GuildRole == (int)GuildRoleType.GRT_ELDER)
            {
                guildinviteButton.SetActive(true);
            }
        }
        else if (item.guildId == summary.GuildId) 
        {
            // in same guild
            ShowGuildControl (item.guildRoleId);
        }
        else 
        {
            viewGuildButton.SetActive (true);
        }

        // Visit is on only when the row has a player name.
        visitButton.SetActive(!string.IsNullOrEmpty(item.Details.Name));
		Layout ();
	}

	public void Show(UIBattleLog_ListItem item, exClipping clippingRect)
	{
		// A battle log entry keeps only the Visit button from SetDefault, targeting the attacker.
		SetBaseInfo (item.Info.AttackerId, item.Info.AttackerName, item.transform.position, clippingRect);
		Layout ();
	}

	private void SetBaseInfo(string playerId, string playerName, Vector3 itemPos, exClipping clippingRect)
	{
		SetDefault ();
		// SetDefault leaves the object inactive, so it is turned back on here.
		gameObject.SetActive(true);
		
		this.playerId = playerId;
		
		Vector3 position = transform.position;
		position.y = itemPos.y;
		transform.position = position;
		SetPosition (dialog, position, clippingRect);
		// The arrow is kept within 95% of the clip rect's bounds instead of the full rect.
		SetPosition (arrow,  position, clippingRect, 0.95f);
		playerNameLabel.SetText(playerName);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Moves the sprite to the target y, then shifts it in clipping-rect space so its bounding rect
	/// stays inside clippedRect scaled by scaleRect. The top is checked first, and the bottom only
	/// when the top fits, so a sprite taller than the rect lines up with the top. For example, with
	/// local y 100, bounding yMax 50 and clip yMax 120, the top is 150 and the sprite moves down 30
	/// to y 70; with a scale of 0.95 the limit is 114 and it moves down 36.
	/// </summary>
	private void SetPosition(exSpriteBase sprite, Vector3 position, exClipping clippingRect, float scaleRect=1.0f)
	{
		Vector3 spritePosition = sprite.transform.position;
		spritePosition.y = position.y;
		sprite.transform.position = spritePosition;

		Vector3 position_C = clippingRect.transform.InverseTransformPoint(spritePosition);

		float yMax = position_C.y + sprite.boundingRect.yMax;
		float screenMaxY = clippingRect.clippedRect.yMax * scaleRect;
		if (yMax > screenMaxY)
		{
			position_C.y -= (yMax-screenMaxY);
		}
		else
		{
			float yMin = position_C.y + sprite.boundingRect.yMin;
			float screenMinY = clippingRect.clippedRect.yMin * scaleRect;
			if (yMin < screenMinY)
			{
				position_C.y += (screenMinY-yMin);
			}
		}
		
		sprite.transform.position = clippingRect.transform.TransformPoint(position_C);
	}

	private void OnVisit(UIButton sender)
	{
		// Visit does not call Hide, unlike the other actions.
		GameStateManager.Instance.LoadVisitMapTransition (playerId, false);
	}

	/// <summary>
	/// Stacks active buttons in buttonList order, starting at local y 110 and stepping 90 down, and
	/// skips inactive ones. For example, Visit, Report and Mute land at 110, 20 and -70. It needs
	/// buttonList, which SetDefault builds.
	/// </summary>
	private void Layout()
	{
		const float buttonPositionY = 110.0f;
		const float limit = 90.0f;
		float nextPosition = 0.0f;
		foreach (UIButton button in buttonList)
		{
			if (!button.activeSelf())
			{
				continue;
			}

			Vector3 pos = button.gameObject.transform.localPosition;
			pos.y = buttonPositionY -  nextPosition;
			button.gameObject.transform.localPosition = pos;

			nextPosition += limit;
		}
	}
}
