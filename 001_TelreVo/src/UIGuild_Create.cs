/*
 * Builds the guild-creation panel. Start fills the type, minimum-rating and language selectors and
 * wires the create and crest buttons, and OnShow resets the inputs each time the panel opens.
 * Creating runs as a chain of callbacks: OnCreate validates the text, and the purchaser check
 * calls OnCreateChecked. That method deducts the gold-dust cost locally and sends a GuildCreate
 * request, and OnCmdGuildCreate applies the server reply to the player's summary. The crest list
 * panel writes the chosen crest back through SetCrestId, and the edit popup reuses the static Fill
 * methods, so both panels map selector indices back the same way.
 */
using UnityEngine;
using System;
using System.Reflection;

using JsonFx.Json;

using TelreVo.Ninja;
using TelreVo.Ninja.Net;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

using eLangageType = TelreVo.Ninja.GameData.Localization.eLanguages;
using Localization = TelreVo.Ninja.GameData.Localization;

public class UIGuild_Create : UIPanel
{
	public UIEditBox textCreateName;
	public UIEditBox textDescription;
	public UIButton btnCrest;
	public UISelection selectionType;
	public UISelection selectionMinPointToJoin;
	public UISelection selectionLang;
	public UIResourceButton btnCreate;
	public exSprite spCrest;
	/// <summary>
	/// Crest chosen for the new guild, kept next to the preview sprite so OnCreateChecked can send
	/// it.
	/// </summary>
	int crestId;
	public UIGuild_Create_CrestList crestPanel;


	public override string debugName ()
	{
		return "UIGuild_Create";
	}

	/// <summary>
	/// Called from OnShow and from the crest list; stores the id and repaints the preview sprite.
	/// </summary>
	public void SetCrestId (int cid)
	{
		crestId = cid;
		UIGuildCrest.Set (spCrest, cid);
	}

	public override void OnShow ()
	{
		UIMain.Instance.guild.HideAllPopup ();
		textCreateName.SetText (string.Empty);
		// Both limits come from shared game constants, and the name limit reuses the player-name
		// constant.
		textCreateName.characterLimit = (int)GameDefinitions.DEF_GENERAL_MAX_PLAYER_NAME_MESSAGE_LENGTH;
		textDescription.SetText (string.Empty);
		textDescription.characterLimit = (int)GameDefinitions.DEF_GENERAL_MAX_GUILDFORT_INTRO_MESSAGE_LENGTH;

		// Index 0 is the first entry each Fill method produced: the open type, setting _1 of the
		// ratings and language value 0. Crest 1 matches the first id the crest list offers.
		selectionType.Select (0);
		selectionMinPointToJoin.Select (0);
		selectionLang.Select (0);
		SetCrestId (1);
	}

	public static void FillType (UISelection sel, bool withAny = false)
	{
		Localization loc = GameData.Instance.data.Localization;
		// The three fixed entries are open, invite-only and closed, and that order is the index
		// mapping OnCreateChecked and the edit popup switch on; withAny appends an any entry at
		// index 3.
		int count = 3;

		if (withAny) {
			count += 1;
		}

		string []els = new string[count];
		els [0] = loc.Get (eLocalizationId.MSG_NAME_GLT_ANYONE);
		els [1] = loc.Get (eLocalizationId.MSG_NAME_GLT_INV_ONLY);
		els [2] = loc.Get (eLocalizationId.MSG_NAME_GLT_CLOSED);

		if (withAny) {
			els [count - 1] = loc.Get (eLocalizationId.MSG_GEN_PREFERRED_TARGET_ANY);
		}

		sel.Set (els);
	}

	public static void FillMinPointToJoin (UISelection sel, bool withAny = false)
	{
		Localization loc = GameData.Instance.data.Localization;
		int count = (int)GameDefinitions.DEF_GUILD_JOIN_MIN_RATING_SETTING_COUNT;

		if (withAny) {
			count += 1;
		}

		string []els = new string[count];

		// Entries are found by reflection over the public static fields of GameDefinitions whose
		// names contain the prefix. The text after the prefix length is read as a 1-based slot, so
		// a field ending in _3 fills els[2] with its value as a string, and the _COUNT field is
		// skipped. A suffix that is not a number makes int.Parse throw, and slots that no field
		// names stay null.
		FieldInfo[] fields = typeof(GameDefinitions).GetFields (BindingFlags.Public | BindingFlags.Static);

		string IDPrefix = "DEF_GUILD_JOIN_MIN_RATING_SETTING_";
		for (int i = 0; i < fields.Length; i++) {

			FieldInfo f = fields [i];
			if (!f.Name.Contains (IDPrefix)) {
				continue;
			}

			string countStr = f.Name.Substring (IDPrefix.Length);

			if (countStr == "COUNT") {
				continue;
			}

			int index = int.Parse (countStr) - 1;
			els [index] = string.Empty + f.GetValue (null);


		}

		if (withAny) {
			els [count - 1] = loc.Get (eLocalizationId.MSG_GEN_PREFERRED_TARGET_ANY);
		}
		
		sel.Set (els);
	}

	private static string GetLangFlagSprite (eLangageType lang)
	{
		switch (lang) {
		case eLangageType.ENG:
			return "icon_english";
		case eLangageType.JPN:
			return "icon_japanese";
		case eLangageType.KOR:
			return "icon_korean";
		case eLangageType.CHN:
			return "icon_chinese_simplified";
		case eLangageType.TWN:
			return "icon_chinese_traditional";
		case eLangageType.IND:
			return "icon_indonesia";
		default:
			return string.Empty;
		}
	}

	public static void FillLang (UISelection sel, bool withAny = false)
	{
		Localization loc = GameData.Instance.data.Localization;
		int count = 6;

		if (withAny) {
			count += 1;
		}

		string []els = new string[count];
		String []flagSprites = new String[count];

		// The loop index is cast straight to the language enum, so selector index i stands for
		// language value i; LangToText and the Langauge field sent to the server rely on this.
		for (int i = 0; i < count; i++) {
			eLangageType lang = (eLangageType)i;
			els [i] = loc.Get (lang);
			flagSprites[i] = GetLangFlagSprite( lang );
		}

		if (withAny) {
			els [count - 1] = loc.Get (eLocalizationId.MSG_GEN_PREFERRED_TARGET_ANY);
		}

		// Sprites are set before the labels, one flag sprite name per entry, and a language
		// without a mapped icon gets an empty name.
		sel.SetSprite (UIMain.Instance.atlasGUI, flagSprites);
		sel.Set (els);
	}

	public override void Start ()
	{
		base.Start ();

		// Registers this panel with the shared crest list so a picked crest comes back through
		// SetCrestId.
		crestPanel._pCreate = this;
		btnCreate.evClick += OnCreate;
		btnCreate.Set_ByCheckInv (
			eItemTypeId.ITY_GOLD_DUST, (int)GameDefinitions.DEF_GUILD_CREATE_COST);
		btnCrest.evClick += OnCrest;
		// Filled without the any entry, so every rating entry is a number string that
		// OnCreateChecked can parse.
		FillType (selectionType);
		FillMinPointToJoin (selectionMinPointToJoin);
		FillLang (selectionLang);
	}

	public void OnCrest (UIButton sender)
	{
		crestPanel.Open ();
	}

	public void OnCreate (UIResourceButton sender)
	{
		string nameStr = textCreateName.GetText ();

		// Checks run in this order: name profanity, description profanity, then length. A failing
		// text field is cleared, and nothing is charged or sent.
		if (!GameData.Instance.profanityChecker.IsValid (nameStr)) {
			UIStatic.Instance.logger.LogError (eLocalizationId.MSG_GEN_TEXT_PROFANITY_ERROR);
			textCreateName.SetText (string.Empty);
			return;
		}
		
		string desStr = textDescription.GetText ();
		
		if (!GameData.Instance.profanityChecker.IsValid (desStr)) {
			UIStatic.Instance.logger.LogError (eLocalizationId.MSG_GEN_TEXT_PROFANITY_ERROR);
			textDescription.SetText (string.Empty);
			return;
		}
		
		// The name must be strictly longer than the minimum constant, so a name exactly that long
		// is rejected.
		if (nameStr.Length <= GameDefinitions.DEF_GENERAL_MIN_PLAYER_NAME_MESSAGE_LENGTH) {
			UIStatic.Instance.logger.LogError (eLocalizationId.MSG_GEN_NAME_TOO_SHORT);
			return;
		}

		// The purchaser check is asynchronous, and creation continues in OnCreateChecked only when
		// it reports success.
		UIMain.Instance.purchaser.Check (eItemTypeId.ITY_GOLD_DUST, (int)GameDefinitions.DEF_GUILD_CREATE_COST, OnCreateChecked);
	}

	public void OnCreateChecked (bool isSuccess)
	{
		if (!isSuccess) {
			return;
		}

		PlayerDto player = Player.Instance.UserState.Dto;
		InventoryMax imax = WorldDtoHelper.GetInventoryMax (player.World, GameData.Instance.data.BuildingFunctionData);
		// Adding the negative cost deducts gold dust from the local inventory before the request
		// is sent; if the add fails, no request goes out.
		bool isSuc = InventoryHelper.Add (player.Id, player.Inventory, imax, eItemTypeId.ITY_GOLD_DUST, -(int)GameDefinitions.DEF_GUILD_CREATE_COST, "UIGuild_Create_OnCreateChecked");
		
		if (!isSuc) {
			return;
		}
		
		GuildCreate info = new GuildCreate ();
		info.Name = textCreateName.GetText ();
		info.Langauge = selectionLang.current;
		info.Crest = crestId;
		
		// The selector index follows FillType's order, and any other index leaves GuildType at its
		// default.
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
		
		// Parses the selected label, which FillMinPointToJoin set to the numeric value of the
		// chosen setting.
		info.MinPointToJoin = int.Parse (selectionMinPointToJoin.GetText ().Trim ());
		info.Description = textDescription.GetText ();

		// Queued world commands are flushed before the guild request goes out. Building selection
		// and the guild panel close at once, without waiting for the reply.
		World.Instance.FlushCommands ();
		Connection.Instance.Server.GuildCreate (info, OnCmdGuildCreate);
		UIMain.Instance.SelectBuilding (null);
		UIMain.Instance.guild.Close ();
	}

	void OnCmdGuildCreate (Response response)
	{
		// A reply whose object is null is ignored. Summary fields are set directly, and UI work is
		// queued through the dispatcher so it runs on Unity's main thread.
		GuildCreateResponseDto ret = (GuildCreateResponseDto)response.Object;
		if (ret == null) {
			return;
		}

		if (!ret.IsOk) {
			UnityThreadHelper.Dispatcher.Dispatch (() => {
				UIStatic.Instance.logger.LogError (eLocalizationId.MSG_GEN_GENERIC_NO_PERFORM_ACTION);
			});
			return;
		}

		PlayerSummaryDto selfSummary = Player.Instance.UserState.Summary;
		selfSummary.GuildId = ret.Id;
		selfSummary.GuildCrest = ret.Crest;
		selfSummary.GuildName = ret.Name;
		// The creator is recorded locally as leader, which UIGuild_Info checks before showing the
		// edit button.
		selfSummary.GuildRole = (int)GuildRoleType.GRT_LEADER;
		UILeftPanel tmp = UIMain.Instance.leftPanel;
		
		UnityThreadHelper.Dispatcher.Dispatch (() => {
			tmp.CleanRefershGuild ();
			UIStatic.Instance.logger.LogInfo (eLocalizationId.MSG_GEN_GUILD_CREATE_OK);
			UIMain.Instance.Refresh ();
		});
	}
}
