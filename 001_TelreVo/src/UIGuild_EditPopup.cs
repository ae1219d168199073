/*
 * Edits an existing guild the player leads. Show refills the shared selectors, hides the My Guild
 * info section and selects the current values by their display text. OnEdit sends a GuildModify
 * built from the selector indices, and OnCmdGuildModify applies the reply. The guild name is shown
 * but not editable, so only the description is profanity-checked.
 */
using UnityEngine;
using TelreVo.Ninja;
using TelreVo.Ninja.Net;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class UIGuild_EditPopup : UIEntity
{
	public UIButton backButton;
	public UITextMeshShadow textName;
	public UIEditBox textDescription;
	public UIButton btnCrest;
	public UISelection selectionType;
	public UISelection selectionMinPointToJoin;
	public UISelection selectionLang;
	public UIButton btnEdit;
	public exSprite spCrest;
	int crestId;

	string guildId;
	public UIGuild_Create_CrestList crestPanel;

	public override string debugName ()
	{
		return "UIGuild_EditPopup";
	}

	public override void Start ()
	{
		base.Start ();

		crestPanel._pEdit = this;
		backButton.evClick += OnClose;
		btnCrest.evClick += OnCrest;
		btnEdit.evClick += OnEdit;
	}

	public void Show (GuildSummary summary)
	{
		SetActive (true);
		UIGuild_Create.FillType (selectionType);
		UIGuild_Create.FillMinPointToJoin (selectionMinPointToJoin);
		UIGuild_Create.FillLang (selectionLang);
		UIMain.Instance.guild.pageMyGuild.ShowInfo (false);

		btnEdit.Enabled = true;
		
		GuildInfo i = summary.Info;
		textName.SetText (i.Name);
		textDescription.SetText (i.Description);
		textDescription.characterLimit = (int)GameDefinitions.DEF_GENERAL_MAX_GUILDFORT_INTRO_MESSAGE_LENGTH;
		
		SetCrestId (i.Crest);
		crestId = i.Crest;
		
		// Values are selected by text, so the labels from TypeToText, LangToText and the rating
		// number must match the ones the Fill methods produced.
		selectionType.Select (UIGuild_Info.TypeToText (i.GuildType));
		selectionMinPointToJoin.Select ("" + i.MinPointToJoin);
		selectionLang.Select (UIGuild_Info.LangToText (i.Langauge));
		guildId = i.Id;
	}

	public void OnEdit (UIButton sender)
	{
		// A profane description is cleared and nothing is sent.
		string desStr = textDescription.GetText ();

		if (!GameData.Instance.profanityChecker.IsValid (desStr)) {
			UIStatic.Instance.logger.LogError (eLocalizationId.MSG_GEN_TEXT_PROFANITY_ERROR);
			textDescription.SetText (string.Empty);
			return;
		}

		GuildModify info = new GuildModify ();
		info.GuildId = guildId;
		// Indices map back exactly as in guild creation: language by enum order, and type by
		// FillType's order.
		info.Langauge = selectionLang.current;
		info.Crest = crestId;
		
		switch (selectionType.current) {
		case 0:
			info.GuildType = (int)GuildType.GLT_ANYONE;
			break;
		case 1:
			info.GuildType = (int)GuildType.GLT_INV_ONLY;
			break;
		case 2:
			info.GuildType = (int)GuildType.GLT_CLOSED;
			break;
		}
		
		info.MinPointToJoin = int.Parse (selectionMinPointToJoin.GetText ().Trim ());
		info.Description = textDescription.GetText ();

		// The button stays disabled until the next Show re-enables it, so a second tap cannot send
		// another request; the panels close without waiting for the reply.
		btnEdit.Enabled = false;
		Connection.Instance.Server.GuildModify (info, OnCmdGuildModify);
		UIMain.Instance.SelectBuilding (null);
		UIMain.Instance.guild.Close ();
	}

	void OnCmdGuildModify (Response response)
	{
		GuildModifyResponseDto ret = (GuildModifyResponseDto)response.Object;
		if (ret == null) {
			return;
		}

		if (ret.IsOk) {
			PlayerSummaryDto selfSummary = Player.Instance.UserState.Summary;
			// Only the crest is copied into the player's summary. On success the main UI refreshes
			// and the guild view reopens.
			selfSummary.GuildCrest = ret.Crest;
			UIMain.Instance.Refresh ();
			UIMain.Instance.guild.Show(true);
		} else {
			UIStatic.Instance.logger.LogInfo (eLocalizationId.MSG_GEN_GENERIC_NO_PERFORM_ACTION);
		}
	}

	public void OnCrest (UIButton sender)
	{
		crestPanel.Open ();
	}

	public void Close ()
	{
		SetActive (false);
		// Restores the info section that Show hid and reruns the page's OnShow.
		UIMain.Instance.guild.pageMyGuild.ShowInfo (true);
		UIMain.Instance.guild.pageMyGuild.OnShow ();
	}
	
	public void OnClose (UIButton sender)
	{
		Close ();
	}

	public void SetCrestId (int cid)
	{
		crestId = cid;
		UIGuildCrest.Set (spCrest, cid);
	}
}
