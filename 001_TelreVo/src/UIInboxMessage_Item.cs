using System;
using System.Collections;
using TelreVo;
using TelreVo.Ninja;
using TelreVo.Ninja.Game;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;
using TelreVo.Ninja.Net;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Shows one inbox message as a row and runs its actions. SetTextByData builds the layout from
/// data.Type. The button handlers send guild-invite or claim requests to the server and remove the
/// row through the inbox panel.
/// </summary>
public class UIInboxMessage_Item : UIEntity
{
	/// <summary>
	/// The message this row displays. SetTextByData and the button handlers read it without a null
	/// check, so it must be assigned before they run; UpdateExpireTimer returns early while it is
	/// null.
	/// </summary>
	public InboxMessage data;

	public UITextMeshShadow textSender;

	public UITextMeshShadow textTitle;

	public UITextMeshShadow textMessage;

	public UITextMeshShadow textTime;

	public UIButton btnAccept;

	/// <summary>
	/// Each _Off helper sets the vertical offset of the widget it wraps. Init creates them, so Init
	/// must run before SetTextByData, SetInvite, SetExpire or SetReward call Set on them.
	/// </summary>
	private UIOffsetYHelper btnAccept_Off;

	public UIButton btnReject;

	private UIOffsetYHelper btnReject_Off;

	public UIButton btnClaim;

	private UIOffsetYHelper btnClaim_Off;

	/// <summary>
	/// Static, so a single table is shared by every row and passed to each wrapped
	/// textMessage.SetText call.
	/// </summary>
	public static Hashtable dictTextMsg = new Hashtable();

	public UITextMeshShadow textExpireTime;

	private UITextMeshOffsetYHelper textExpireTime_Off;

	public UIResourceLabel resourceGoldDust;

	private UIOffsetYHelper resourceGoldDust_Off;

	public UIResourceLabel resourceEssence;

	private UIOffsetYHelper resourceEssence_Off;

	public UIResourceLabel resourceRainbowEssence;

	private UIOffsetYHelper resourceRainbowEssence_OffY;

	public UIResourceLabel resourceCrystal;

	private UIOffsetYHelper resourceCrystal_Off;

	public UIRelicLabel relic;

	private UIOffsetYHelper relic_Off;

	public exSpriteBorder spSeparator;

	/// <summary>
	/// Total height SetExpandY has already added to the collider and separator, so a later layout
	/// applies only the difference.
	/// </summary>
	private float _expandY;

	public override string debugName()
	{
		return "UIInboxMessage_Item";
	}

	/// <summary>
	/// Creates each offset helper only when it is still null, so repeated calls keep the helpers
	/// that already exist.
	/// </summary>
	public void Init()
	{
		if (this.btnAccept_Off == null)
		{
			this.btnAccept_Off = new UIOffsetYHelper(this.btnAccept);
		}
		if (this.btnReject_Off == null)
		{
			this.btnReject_Off = new UIOffsetYHelper(this.btnReject);
		}
		if (this.btnClaim_Off == null)
		{
			this.btnClaim_Off = new UIOffsetYHelper(this.btnClaim);
		}
		if (this.textExpireTime_Off == null)
		{
			this.textExpireTime_Off = new UITextMeshOffsetYHelper(this.textExpireTime);
		}
		if (this.resourceGoldDust_Off == null)
		{
			this.resourceGoldDust_Off = new UIOffsetYHelper(this.resourceGoldDust);
		}
		if (this.resourceEssence_Off == null)
		{
			this.resourceEssence_Off = new UIOffsetYHelper(this.resourceEssence);
		}
		if (this.resourceRainbowEssence_OffY == null)
		{
			this.resourceRainbowEssence_OffY = new UIOffsetYHelper(this.resourceRainbowEssence);
		}
		if (this.resourceCrystal_Off == null)
		{
			this.resourceCrystal_Off = new UIOffsetYHelper(this.resourceCrystal);
		}
		if (this.relic_Off == null)
		{
			this.relic_Off = new UIOffsetYHelper(this.relic);
		}
	}

	public override void Start()
	{
		base.Start();
		this.btnAccept.evClick += new UIButton.ButtonEventHandler(this.OnAccept);
		this.btnReject.evClick += new UIButton.ButtonEventHandler(this.OnReject);
		this.btnClaim.evClick += new UIButton.ButtonEventHandler(this.OnClaim);
		// Calls UpdateExpireTimer at once and then every 10 seconds for as long as the component
		// runs.
		base.InvokeRepeating("UpdateExpireTimer", 0f, 10f);
	}

	/// <summary>
	/// Reads the inbox panel immediately but dispatches the removal by message id, the same route
	/// the response handlers use for their other UI work.
	/// </summary>
	private void RemoveThisItem()
	{
		UIInboxMessage_Panel owner = UIMain.Instance.rightPanel.inbox;
		UnityThreadHelper.Dispatcher.Dispatch(delegate
		{
			owner.RemoveMessage(this.data.Id);
		}, true);
	}

	/// <summary>
	/// Acts only for type 7, the guild-invite layout that SetInvite gives Accept and Reject
	/// buttons. Sends the accept request keyed by the inbox message id; OnCmdGuildInviteAccept
	/// handles the reply.
	/// </summary>
	public void OnAccept(UIButton sender)
	{
		if (this.data.Type != 7)
		{
			return;
		}
		GuildInviteAccept guildInviteAccept = new GuildInviteAccept();
		guildInviteAccept.InboxMsgId = this.data.Id;
		Connection.Instance.Server.GuildInviteAccept(guildInviteAccept, new ResponseCallback(this.OnCmdGuildInviteAccept));
	}

	/// <summary>
	/// Branches on RespondCode: 3 logs the guild-fort-full message, 0 joins the guild, and any
	/// other value logs the generic join failure.
	/// </summary>
	private void OnCmdGuildInviteAccept(Response response)
	{
		GuildInviteAcceptResponseDto responseDto = (GuildInviteAcceptResponseDto)response.Object;
		if (responseDto.RespondCode == 3)
		{
			UnityThreadHelper.Dispatcher.Dispatch(delegate
			{
				UIStatic.Instance.logger.LogInfo(eLocalizationId.MSG_GEN_TROOP_REQUEST_FAIL_GUILDFORT_FULL);
			}, true);
		}
		else if (responseDto.RespondCode == 0)
		{
			this.RemoveThisItem();
			// The join text is formatted with the guild name here; the closure captures msg and
			// responseDto for the dispatched logging and _Join call.
			TelreVo.Ninja.GameData.Localization localization = GameData.Instance.data.Localization;
			string localizeText = localization.Get(eLocalizationId.MSG_GEN_GUILD_JOIN_OK);
			string msg = string.Format(localizeText, new object[]
			{
				responseDto.Name
			});
			UnityThreadHelper.Dispatcher.Dispatch(delegate
			{
				UIStatic.Instance.logger.LogInfo(msg);
				UIMain.Instance.guild._Join(responseDto.Id, responseDto.Crest, responseDto.Name, 3);
			}, true);
		}
		else
		{
			UnityThreadHelper.Dispatcher.Dispatch(delegate
			{
				UIStatic.Instance.logger.LogError(eLocalizationId.MSG_GEN_GUILD_JOIN_FAIL_GENERIC);
			}, true);
		}
	}

	/// <summary>
	/// Guard and request mirror OnAccept, but for rejecting the invite.
	/// </summary>
	public void OnReject(UIButton sender)
	{
		if (this.data.Type != 7)
		{
			return;
		}
		GuildInviteReject guildInviteReject = new GuildInviteReject();
		guildInviteReject.InboxMsgId = this.data.Id;
		Connection.Instance.Server.GuildInviteReject(guildInviteReject, new ResponseCallback(this.OnCmdGuildInviteReject));
	}

	/// <summary>
	/// The row is removed only when IsOk is true; otherwise nothing is shown and the row stays.
	/// </summary>
	private void OnCmdGuildInviteReject(Response response)
	{
		GuildInviteRejectResponseDto reponseDto = (GuildInviteRejectResponseDto)response.Object;
		if (!reponseDto.IsOk)
		{
			return;
		}
		this.RemoveThisItem();
	}

	/// <summary>
	/// Returns false for null. Types 3, 18 and 20 are exactly the layouts in which SetReward shows
	/// the claim button.
	/// </summary>
	public static bool CanClaim(InboxMessage data)
	{
		return data != null && (data.Type == 3 || data.Type == 18 || data.Type == 20);
	}

	/// <summary>
	/// Static, so the claim can run without a row instance. It returns false, with nothing changed
	/// or sent, when the type cannot be claimed or the inventory cannot take the reward. On success
	/// it updates the local inventory and UI before the server answers; OnCmdClaim handles a
	/// rejection.
	/// </summary>
	public static bool Claim(InboxMessage data)
	{
		if (!UIInboxMessage_Item.CanClaim(data))
		{
			return false;
		}
		TelreVo.Ninja.GameData.Localization localization = GameData.Instance.data.Localization;
		PlayerDto dto = Player.Instance.UserState.Dto;
		InventoryMax inventoryMax = Player.Instance.UserState.InventoryMax;
		if (data.Type == 3 || data.Type == 18)
		{
			// Types 3 and 18 share the ResourceData payload. CanAdd is checked for the whole pack
			// before Add is called.
			InboxMessage.ResourceData res = JsonReader.Deserialize<InboxMessage.ResourceData>(data.Data);
			bool canAdd = InventoryHelper.CanAdd(dto.Id, dto.Inventory, res, inventoryMax);
			if (!canAdd)
			{
				UIStatic.Instance.logger.LogError(localization.Get(eLocalizationId.MSG_GEN_RESOURCE_PACK_LOCKED));
				return false;
			}
			InventoryHelper.Add(dto.Id, dto.Inventory, res, inventoryMax, Player.Instance.UserState.Transaction, "InboxMessage");
			UIInboxMessage_Item.DisplayPopupMessage(res);
		}
		else if (data.Type == 20)
		{
			// Type 20 carries one item. ItemType is cast to eItemTypeId, and the info line is
			// filled with the count and the item name; ItemNum 5 gives the reward text with 5 and
			// that name.
			InboxMessage.LoginReward loginReward = JsonReader.Deserialize<InboxMessage.LoginReward>(data.Data);
			eItemTypeId itemType = (eItemTypeId)loginReward.ItemType;
			bool canAddReward = InventoryHelper.CanAdd(dto.Id, dto.Inventory, inventoryMax, itemType, loginReward.ItemNum, false);
			if (!canAddReward)
			{
				UIStatic.Instance.logger.LogError(localization.Get(eLocalizationId.MSG_GEN_RESOURCE_PACK_LOCKED));
				return false;
			}
			InventoryHelper.Add(dto.Id, dto.Inventory, inventoryMax, itemType, loginReward.ItemNum, "InboxMessage", false, string.Empty, string.Empty);
			string localizeText = localization.Get(eLocalizationId.MSG_GEN_GUILD_STREAM_REWARD);
			string msg = string.Format(localizeText, loginReward.ItemNum, localization.Get(itemType));
			UIStatic.Instance.logger.LogInfo(msg);
		}
		// Removal and refreshes happen locally and right away, without waiting for the
		// ClaimResource reply.
		UIMain.Instance.rightPanel.inbox.RemoveMessage(data.Id);
		UIMain.Instance.rightPanel.Refersh();
		UIMain.Instance.Refresh();
		ClaimResource claimResource = new ClaimResource();
		claimResource.MsgId = data.Id;
		Connection.Instance.Server.ClaimResource(claimResource, new ResponseCallback(UIInboxMessage_Item.OnCmdClaim));
		UniversalLogger.LogInfo("Claim " + claimResource.MsgId);
		return true;
	}

	/// <summary>
	/// The button is disabled during Claim to block a second click. It is re-enabled only when
	/// Claim returns false; on success the message has been removed from the inbox.
	/// </summary>
	public void OnClaim(UIButton sender)
	{
		this.btnClaim.Enabled = false;
		bool claimed = UIInboxMessage_Item.Claim(this.data);
		if (!claimed)
		{
			this.btnClaim.Enabled = true;
		}
	}

	/// <summary>
	/// Logs one info line, in the shared reward format, for each amount above zero.
	/// </summary>
	private static void DisplayPopupMessage(InboxMessage.ResourceData data)
	{
		TelreVo.Ninja.GameData.Localization localization = GameData.Instance.data.Localization;
		string localizeText = localization.Get(eLocalizationId.MSG_GEN_GUILD_STREAM_REWARD);
		UILogger logger = UIStatic.Instance.logger;
		if (data.GoldDust > 0)
		{
			string msg = string.Format(localizeText, data.GoldDust, localization.Get(eItemTypeId.ITY_GOLD_DUST));
			logger.LogInfo(msg);
		}
		if (data.Essence > 0)
		{
			string msg2 = string.Format(localizeText, data.Essence, localization.Get(eItemTypeId.ITY_ESSENCE));
			logger.LogInfo(msg2);
		}
		if (data.RainbowEssence > 0)
		{
			string msg3 = string.Format(localizeText, data.RainbowEssence, localization.Get(eItemTypeId.ITY_RAINBOWESSENCE));
			logger.LogInfo(msg3);
		}
		if (data.Crystal > 0)
		{
			string msg4 = string.Format(localizeText, data.Crystal, localization.Get(eItemTypeId.ITY_CRYSTAL));
			logger.LogInfo(msg4);
		}
		if (data.Relic > 0)
		{
			// A relic line appears only if RelicId parses to eRelicId and properties exist for it;
			// otherwise the relic is skipped without a message.
			eRelicId relicId;
			bool isValidRelic = DrUtils.GetEnum<eRelicId>(out relicId, data.RelicId);
			UniversalLogger.LogInfo(" rid " + relicId);
			if (isValidRelic)
			{
				RelicProperties relicProperties = GameData.Instance.data.HeroData.GetRelicProperties(relicId);
				if (relicProperties != null)
				{
					string msg5 = string.Format(localizeText, data.Relic, localization.Get(relicProperties.name));
					logger.LogInfo(msg5);
				}
			}
		}
	}

	/// <summary>
	/// Does nothing on success. Claim has already changed the local inventory, so a rejection is
	/// treated as a desync: the game is moved to an error state with a restart option, on the
	/// dispatcher.
	/// </summary>
	private static void OnCmdClaim(Response response)
	{
		ClaimResourceResponseDto responseDto = (ClaimResourceResponseDto)response.Object;
		if (!responseDto.IsOk)
		{
			UnityThreadHelper.Dispatcher.Dispatch(delegate
			{
				UniversalLogger.LogInfo("Cannot Claim MsgId:" + responseDto.MsgId);
				GameStateManager.Instance.SetErrorGameState("Error", "Player Inventory out of sync, Claim Id" + responseDto.MsgId, "Restart");
			}, true);
			return;
		}
	}

	/// <summary>
	/// Places both invite buttons at the same y and returns the Accept button's height plus 10 as
	/// the space they use.
	/// </summary>
	private float SetInvite(float y)
	{
		this.btnAccept.SetActive(true);
		this.btnReject.SetActive(true);
		this.btnAccept_Off.Set(y);
		this.btnReject_Off.Set(y);
		return this.btnAccept.GetSize().y + 10f;
	}

	/// <summary>
	/// Returns 0 when ExpiredTicks is 0 or less. Otherwise it places the text 10 below y and
	/// returns 10 plus its height; at y=50 with a 20-high text, the text sits at 60 and 30 is
	/// returned.
	/// </summary>
	private float SetExpire(float y)
	{
		float result = 0f;
		if (this.data.ExpiredTicks > 0L)
		{
			this.textExpireTime.SetActive(true);
			result = 10f;
			this.textExpireTime_Off.Set(y + result);
			result += this.textExpireTime.GetSize().y;
		}
		return result;
	}

	/// <summary>
	/// Hides every reward widget, then reuses the gold dust label for whatever item type the login
	/// reward names.
	/// </summary>
	private float SetReward(InboxMessage.LoginReward data, float y)
	{
		this.resourceGoldDust.SetActive(false);
		this.resourceEssence.SetActive(false);
		this.resourceRainbowEssence.SetActive(false);
		this.resourceCrystal.SetActive(false);
		this.relic.SetActive(false);
		float result = 0f;
		this.resourceGoldDust.SetActive(true);
		this.resourceGoldDust_Off.Set(y + result);
		this.resourceGoldDust.Set((eItemTypeId)data.ItemType, data.ItemNum, UIResourceLabel.State.s_Null);
		result += this.resourceGoldDust.GetSize().y + 10f;
		this.btnClaim.SetActive(true);
		this.btnClaim.Enabled = true;
		// Aligns the claim button with the bottom of the reward block. With y=100 and a 30-high
		// label, result is 40; a 24-high button then goes to 100+40-24-5=111.
		this.btnClaim_Off.Set(y + result - this.btnClaim.GetSize().y - 5f);
		return result;
	}

	/// <summary>
	/// Stacks a label for each resource amount above zero, each one advancing offsetY by its height
	/// plus 10. A 30-high gold label and a 30-high crystal label at y=100 land at 100 and 140, and
	/// 80 is returned.
	/// </summary>
	private float SetReward(InboxMessage.ResourceData data, float y)
	{
		this.resourceGoldDust.SetActive(false);
		this.resourceEssence.SetActive(false);
		this.resourceRainbowEssence.SetActive(false);
		this.resourceCrystal.SetActive(false);
		this.relic.SetActive(false);
		float offsetY = 0f;
		if (data.GoldDust > 0)
		{
			this.resourceGoldDust.SetActive(true);
			this.resourceGoldDust_Off.Set(y + offsetY);
			this.resourceGoldDust.Set(eItemTypeId.ITY_GOLD_DUST, data.GoldDust, UIResourceLabel.State.s_Null);
			offsetY += this.resourceGoldDust.GetSize().y + 10f;
		}
		if (data.Essence > 0)
		{
			this.resourceEssence.SetActive(true);
			this.resourceEssence_Off.Set(y + offsetY);
			this.resourceEssence.Set(eItemTypeId.ITY_ESSENCE, data.Essence, UIResourceLabel.State.s_Null);
			offsetY += this.resourceEssence.GetSize().y + 10f;
		}
		if (data.RainbowEssence > 0)
		{
			this.resourceRainbowEssence.SetActive(true);
			this.resourceRainbowEssence_OffY.Set(y + offsetY);
			this.resourceRainbowEssence.Set(eItemTypeId.ITY_RAINBOWESSENCE, data.RainbowEssence, UIResourceLabel.State.s_Null);
			offsetY += this.resourceRainbowEssence.GetSize().y + 10f;
		}
		if (data.Crystal > 0)
		{
			this.resourceCrystal.SetActive(true);
			this.resourceCrystal_Off.Set(y + offsetY);
			this.resourceCrystal.Set(eItemTypeId.ITY_CRYSTAL, data.Crystal, UIResourceLabel.State.s_Null);
			offsetY += this.resourceCrystal.GetSize().y + 10f;
		}
		// The relic row is shown and given space even when RelicId does not parse; then relic.Set
		// is skipped and the label keeps whatever it held before.
		if (data.Relic > 0)
		{
			this.relic.SetActive(true);
			this.relic_Off.Set(y + offsetY);
			eRelicId relicId;
			if (DrUtils.GetEnum<eRelicId>(out relicId, data.RelicId))
			{
				this.relic.Set(relicId, data.Relic);
			}
			offsetY += this.relic.GetSize().y + 10f;
		}
		this.btnClaim.SetActive(true);
		this.btnClaim.Enabled = true;
		// Bottom-aligned the same way as in the other SetReward overload. With no resource above
		// zero, offsetY stays 0 and the button is placed above y.
		this.btnClaim_Off.Set(y + offsetY - this.btnClaim.GetSize().y - 5f);
		return offsetY;
	}

	/// <summary>
	/// Runs from InvokeRepeating and from SetTextByData. It skips rows whose expire text is
	/// inactive, which means rows without an expiry.
	/// </summary>
	public void UpdateExpireTimer()
	{
		if (this.data == null)
		{
			return;
		}
		if (!this.textExpireTime.gameObject.activeSelf)
		{
			return;
		}
		TelreVo.Ninja.GameData.Localization localization = GameData.Instance.data.Localization;
		string localizeText = localization.Get(eLocalizationId.MSG_GEN_INBOX_EXPIRE_TIME);
		// ExpiredTicks is read as UTC ticks and compared with World.Instance.Clock.Ticks. A
		// negative remainder removes the message; otherwise the remaining time is written into the
		// expire text.
		DateTime dateTime = new DateTime(this.data.ExpiredTicks, DateTimeKind.Utc);
		TimeSpan ts = TimeSpan.FromTicks(dateTime.Ticks - World.Instance.Clock.Ticks);
		if (ts.Ticks < 0L)
		{
			UIMain.Instance.rightPanel.inbox.RemoveMessage(this.data.Id);
			UIMain.Instance.Refresh();
		}
		else
		{
			this.textExpireTime.SetText(string.Format(localizeText, StringUtils.FormatTimeString(ts, string.Empty)));
		}
	}

	/// <summary>
	/// data is JSON for an InboxLangTextList, and languages are matched case-insensitively. A null
	/// lang becomes the literal "null", so only an entry with that Lang matches. Returns empty when
	/// nothing matches.
	/// </summary>
	private string _GetLangText(string data, string lang)
	{
		if (lang == null)
		{
			lang = "null";
		}
		InboxLangTextList inboxLangTextList = JsonReader.Deserialize<InboxLangTextList>(data);
		foreach (InboxLangText inboxLangText in inboxLangTextList.TextList)
		{
			if (inboxLangText.Lang.ToLower() == lang.ToLower())
			{
				return inboxLangText.Text;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Tries the current language code first, then "en-US". An empty match also triggers the
	/// fallback, and the result is empty when neither language is found.
	/// </summary>
	private string GetLangText(string data)
	{
		TelreVo.Ninja.GameData.Localization localization = GameData.Instance.data.Localization;
		string text = this._GetLangText(data, TelreVo.Ninja.GameData.Localization.GetLanguageCode(localization.Language));
		if (string.IsNullOrEmpty(text))
		{
			text = this._GetLangText(data, "en-US");
		}
		return text;
	}

	/// <summary>
	/// Grows or shrinks the collider by the difference from the last call. Moving the center by
	/// half the change keeps the top edge fixed. First call 120: size +120, center -60, separator
	/// -120. A later call with 100 gives -20: size -20, center +10. Without a BoxCollider nothing
	/// changes.
	/// </summary>
	private void SetExpandY(float offY)
	{
		BoxCollider boxCollider = base.gameObject.GetComponent<BoxCollider>();
		if (boxCollider == null)
		{
			return;
		}
		offY -= this._expandY;
		if (offY == 0f)
		{
			return;
		}
		Vector3 center = boxCollider.center;
		center.y -= offY / 2f;
		boxCollider.center = center;
		Vector3 size = boxCollider.size;
		size.y += offY;
		boxCollider.size = size;
		Vector3 position = this.spSeparator.transform.position;
		position.y -= offY;
		this.spSeparator.transform.position = position;
		this._expandY += offY;
	}

	/// <summary>
	/// Hides all optional widgets, fills sender and timestamp, then adds the height of each
	/// per-type block to offsetY. Types not listed keep their old title and message and end with
	/// offsetY 5.
	/// </summary>
	public void SetTextByData()
	{
		TelreVo.Ninja.GameData.Localization localization = GameData.Instance.data.Localization;
		this.btnAccept.SetActive(false);
		this.btnReject.SetActive(false);
		this.btnClaim.SetActive(false);
		this.textExpireTime.SetActive(false);
		this.resourceGoldDust.SetActive(false);
		this.resourceEssence.SetActive(false);
		this.resourceRainbowEssence.SetActive(false);
		this.resourceCrystal.SetActive(false);
		this.relic.SetActive(false);
		float offsetY = 0f;
		this.textSender.SetText(this.data.PlayerName);
		// new DateTime(ticks) has Unspecified kind, which ToLocalTime treats as UTC.
		DateTime dateTime = new DateTime(this.data.Ticks);
		this.textTime.SetText(dateTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"));
		// The text is activated before the call because UpdateExpireTimer returns early for
		// inactive text.
		if (this.data.ExpiredTicks > 0L)
		{
			this.textExpireTime.SetActive(true);
			this.UpdateExpireTimer();
		}
		// The row width is used as the wrap width for textMessage.
		int width = (int)this.GetSize().x;
		switch (this.data.Type)
		{
		case 2:
		{
			InboxMessage.NormalMessage normalMessage = JsonReader.Deserialize<InboxMessage.NormalMessage>(this.data.Data);
			this.textTitle.SetText(normalMessage.Subject);
			this.textMessage.SetText(normalMessage.Message, (float)width, UIInboxMessage_Item.dictTextMsg);
			offsetY += this.textMessage.GetSize().y;
			offsetY += this.SetExpire(offsetY);
			break;
		}
		case 3:
		case 18:
		{
			InboxMessage.ResourceData resourceData = JsonReader.Deserialize<InboxMessage.ResourceData>(this.data.Data);
			// For type 18 the sender name, subject and message are all JSON language lists
			// resolved through GetLangText.
			if (this.data.Type == 18)
			{
				this.textSender.SetText(this.GetLangText(this.data.PlayerName));
				this.textTitle.SetText(this.GetLangText(resourceData.Subject));
				this.textMessage.SetText(this.GetLangText(resourceData.Message), (float)width, UIInboxMessage_Item.dictTextMsg);
			}
			else
			{
				this.textTitle.SetText(resourceData.Subject);
				this.textMessage.SetText(resourceData.Message, (float)width, UIInboxMessage_Item.dictTextMsg);
			}
			offsetY += this.textMessage.GetSize().y;
			offsetY += this.SetExpire(offsetY);
			offsetY += this.SetReward(resourceData, offsetY);
			break;
		}
		case 7:
		{
			InboxMessage.GuildInviteData guildInviteData = JsonReader.Deserialize<InboxMessage.GuildInviteData>(this.data.Data);
			// The title and the message template come from localization, with the guild name
			// filling the template.
			this.textTitle.SetText(eLocalizationId.MSG_GEN_JOINQUESTION);
			string localizeText = localization.Get(eLocalizationId.MSG_GEN_JOINGUILDQUESTION);
			string text = string.Format(localizeText, guildInviteData.GuildName);
			this.textMessage.SetText(text, (float)width, UIInboxMessage_Item.dictTextMsg);
			offsetY += this.textMessage.GetSize().y;
			offsetY += this.SetExpire(offsetY);
			offsetY += this.SetInvite(offsetY);
			break;
		}
		case 9:
		{
			InboxMessage.GuildLeaveData guildLeaveData = JsonReader.Deserialize<InboxMessage.GuildLeaveData>(this.data.Data);
			// The title is set only when the payload deserializes; the message is always the
			// default kick text.
			if (guildLeaveData != null)
			{
				string localizeText2 = localization.Get(eLocalizationId.MSG_GEN_GUILD_KICK_OUT_SUBJECT_TITLE);
				this.textTitle.SetText(string.Format(localizeText2, guildLeaveData.GuildName));
			}
			this.textMessage.SetText(eLocalizationId.MSG_GEN_KICK_DEFAULT_MESSAGE);
			offsetY += this.textMessage.GetSize().y;
			offsetY += this.SetExpire(offsetY);
			break;
		}
		case 14:
		{
			InboxMessage.GuildJoinRequestReplyData guildJoinRequestReplyData = JsonReader.Deserialize<InboxMessage.GuildJoinRequestReplyData>(this.data.Data);
			// When the payload is null, title and message keep their previous text.
			if (guildJoinRequestReplyData != null)
			{
				if (guildJoinRequestReplyData.IsAccept)
				{
					this.textTitle.SetText(guildJoinRequestReplyData.GuildName);
					this.textMessage.SetText(eLocalizationId.MSG_GEN_GUILD_REQUEST_ACCEPTED);
				}
				else
				{
					this.textTitle.SetText(guildJoinRequestReplyData.GuildName);
					this.textMessage.SetText(eLocalizationId.MSG_GEN_GUILD_REQUEST_DECLINED);
				}
			}
			offsetY += this.textMessage.GetSize().y;
			offsetY += this.SetExpire(offsetY);
			break;
		}
		case 17:
		{
			InboxMessage.NormalMessage normalMessage2 = JsonReader.Deserialize<InboxMessage.NormalMessage>(this.data.Data);
			// Same language-list resolution as type 18, but with no reward block.
			this.textSender.SetText(this.GetLangText(this.data.PlayerName));
			this.textTitle.SetText(this.GetLangText(normalMessage2.Subject));
			this.textMessage.SetText(this.GetLangText(normalMessage2.Message), (float)width, UIInboxMessage_Item.dictTextMsg);
			offsetY += this.textMessage.GetSize().y;
			offsetY += this.SetExpire(offsetY);
			break;
		}
		case 20:
		{
			InboxMessage.LoginReward reward = JsonReader.Deserialize<InboxMessage.LoginReward>(this.data.Data);
			eLocalizationId titleId;
			// The title key is built from the day: Day 3 gives "MSG_NAME_GLR_DAILY_REWARD_3". If
			// no enum value has that name, the title is cleared.
			string name = "MSG_NAME_GLR_DAILY_REWARD_" + reward.Day.ToString();
			if (DrUtils.GetEnum<eLocalizationId>(out titleId, name))
			{
				this.textTitle.SetText(titleId);
			}
			else
			{
				this.textTitle.SetText(string.Empty);
			}
			this.textSender.SetText(eLocalizationId.MSG_GEN_INBOX_SENDER_GM);
			this.textMessage.SetText(eLocalizationId.MSG_GEN_DAILY_LOGIN_YOUR_REWARD_TEXT, (float)width, UIInboxMessage_Item.dictTextMsg);
			offsetY += this.textMessage.GetSize().y;
			offsetY += this.SetExpire(offsetY);
			offsetY += this.SetReward(reward, offsetY);
			break;
		}
		}
		// A 5-unit bottom margin is added before the collider and separator are resized.
		offsetY += 5f;
		this.SetExpandY(offsetY);
	}
}
