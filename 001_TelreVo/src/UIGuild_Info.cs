/*
 * Shows one guild's details next to the shared leaderboard and offers join, can't-join, leave or
 * edit actions. Show points the leaderboard at the guild and requests GuildGetInfo. The reply
 * reaches SetInfo on Unity's main thread, which stores the summary, picks the visible buttons and
 * fills the text fields. The action handlers read that stored summary and send join or leave
 * requests, whose replies update the player's summary and the main UI. The edit popup reuses the
 * static text helpers to select values by label.
 */
using UnityEngine;
using System;
using TelreVo.Ninja;
using GuildInfo = TelreVo.Ninja.Game.ServiceModel.Dtos.GuildInfo;
using TelreVo.Ninja.Net;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using eLangageType = TelreVo.Ninja.GameData.Localization.eLanguages;
using Localization = TelreVo.Ninja.GameData.Localization;

public class UIGuild_Info : UIEntity
{
	public UIButton btnLeave;
	public UIButton btnJoin;
	public UIButton btnEdit;
	public UIButton btnCannotJoin;
	public exSprite spCrest;
	public UITextMeshShadow textLang;
	public UITextMeshShadow textGuildName;
	public UITextMeshShadow textType;
	public UITextMeshShadow textRequirePoint;
	public UITextMeshShadow textMembersCount;
	public UITextMeshShadow textDesc;
	public GameObject leaveGroup;
	public UIButton LG_btnLeave;
	public UIButton LG_btnCancel;

	/// <summary>
	/// Assigned in Show; until then Refersh, HideActionList, SetActive and OnGuildGetInfo do
	/// nothing with it.
	/// </summary>
	UILeaderboard leaderboard;
	string guildId;

	/// <summary>
	/// Reason logged when the can't-join button is tapped; SetInfo sets it whenever it shows that
	/// button.
	/// </summary>
	eLocalizationId cannotJoinMsg = eLocalizationId.MSG_NULL;

	/// <summary>
	/// Last summary passed to SetInfo. OnJoin and OnEdit read it, so they depend on a reply having
	/// arrived.
	/// </summary>
	GuildSummary guildSummary;

	public override string debugName ()
	{
		return "UIGuild_Info";
	}

	public void Refersh ()
	{
		if (leaderboard == null) {
			return;
		}

		leaderboard.Refersh ();
	}

	public void HideActionList ()
	{
		if (leaderboard == null) {
			return;
		}
		
		if (leaderboard.rankingList == null) {
			return;
		}
		
		if (leaderboard.rankingList.actionList == null) {
			return;
		}
		
		leaderboard.rankingList.actionList.Hide ();
	}

	public override void Start ()
	{
		base.Start ();

		// Action buttons start hidden and the text blank until SetInfo runs.
		this.btnJoin.SetActive (false);
		this.btnLeave.SetActive (false);
		this.btnEdit.SetActive (false);
		textLang.SetText( string.Empty );
		textGuildName.SetText( string.Empty );
		textType.SetText( string.Empty );
		textRequirePoint.SetText( string.Empty );
		textMembersCount.SetText( string.Empty );
		textDesc.SetText (string.Empty );

		btnLeave.evClick += OnLeave;
		btnJoin.evClick += OnJoin;
		btnEdit.evClick += OnEdit;
		btnCannotJoin.evClick += OnCannotJoin;
		LG_btnLeave.evClick += OnLeaveGroup_Leave;
		LG_btnCancel.evClick += OnLeaveGroup_Cancel;
	}

	public override void SetActive (bool b)
	{
		// Once Show has assigned the leaderboard, it is shown and hidden together with this panel.
		if (leaderboard != null)
		{
			leaderboard.SetActive (b);
		}

		base.SetActive (b);
	}

	public void OnLeaveGroup_Leave (UIButton sender)
	{
		PlayerSummaryDto p = Player.Instance.UserState.Summary;
		GuildLeave info = new GuildLeave ();
		// Leaves the player's own guild, taken from the summary rather than from the guild being
		// viewed. The guild UI is updated and closed at once, and OnCmdGuildLeave applies the
		// reply.
		info.GuildId = p.GuildId;
		Connection.Instance.Server.GuildLeave (info, OnCmdGuildLeave);
		UIMain.Instance.guild._Leave ();
		leaveGroup.SetActive (false);
		UIMain.Instance.guild.Close ();
		UIMain.Instance.SelectBuilding (null);
	}

	public void OnLeaveGroup_Cancel (UIButton sender)
	{
		leaveGroup.SetActive (false);
	}

	public void OnEdit (UIButton sender)
	{
		HideActionList ();
		UIMain.Instance.guild.HideActionList ();
		UIMain.Instance.guild.editPopup.Show (guildSummary);
	}

	public void OnCannotJoin (UIButton sender)
	{
		HideActionList ();
		
		if (cannotJoinMsg == eLocalizationId.NULL) {
			return;
		}
		
		UIStatic.Instance.logger.LogError (cannotJoinMsg);
	}

	public void OnJoin (UIButton sender)
	{
		HideActionList ();

		PlayerState player = Player.Instance.UserState;
		// Rating is checked again at tap time. Invite-only guilds open the request popup, open
		// guilds send a join, and closed guilds send nothing. Past the rating check, both guild
		// views close in every case.
		if (guildSummary.Info.MinPointToJoin > player.Summary.Rating) {
			return;
		}

		if ((int)GuildType.GLT_INV_ONLY == guildSummary.Info.GuildType) {
			UIMain.Instance.joinGuildRequest.Show (guildSummary);
		} else if ((int)GuildType.GLT_ANYONE == guildSummary.Info.GuildType) {
			GuildJoin info = new GuildJoin();
			info.GuildId = this.guildId;
			Connection.Instance.Server.GuildJoin (info, OnCmdGuildJoin);
		}

		UIMain.Instance.guild.Close ();
		UIMain.Instance.viewGuild.Close ();
	}

	void OnCmdGuildJoin (Response response)
	{
		GuildJoinResponseDto ret = (GuildJoinResponseDto)response.Object;
		if (ret == null) {
			return;
		}

		// Code 0 is success, 1 shows the full-guild message, and any other code shows a generic
		// failure. The success text is formatted before dispatching, with the guild name filling
		// the format.
		switch (ret.RespondCode) {
		case 0:
			Localization loc = GameData.Instance.data.Localization;
			string fmt = loc.Get (eLocalizationId.MSG_GEN_GUILD_JOIN_OK);
			string str = string.Format( fmt, ret.Name );
			UnityThreadHelper.Dispatcher.Dispatch(() => {
				UIStatic.Instance.logger.LogInfo (str);
				// Records the new membership locally with the member role.
				UIMain.Instance.guild._Join (ret.Id, ret.Crest, ret.Name, (int)GuildRoleType.GRT_MEMBER);
			});
			break;
		case 1:
			UnityThreadHelper.Dispatcher.Dispatch(() => {
				UIStatic.Instance.logger.LogInfo (eLocalizationId.MSG_GEN_TROOP_REQUEST_FAIL_GUILDFORT_FULL);
			});
			break;
		default:
			UnityThreadHelper.Dispatcher.Dispatch(() => {
				UIStatic.Instance.logger.LogError (eLocalizationId.MSG_GEN_GUILD_JOIN_FAIL_GENERIC);
			});
			break;
		}
	}

	public void OnLeave (UIButton sender)
	{
		HideActionList ();
		// Only opens the confirmation group; its leave button sends the request.
		leaveGroup.SetActive (true);
	}

	void OnCmdGuildLeave (Response response)
	{
		GuildLeaveResponseDto ret = (GuildLeaveResponseDto)response.Object;
		if (ret == null) {
			return;
		}

		// On success the guild id and crest are cleared, and the main UI refreshes either way.
		UnityThreadHelper.Dispatcher.Dispatch(() => {
			if (ret.IsOk) {
				PlayerState p = Player.Instance.UserState;
				p.Summary.GuildId = string.Empty;
				p.Summary.GuildCrest = 0;
			}

			UIMain.Instance.Refresh ();
		});
	}

	public void Show (string guildId, bool showYourself)
	{
		this.guildId = guildId;

		// The leaderboard comes from GUIController and is positioned against this panel's
		// transform.
		leaderboard = GUIController.Instance.leaderboard;
		leaderboard.SetActive (true);
		GUIController.Instance.leaderboard.UpdatePosition (this.transform);
		leaderboard.ShowGuild (guildId, showYourself);

		GuildGetInfo info = new GuildGetInfo ();
		info.GuildId = guildId;
		Connection.Instance.Server.GuildGetInfo (info, OnGuildGetInfo);
	}

	/// <summary>
	/// Maps a guild type to its localized label, or to an empty string for an unknown type; these
	/// labels match FillType's entries.
	/// </summary>
	public static string TypeToText (int guildType)
	{
		Localization loc = GameData.Instance.data.Localization;
		
		switch (guildType) {
		case (int)GuildType.GLT_ANYONE:
			return loc.Get( eLocalizationId.MSG_NAME_GLT_ANYONE );
		case (int)GuildType.GLT_INV_ONLY:
			return loc.Get( eLocalizationId.MSG_NAME_GLT_INV_ONLY );
		case (int)GuildType.GLT_CLOSED:
			return loc.Get( eLocalizationId.MSG_NAME_GLT_CLOSED );
		default:
			return string.Empty;
		}
	}

	public static string RoleToText (int guildRoleId)
	{
		Localization loc = GameData.Instance.data.Localization;
				
		switch ((GuildRoleType)guildRoleId) {
		case GuildRoleType.GRT_MEMBER:
			return loc.Get (eLocalizationId.MSG_NAME_GRT_MEMBER);
		case GuildRoleType.GRT_ELDER:
			return loc.Get (eLocalizationId.MSG_NAME_GRT_ELDER);
		case GuildRoleType.GRT_LEADER:
			return loc.Get (eLocalizationId.MSG_NAME_GRT_LEADER);
		default:
			return string.Empty;
		}
	}

	public static string LangToText (int langId)
	{
		Localization loc = GameData.Instance.data.Localization;
		// Casts straight to the language enum, the inverse of FillLang's index order.
		return loc.Get( (eLangageType)langId );
	}

	void SetInfo (GuildSummary data)
	{
		// The summary is stored even when null, so later taps see the latest reply.
		guildSummary = data;

		if (data == null) {
			return;
		}

		GuildInfo info = data.Info;

		if (info == null) {
			return;
		}

		PlayerState player = Player.Instance.UserState;
		this.btnJoin.SetActive (false);
		this.btnCannotJoin.SetActive (false);
		this.btnLeave.SetActive (false);
		this.btnEdit.SetActive (false);

		bool isResetTime = false;
		// Join options need a guild fort entity that is not in the Operate state. With no fort, or
		// with one that is operating, no join button appears.
		GuildFort gf = (GuildFort)World.Instance.FindEntityByAssetId (eEntityAssetId.BBS_GUILD_FORT);
		if (gf != null && gf.Dto.State != WorldEntityState.Operate) {
			isResetTime = true;
		}

		// A player with no guild sees join or can't-join for open and invite-only guilds, with
		// rating checked before size; a closed guild shows neither. A member of this guild sees
		// leave, plus edit if leader. A member of another guild sees no action.
		if (string.IsNullOrEmpty (player.Summary.GuildId)) {
			if ((int)GuildType.GLT_ANYONE == info.GuildType || (int)GuildType.GLT_INV_ONLY == info.GuildType) {
				if (isResetTime) {
					if (data.Info.MinPointToJoin > player.Summary.Rating) {
						this.btnCannotJoin.SetActive (true);
						cannotJoinMsg = eLocalizationId.MSG_GEN_GUILD_JOIN_FAIL_NO_SCORE;
					} else if (data.MembersCount >= GameDefinitions.DEF_GUILD_MAX_SIZE) {
						this.btnCannotJoin.SetActive (true);
						cannotJoinMsg = eLocalizationId.MSG_GEN_GUILD_JOIN_FAIL_FULL;
					} else {
						this.btnJoin.SetActive (true);
					}
				}
			}
		} else if (info.Id == player.Summary.GuildId) {
			this.btnLeave.SetActive (true);
			if (player.Summary.GuildRole == (int)GuildRoleType.GRT_LEADER) {
				this.btnEdit.SetActive (true);
			}
		}

		textGuildName.SetText( info.Name );
		UIGuildCrest.Set (spCrest, info.Crest);
		textType.SetText( TypeToText (info.GuildType) );
		textRequirePoint.SetText( "" + info.MinPointToJoin );
		textDesc.SetText( info.Description );
		// Shows members against the maximum; for example, 12 members gives "12/" followed by
		// DEF_GUILD_MAX_SIZE.
		textMembersCount.SetText( "" + data.MembersCount + "/" + GameDefinitions.DEF_GUILD_MAX_SIZE );
		textLang.SetText (LangToText (info.Langauge));
	}

	void OnGuildGetInfo (Response response)
	{
		GuildGetInfoResponseDto ret = (GuildGetInfoResponseDto)response.Object;
		if (ret == null) {
			return;
		}

		UnityThreadHelper.Dispatcher.Dispatch(() => {
			// Skipped if Show never assigned the leaderboard.
			if (null == leaderboard) {
				return;
			}

			SetInfo (ret.data);
		});
	}
}
