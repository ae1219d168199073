/*
 * Keeps the model behind a scrolling chat list for the public or guild channel and mirrors it into
 * pooled list views. Batches from the server enter through ProcessMessageList; each message goes
 * through Add, which either changes an earlier entry or wraps the message in a MessageItem.
 * Changed entries include invite replies, join-request replies, sent or removed troops and crest
 * updates. New entries are inserted at index 0 for live updates or appended for history. Reply
 * state lives on MessageItem so CreateItem can restore it when a recycled view is bound. Replies
 * whose target is not yet loaded wait in _pendding until ProcessHistoryList replays them.
 */
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;
using TelreVo;
using TelreVo.Ninja.GameData;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

#region Message List
public class UIChannelChat_Panel : UIVListDynamic
{
	/// <summary>
	/// Per-message model held in _msgList; item points at the bound view only while the list has
	/// one created for it, and is null otherwise.
	/// </summary>
	public class MessageItem
	{
		public ChannelMessage data = null;
		public UIChannelChat_Item item = null;

		/// <summary>
		/// Set only for GUILD_REQUEST_TROOPS entries, in Add; other entries leave it null.
		/// </summary>
		public UIChannelChat_Item.TroopsData troopsData = null;

		/// <summary>
		/// Reply states are kept here rather than on the view so CreateItem can reapply them after
		/// the view is recycled.
		/// </summary>
		public UIChannelChat_Item.RequestReply guildInviteReply = UIChannelChat_Item.RequestReply.None;

		public UIChannelChat_Item.RequestReply guildJoinRequestReply = UIChannelChat_Item.RequestReply.None;
		public string guildJoinRequestReplyByPlayerName = null;
		public string guildJoinRequestReplyByPlayerId = null;
	}

	/// <summary>
	/// Component on the template itemObject, used only to measure text widths into
	/// UIChannelChat_Item.dictTextMsg; filled lazily by InitItemObjectComp.
	/// </summary>
	protected UIChannelChat_Item itemObjectComp = null;

	/// <summary>
	/// Indices here must match the list view's indices, so every change is paired with _InsertItem,
	/// _AppendItem or RemoveItem at the same position.
	/// </summary>
	protected List<MessageItem> _msgList = new List<MessageItem>();
	/// <summary>
	/// Reply and send-troops messages whose target entry was not found; replayed by
	/// ProcessHistoryList.
	/// </summary>
	protected List<ChannelMessage> _pendding = new List<ChannelMessage>();

	/// <summary>
	/// Player ids whose messages Add drops; loaded by GetMuteListFromDevice and saved by Mute.
	/// </summary>
	public List<string> muteList = new List<string>();

	private bool isInited = false;

	/// <summary>
	/// Records which objects were already active before EnsureEnable_Start, so EnsureEnable_End
	/// turns off only what was forced on.
	/// </summary>
	public struct ParentEnableState
	{
		public bool leftActive;
		public bool parentActive;
		public bool selfActive;
	}

	public override string debugName()
	{
		return "UIChannelChat_Panel";
	}

	public UIChannelChat _parent { get; set; }

	public override void Start()
	{
		base.Start ();

		InitPanel();
	}

	/// <summary>
	/// Guarded so Start and ProcessMessageList can both call it while Init runs once.
	/// </summary>
	private void InitPanel()
	{
		if (isInited) return;

		Init ();

		isInited = true;
	}

	/// <summary>
	/// Returns the data of the entry at the end of _msgList, where history is appended; null when
	/// the list is empty.
	/// </summary>
	public ChannelMessage GetLastMessageItem()
	{
		if (_msgList.Count <= 0) return null;
		MessageItem lastMsg = _msgList[_msgList.Count-1];
		return lastMsg.data;
	}

	/// <summary>
	/// Forces the left panel, the parent and this object active and returns their previous states;
	/// callers must pass the result to EnsureEnable_End so work between the two calls runs with the
	/// whole chain active.
	/// </summary>
	public ParentEnableState EnsureEnable_Start()
	{
		ParentEnableState r = new ParentEnableState();
		r.leftActive = UIMain.Instance.leftPanel.gameObject.activeSelf;
		r.parentActive = _parent.gameObject.activeSelf;
		r.selfActive = gameObject.activeSelf;

		if (!r.leftActive)
		{
			UIMain.Instance.leftPanel.gameObject.SetActive(true);
		}
		
		if (!r.parentActive)
		{
			_parent.gameObject.SetActive(true);
		}

		if (!r.selfActive)
		{
			gameObject.SetActive(true);
		}

		return r;
	}

	public void EnsureEnable_End(ParentEnableState r)
	{
		if (!r.leftActive)
		{
			UIMain.Instance.leftPanel.gameObject.SetActive(false);
		}

		if (!r.parentActive)
		{
			_parent.gameObject.SetActive(false);
		}

		if (!r.selfActive)
		{
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Binds the MessageItem at idx to a pooled view, restores join-request or invite reply state,
	/// and stores the view back on the entry so later updates in Add reach it. Returns null when
	/// the pooled object lacks the item component.
	/// </summary>
	public override UIEntity CreateItem(int idx)
	{
		GameObject go = GetItemFromPool();
		go.SetActive(true);
		go.transform.parent = transform;

		UIChannelChat_Item i = go.GetComponent<UIChannelChat_Item>();
		if (i == null) return null;

		MessageItem msg = _msgList[idx];

		i.data = msg.data;
		i.troopsData = msg.troopsData;
		i.SetTextByData();

		switch (i.data.Type)
		{
		case ChannelMessage.GUILD_JOIN_REQUEST:
			i.SetGuildJoinRequestReply(msg.guildJoinRequestReply, msg.guildJoinRequestReplyByPlayerId, msg.guildJoinRequestReplyByPlayerName);
			break;

		case ChannelMessage.GUILD_INVITE:
			i.SetGuildInviteReply(msg.guildInviteReply);
			break;
		}

		_msgList[idx].item = i;
		return i;
	}

	/// <summary>
	/// Unlinks the view from its entry so later updates are not written to a recycled view; stops
	/// at the first match.
	/// </summary>
	public override void OnRemoveEntity(UIEntity entity)
	{
		foreach (MessageItem msg in _msgList)
		{
			if (msg.item != entity) continue;
			msg.item = null;
			break;
		}
	}

	/// <summary>
	/// Hides the parent's action list as soon as a drag starts, then scrolls as usual.
	/// </summary>
	public override bool OnDrag(Vector2 pos, Vector2 delta)
	{
		if (_parent.actionList.gameObject.activeSelf)
		{
			_parent.actionList.gameObject.SetActive(false);
		}
		return base.OnDrag(pos, delta);
	}

	/// <summary>
	/// Measures a localized string with the template's text component and stores its width in the
	/// shared dictionary.
	/// </summary>
	public void _CacheMessageWidth(eLocalizationId locId)
	{
		itemObjectComp.textMessage.StringWidthToDict(UIChannelChat_Item.dictTextMsg, GameData.Instance.data.Localization.Get(locId));
	}

	/// <summary>
	/// Runs once; the template is enabled only while fonts are changed and the fixed notification
	/// strings are measured, and the hierarchy is forced active around the whole step.
	/// </summary>
	private void InitItemObjectComp()
	{
		if (itemObjectComp != null) return;

		ParentEnableState r = EnsureEnable_Start();

		itemObjectComp = itemObject.GetComponent<UIChannelChat_Item>();

		itemObjectComp.textMessage.ChangeFont();
		itemObjectComp.SetActive(true);

		_CacheMessageWidth(eLocalizationId.MSG_GEN_NOTIFY_EVENT_KICKED);
		_CacheMessageWidth(eLocalizationId.MSG_GEN_NOTIFY_EVENT_DEMOTED);
		_CacheMessageWidth(eLocalizationId.MSG_GEN_GUILD_MASTER_LEAVE_GUILD_CHAT);
		_CacheMessageWidth(eLocalizationId.MSG_GEN_GUILD_MASTER_PROMOTE_NOTIFY);
		_CacheMessageWidth(eLocalizationId.MSG_GEN_NOTIFY_EVENT_PROMOTED);
		_CacheMessageWidth(eLocalizationId.MSG_GEN_NOTIFY_EVENT_LEFT);
		_CacheMessageWidth(eLocalizationId.MSG_GEN_NOTIFY_EVENT_JOINED);
		_CacheMessageWidth(eLocalizationId.MSG_GEN_STREAM_DONATE_TEXT);

		itemObjectComp.SetActive(false);

		EnsureEnable_End(r);
	}

	/// <summary>
	/// Only the guild channel reports incoming messages to the left panel, passing the message
	/// ticks.
	/// </summary>
	public void UpdateNewCount(ChannelMessage msg)
	{
		if (_parent.channelUIId == UIChannelChat.ChannelUIID.Guild)
		{
			UIMain.Instance.leftPanel.IncomeingMessage(msg.Ticks);
		}
		
	}

	/// <summary>
	/// isRealNewMessage is true only for inserts after the first update request has finished, so
	/// history and the first batch do not trigger side effects such as role changes or request
	/// cleanup.
	/// </summary>
	public void Add(ChannelMessage msg, bool isInsert)
	{
		UpdateAllMessageRatingIcon(msg.PlayerId, msg.PlayerRating);

		bool isRealNewMessage = (!_parent.isFirstRequestUpdate && isInsert);
		PlayerDto p = Player.Instance.UserState.Dto;
		PlayerSummaryDto ps = Player.Instance.UserState.Summary;

		// Removed-troops messages never become entries; they only lower usedCap on the sender's
		// troop requests.
		if (msg.Type == ChannelMessage.GUILD_REMOVE_TROOPS)
		{
			ChannelMessage.GuildRemoveTroops recordData = JsonReader.Deserialize<ChannelMessage.GuildRemoveTroops> (msg.Data);
			if (recordData == null) return;

			PlayerRemoveTroops (msg.PlayerId, recordData.UsedCap);
			return;
		}
		else if (msg.Type == ChannelMessage.GUILD_CREST_UPDATE)
		{
			// Crest updates apply only to live inserts; they write the new crest into the player
			// summary and refresh the main UI.
			if (_parent.isFirstRequestUpdate) return;
			if (!isInsert) return;

			ChannelMessage.GuildCrestUpdate recordData = JsonReader.Deserialize<ChannelMessage.GuildCrestUpdate> (msg.Data);
			if (recordData == null) return;

			ps.GuildCrest = recordData.Crest;
			UIMain.Instance.Refresh();

			return;
		}
		else if (msg.Type == ChannelMessage.GUILD_INVITE_REPLY)
		{
			ChannelMessage.GuildInviteReplyData recordData = JsonReader.Deserialize<ChannelMessage.GuildInviteReplyData> (msg.Data);
			if (recordData == null) return;

			// Invite replies find their invite by the invited player's id rather than by message
			// id.
			int mIdx = FindInviteMsgIndex (recordData.InvitedPlayerId);
			if (mIdx >= 0)
			{
				MessageItem mItem = _msgList[mIdx];
				if (mItem.data.Type == ChannelMessage.GUILD_INVITE)
				{
                    if (recordData.IsAccept)
                    {
                        mItem.guildInviteReply = UIChannelChat_Item.RequestReply.Accept;
                    }
                    else
                    {
                        mItem.guildInviteReply = UIChannelChat_Item.RequestReply.Reject;
                    }

					if (mItem.item != null)
					{
						mItem.item.SetGuildInviteReply(mItem.guildInviteReply);
					}
				}

				UpdateNewCount(msg);
			}
			else
			{
				// Target invite not loaded yet; kept for replay after history arrives.
				_pendding.Add(msg);
			}

			return;
		}
		else if (msg.Type == ChannelMessage.GUILD_JOIN_REQUEST_REPLY)
		{
			ChannelMessage.GuildJoinRequestReplyData recordData = JsonReader.Deserialize<ChannelMessage.GuildJoinRequestReplyData> (msg.Data);
			if (recordData == null) return;

			// Join-request replies find their request by the request message id carried in the
			// payload.
			int mIdx = FindMsgIndex (recordData.ChannelMsgId);
			if (mIdx >= 0)
			{
				MessageItem mItem = _msgList[mIdx];
				if (mItem.data.Type == ChannelMessage.GUILD_JOIN_REQUEST)
				{
                    if (recordData.IsAccept)
                    {
                        mItem.guildJoinRequestReply = UIChannelChat_Item.RequestReply.Accept;
                    }
                    else
                    {
                        mItem.guildJoinRequestReply = UIChannelChat_Item.RequestReply.Reject;
                    }
					// The reply message's sender is recorded as the player who answered the
					// request.
					mItem.guildJoinRequestReplyByPlayerName = msg.PlayerName;
					mItem.guildJoinRequestReplyByPlayerId = msg.PlayerId;
					if (mItem.item != null)
					{
						mItem.item.SetGuildJoinRequestReply(mItem.guildJoinRequestReply, mItem.guildJoinRequestReplyByPlayerId, mItem.guildJoinRequestReplyByPlayerName);
					}
				}

				UpdateNewCount(msg);
			}
			else
			{
				_pendding.Add(msg);
			}

			return;
		}
		else if (msg.Type == ChannelMessage.GUILD_SEND_TROOPS)
		{
			ChannelMessage.SendTroopsData recordData = JsonReader.Deserialize<ChannelMessage.SendTroopsData>(msg.Data);
			if (recordData == null) return;

			// Sent troops are matched to their request by RequestMsgId.
			int mIdx = FindMsgIndex(recordData.RequestMsgId);
			if (mIdx >= 0)
			{
				MessageItem mItem = _msgList[mIdx];

				// When a live delivery lands on the local player's own request, the right panel
				// fetches messages.
				if (isRealNewMessage && mItem.troopsData.requestPlayerId == p.Id)
				{
					UIMain.Instance.rightPanel._GetMsg();
				}

				if (mItem.data.Type == ChannelMessage.GUILD_REQUEST_TROOPS)
				{
					eEntityAssetId charId;
					// CharId arrives as a string; if it does not parse to an eEntityAssetId the
					// message is dropped.
					bool isOk = DrUtils.GetEnum<eEntityAssetId>(out charId, recordData.CharId);
                    if (!isOk)
                    {
                        return;
                    }
					
					CharacterProperties cp = GameData.Instance.data.CharacterData.GetProperties (charId);
					if (cp == null) return;

					// Temporary data for this character is replaced by the confirmed contribution,
					// sized by the character's storeCapacity.
					mItem.troopsData.DeleteTempData(charId);
					mItem.troopsData.Add(msg.PlayerId, charId, cp.storeCapacity, false);
					if (mItem.item != null)
					{
						mItem.item.SetFromTroopsData();
					}

					UISendTroops sendTroops = UIMain.Instance.sendTroops;
					if (sendTroops.activeSelf())
					{
						sendTroops.Refersh();
					}

					// Once no capacity is left, the request is removed, and the send-troops dialog
					// closes if it was open on that same request.
					if (mItem.troopsData.GetAvaliableCap() <= 0)
					{
						RemoveMessage(mIdx);
						if (sendTroops.panel.channelChatItem != null &&
							sendTroops.panel.channelChatItem.data.Id == recordData.RequestMsgId)
						{
							sendTroops.SetActive(false);
						}
					}
				}
			}
			else
			{
				_pendding.Add(msg);
			}

			return;
		}

		if (msg.Type == ChannelMessage.PUBLIC_MESSAGE)
		{
			// A public message carries the sender's current guild info, which is copied onto that
			// sender's earlier public messages.
			ChannelMessage.PublicMessageData recordData = JsonReader.Deserialize<ChannelMessage.PublicMessageData>(msg.Data);
			if (recordData != null)
			{
				UpdateAllPublicMessageGuildInfo_(msg.PlayerId, 
				                              recordData.GuildId, recordData.GuildName, recordData.GuildRole, recordData.GuildCrest);
			}
		}

		if ((msg.Type == ChannelMessage.PUBLIC_MESSAGE) || 
			(msg.Type == ChannelMessage.GUILD_MESSAGE))
		{
			// Public and guild message text is measured into dictTextMsg before the entry exists;
			// if the payload does not deserialize, the raw Data string is measured instead.
			InitItemObjectComp();
			itemObjectComp.SetActive(true);
			string msgText = msg.Data;
			if (msg.Type == ChannelMessage.PUBLIC_MESSAGE)
			{
				ChannelMessage.PublicMessageData pmd = JsonReader.Deserialize<ChannelMessage.PublicMessageData>(msg.Data);
				if (pmd != null) msgText = pmd.Message;
			}
			else
			{
				ChannelMessage.GuildMessageData gmd = JsonReader.Deserialize<ChannelMessage.GuildMessageData>(msg.Data);
				if (gmd != null) msgText = gmd.Message;
			}
			itemObjectComp.textMessage.StringWidthToDict(UIChannelChat_Item.dictTextMsg, msgText);
			itemObjectComp.SetActive(false);
		}

		// Muted senders are dropped only here, after rating, guild info and width updates have
		// already been applied.
		if (IsMuted(msg.PlayerId)) return;

		// The new-message counter counts only inserted messages from other players.
		if (p.Id != msg.PlayerId && isInsert)
		{
			UpdateNewCount(msg);
		}

		MessageItem item = new MessageItem();
		item.data = msg;

		switch (msg.Type)
		{
		case ChannelMessage.GUILD_REQUEST_TROOPS:
			// One troop request per player: earlier requests from the same sender are removed
			// before this one is added.
			DeleteRequestTroopsMessage(msg.PlayerId);

			item.troopsData = new UIChannelChat_Item.TroopsData();
			ChannelMessage.RequestTroopsData rt = JsonReader.Deserialize<ChannelMessage.RequestTroopsData>(msg.Data);
			if (rt != null)
			{
				item.troopsData.requestPlayerId = msg.PlayerId;
				item.troopsData.maxCap = rt.MaxCap;
				item.troopsData.initCap = rt.CurrCap;
				item.troopsData.ticks = msg.Ticks;
			}
			break;

		case 9:
			// Live messages of type 9 also clear the sender's troop requests.
			if (isRealNewMessage)
			{
				DeleteRequestTroopsMessage(msg.PlayerId);
			}
			break;

		case ChannelMessage.GUILD_PROMOTE:
			if (isRealNewMessage)
			{
				ChannelMessage.GuildPromoteData gp = JsonReader.Deserialize<ChannelMessage.GuildPromoteData>(msg.Data);
				if (gp != null)
				{
					if (gp.ToPlayerId == p.Id &&			// me
						ps.GuildRole != gp.ToRoleId)		// diff role
					{
						ps.GuildRole = gp.ToRoleId;

						bool isOldMessage = _parent.isFirstRequestUpdate;
						if (!isOldMessage)
						{
							UIStatic.Instance.logger.LogInfo(eLocalizationId.MSG_GEN_GUILD_MASTER_LEAVE_OWN_CHAT);
						}
					}
				}
			}
			break;

		case ChannelMessage.GUILD_DEMOTE:
			if (isRealNewMessage)
			{
				ChannelMessage.GuildPromoteData gp = JsonReader.Deserialize<ChannelMessage.GuildPromoteData>(msg.Data);
				if (gp != null)
				{
					// A demotion aimed at the local player updates its role; for anyone else, role
					// 0 removes that player's troop requests.
					if (gp.ToPlayerId == p.Id)					// me
					{
						ps.GuildRole = gp.ToRoleId;
					}
					else if (gp.ToRoleId == 0)					// kick
					{
						DeleteRequestTroopsMessage(gp.ToPlayerId);
					}
				}
			}
			break;
		}

		// Inserts go to index 0 and history to the end, and the list view is told about the same
		// position.
		if (isInsert)
		{
			_msgList.Insert(0, item);
			_InsertItem();
		}
		else
		{
			_msgList.Add(item);
			_AppendItem();
		}
	}

	/// <summary>
	/// Applies a player's latest rating to every entry they sent and refreshes the views that are
	/// bound.
	/// </summary>
	public void UpdateAllMessageRatingIcon(string playerId, int ranking)
	{
		for (int i=0;i<_msgList.Count; ++i)
		{
			MessageItem m = _msgList[i];
			if (m.data.PlayerId != playerId) continue;
			
			m.data.PlayerRating = ranking;
			if (m.item != null)
			{
				m.item.UpdateRatingIcon();
			}
		}
	}

	/// <summary>
	/// Rewrites the stored JSON of each public message from playerId whose guild fields differ,
	/// then reports a size change at that index. For example, a changed crest alone still
	/// reserializes Data and refreshes the bound view.
	/// </summary>
	public void UpdateAllPublicMessageGuildInfo_(string playerId, string guildId, string guildName, int guildRole, int guildCrest)
	{
		for (int i=0;i<_msgList.Count; ++i)
		{
			MessageItem m = _msgList[i];
			if (m.data.Type != ChannelMessage.PUBLIC_MESSAGE) continue;
			if (m.data.PlayerId != playerId) continue;

			ChannelMessage.PublicMessageData pmData = JsonReader.Deserialize<ChannelMessage.PublicMessageData>(m.data.Data);

			bool recordChanged = false;
			// GuildName is rewritten only together with a GuildId change.
			if (pmData.GuildId != guildId)
			{
				pmData.GuildId = guildId;
				pmData.GuildName = guildName;
				recordChanged = true;
			}
			
			if (pmData.GuildRole != guildRole)
			{
				pmData.GuildRole = guildRole;
				recordChanged = true;
			}

			if (pmData.GuildCrest != guildCrest)
			{
				pmData.GuildCrest = guildCrest;
				recordChanged = true;
			}

			if (recordChanged)
			{
				m.data.Data = JsonWriter.Serialize(pmData);
				ItemSizeChanged(i);

				if (m.item != null)
				{
					m.item.SetGuildInfo(guildName, guildRole, guildCrest);
				}
			}
		}
	}

	/// <summary>
	/// Unpacks a guild-lookup response into the per-field update.
	/// </summary>
	public void UpdateAllPublicMessageGuildInfo(GetPlayerGuildIdResponseDto n)
	{
		UpdateAllPublicMessageGuildInfo_(n.PlayerId, n.GuildId, n.GuildName, n.GuildRole, n.GuildCrest);
	}

	// GUILD_REMOVE_TROOPS
	public void PlayerRemoveTroops(string playerId, int cap)
	{
		foreach (MessageItem msg in _msgList)
		{
			if (msg.data == null) continue;
			
			if (msg.data.Type != ChannelMessage.GUILD_REQUEST_TROOPS) continue;
			if (msg.troopsData == null) continue;
			if (msg.troopsData.requestPlayerId != playerId) continue;
			
			msg.troopsData.usedCap -= cap;
			if (msg.item != null)
			{
				msg.item.SetFromTroopsData();
			}
		}
	}

	/// <summary>
	/// Removes only the first entry whose Id matches.
	/// </summary>
	public void RemoveMessageById(long msgId)
	{
		for(int i = 0; i < _msgList.Count; i++) 
		{			
			MessageItem msg = _msgList[i];
			if (msg.data.Id != msgId) continue;

			RemoveMessage(i);
			return;
		}	
	}

	/// <summary>
	/// Removes from the model and the view at the same index to keep both in step.
	/// </summary>
	public void RemoveMessage(int idx)
	{
		_msgList.RemoveAt(idx);
		RemoveItem(idx);
	}

	public void DeleteAllPublicMessage(string playerId)
	{
		// Walks backward so RemoveAt does not shift unvisited entries. For example, removing index
		// 3 of 5 leaves indices 0 to 2 still to check, unchanged.
		for(int i = _msgList.Count - 1; i >=0; i--) 
		{			
			MessageItem msg = _msgList[i];
			if (msg.data == null) continue;

			if (msg.data.Type != ChannelMessage.PUBLIC_MESSAGE) continue;
			if (msg.data.PlayerId != playerId) continue;

			RemoveMessage(i);
		}
	}

	public void DeleteRequestTroopsMessage(string playerId)
	{
		// Backward for the same reason; removes every troop request from playerId.
		for(int i = _msgList.Count - 1; i >=0; i--) 
		{			
			MessageItem msg = _msgList[i];
			if (msg.data == null) continue;

			if (msg.data.Type != ChannelMessage.GUILD_REQUEST_TROOPS) continue;
			if (msg.troopsData == null) continue;
			if (msg.troopsData.requestPlayerId != playerId) continue;
			
			RemoveMessage(i);
		}
	}

	/// <summary>
	/// Returns the first GUILD_INVITE whose payload names playerId as invited, or -1.
	/// </summary>
	public int FindInviteMsgIndex(string playerId)
	{
		for(int i = 0; i < _msgList.Count; i++) 
		{			
			MessageItem msg = _msgList[i];
			if (msg == null) continue;
			if (msg.data == null) continue;
			
			if (msg.data.Type != ChannelMessage.GUILD_INVITE) continue;
			if (JsonReader.Deserialize<ChannelMessage.GuildInviteData>(msg.data.Data).InvitedPlayerId != playerId) continue;

			return i;
		}

		return -1;
	}

	/// <summary>
	/// Returns the first entry with this Id, or -1.
	/// </summary>
	public int FindMsgIndex(long msgId)
	{
		for(int i = 0; i < _msgList.Count; i++) 
		{			
			MessageItem msg = _msgList[i];
			if (msg.data == null) continue;
			
			if (msg.data.Id == msgId)
			{
				return i;
			}
		}		
		
		return -1;
	}

	/// <summary>
	/// Shows the sent text at once as a local entry marked with Id -1 and Ticks -1. Its payload is
	/// built from the player summary according to the channel. DeleteTempMessage removes it when
	/// the next non-empty batch is processed.
	/// </summary>
	public void AddTempMessage(string msgText)
	{
		MessageItem item = new MessageItem();
		item.data = new ChannelMessage();

		PlayerDto p = Player.Instance.UserState.Dto;
		PlayerSummaryDto ps = Player.Instance.UserState.Summary;

		item.data.Id = -1;
		item.data.PlayerId = p.Id;
		item.data.PlayerName = p.Name;
		item.data.Ticks = -1;
		item.data.PlayerRating = ps.Rating;

		if (_parent.channelUIId == UIChannelChat.ChannelUIID.Public)
		{
			item.data.Type = ChannelMessage.PUBLIC_MESSAGE;

			ChannelMessage.PublicMessageData pmd = new ChannelMessage.PublicMessageData ();
			pmd.Message = msgText;
			pmd.GuildId = ps.GuildId;
			pmd.GuildName = ps.GuildName;
			pmd.GuildCrest = ps.GuildCrest;
			pmd.GuildRole = ps.GuildRole;

			item.data.Data = JsonWriter.Serialize(pmd);
		}
		else
		{
			item.data.Type = ChannelMessage.GUILD_MESSAGE;

			ChannelMessage.GuildMessageData gmd = new ChannelMessage.GuildMessageData ();
			gmd.Message = msgText;
			gmd.GuildRole = ps.GuildRole;

			item.data.Data = JsonWriter.Serialize(gmd);
		}

		_msgList.Insert(0, item);
		_InsertItem();
		ForceUpdate ();
	}

	/// <summary>
	/// Removes every entry still carrying the Id -1 marker, walking backward.
	/// </summary>
	public void DeleteTempMessage()
	{
		if (gameObject == null) return;

		for(int i = _msgList.Count - 1; i >=0; i--) 
		{			
			MessageItem msg = _msgList[i];
			if (msg.data == null) continue;

			if (msg.data.Id != -1) continue;
			
			RemoveMessage(i);
		}
	}

	/// <summary>
	/// History is appended first. The pending messages are then copied out and cleared before
	/// replay, because Add may put a message back into _pendding, and changing a list during
	/// foreach throws.
	/// </summary>
	public void ProcessHistoryList(GetChannelMessageResponseDto dto)
	{
		ProcessMessageList(dto, false);

		List<ChannelMessage> tempList = new List<ChannelMessage> ();
		
		foreach (ChannelMessage msg in _pendding)
		{
			tempList.Add (msg);
		}

		foreach (ChannelMessage msg in tempList)
		{
			_pendding.Remove(msg);
		}

		foreach (ChannelMessage msg in tempList)
		{
			Add (msg, true);
		}
	}

	public void ProcessMessageList(GetChannelMessageResponseDto dto, bool isInsert)
	{
		// An empty batch returns before any request flags are reset.
		if (dto.Messages.Count == 0) return;

		InitPanel();

		DeleteTempMessage();
		
		// cause by Add()
		ParentEnableState r = EnsureEnable_Start();

		PlayerState ps = Player.Instance.UserState;

		// Only the last GUILD_SEND_TROOPS message in the batch updates the new-message counter.
		ChannelMessage latestMsg = null;
		foreach (ChannelMessage msg in dto.Messages)
		{
			if (msg.Type != ChannelMessage.GUILD_SEND_TROOPS)
			{
				continue;
			}

			latestMsg = msg;
		}

		if (latestMsg != null)
		{
			UpdateNewCount(latestMsg);
		}

		// For live batches, sums StorageCapacity over the local player's own sends and awards it
		// as XP. For example, sends of 20 and 30 award 50 and log one message.
		if (!_parent.isFirstRequestUpdate && isInsert)
		{
			int xp = 0;
			// check is sent troops
			foreach (ChannelMessage msg in dto.Messages)
			{
				if (msg.Type != ChannelMessage.GUILD_SEND_TROOPS)
				{
					continue;
				}

				ChannelMessage.SendTroopsData rd = JsonReader.Deserialize<ChannelMessage.SendTroopsData>(msg.Data);
				if (rd == null) 
				{
					continue;
				}

				if (msg.PlayerId == ps.Dto.Id)
				{
					xp += rd.StorageCapacity;
				}
			}
			if (xp > 0)
			{
				Localization l = GameData.Instance.data.Localization;
				string totalRes = l.Get(eLocalizationId.MSG_GEN_GUILD_STREAM_REWARD);
				string txt = string.Format(totalRes, xp, l.Get(eLocalizationId.MSG_NAME_ITY_XP));
				UIStatic.Instance.logger.LogInfo(txt);
				
				ps.AwardXP(xp);
			}
		}

		// add
		foreach (ChannelMessage msg in dto.Messages)
		{
			Add (msg, isInsert);
		}

		ForceUpdate();

		if (isInsert)
		{
			// The batch's last message marks the update position; Max keeps lastUpdateTicks from
			// moving backward.
			ChannelMessage latest = dto.Messages[dto.Messages.Count - 1];
			_parent.lastUpdateTicks = System.Math.Max(latest.Ticks, _parent.lastUpdateTicks);
			_parent.lastRequestUpdateTicks = latest.Ticks;
			_parent.isFirstRequestUpdate = false;
			_parent.isRequestingUpdate = false;
		}
		else
		{
			// History requests record the current clock ticks and hide the loading text.
			_parent.lastRequestHistoryTicks = World.Instance.Clock.Ticks;
			_parent.isRequestingHistory = false;

			if (_parent.textLoading != null)
			{
				_parent.textLoading.SetActive(false);
			}
		}

		// end
		EnsureEnable_End(r);
	}

	/// <summary>
	/// Reads a JSON string array from device preferences and appends it without removing
	/// duplicates.
	/// </summary>
	public void GetMuteListFromDevice()
	{
		Preferences.ePreferences key = Preferences.ePreferences.chatMuteList;
		Preferences p = Preferences.Instance;

		string record = p.Get(key);
		if (string.IsNullOrEmpty(record)) return;

		string[] data = JsonReader.Deserialize<string[]>(record);
		foreach (string id in data)
		{
			muteList.Add(id);
		}
	}

	/// <summary>
	/// Exact id match; Find returns null when no entry matches.
	/// </summary>
	public bool IsMuted(string playerId)
	{
		string found = muteList.Find(e=>e == playerId);
		if (found != null)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Saves the whole list after each mute and removes the player's existing public messages;
	/// guild messages stay.
	/// </summary>
	public void Mute(string playerId)
	{
		muteList.Add(playerId);
		SaveMuteListToDevice();

		DeleteAllPublicMessage (playerId);
	}

	private void SaveMuteListToDevice()
	{
		Preferences.ePreferences key = Preferences.ePreferences.chatMuteList;
		Preferences p = Preferences.Instance;
		p.Set(key, JsonWriter.Serialize(muteList.ToArray()));
	}

	/// <summary>
	/// Loading older messages is handled by the parent.
	/// </summary>
	public override void OnLoadMore ()
	{
		_parent.OnLoadMore();
	}
}
#endregion
