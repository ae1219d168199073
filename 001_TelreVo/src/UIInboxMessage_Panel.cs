/*
 * Keeps the inbox as a newest-first list of messages behind a dynamic vertical list, and builds
 * row views on demand from pooled objects. ProcessMessageList feeds each server message through
 * AddInsert. AddInsert applies type-specific side effects (guild troop delivery, guild join reply,
 * guild leave) and then prepends the message. Troop deliveries are consumed there and never
 * listed. Afterwards the server is asked to refresh troops for those delivery ids, and the newest
 * tick is recorded. ClaimAll and HaveAnyResourceMessage use UIInboxMessage_Item.CanClaim to find
 * claimable messages.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIInboxMessage_Panel : UIVListDynamic
{
	public class MessageItem
	{
		public TelreVo.Ninja.Game.ServiceModel.Dtos.InboxMessage data;
	}

	protected List<MessageItem> _msgList = new List<MessageItem>();

    public override string debugName() { return "UIInboxMessage_Panel"; }

    public void ClaimAll()
	{
		// Iterating from the end keeps the remaining indices valid if claiming removes entries
		// from the list.
		for(int i = _msgList.Count - 1; i >= 0; --i)
		{
			MessageItem item = _msgList[i];
			if(item.data == null)
				continue;
			if(!UIInboxMessage_Item.CanClaim(item.data))
				continue;
			UIInboxMessage_Item.Claim(item.data);
		}
	}

	public void RemoveMessage(long msgId)
	{
		for(int i = 0; i < _msgList.Count; ++i)
		{
			MessageItem item = _msgList[i];
			if(item.data == null)
				continue;
			if(item.data.Id != msgId)
				continue;
			// The data list and the view list drop the same index, so row i stays paired with
			// message i; only the first matching id is removed.
			_msgList.RemoveAt(i);
			RemoveItem(i);
			return;
		}
	}


    public override UIEntity CreateItem(int idx)
    {
		GameObject obj = GetItemFromPool();
		obj.SetActive(true);
		obj.transform.parent = transform;

		UIInboxMessage_Item item = obj.GetComponent<UIInboxMessage_Item>();
		if(item == null)
			return null;
		item.Init();

		// idx indexes _msgList directly, so it must follow view order, which is why new messages
		// are inserted at 0 together with _InsertItem.
		MessageItem data = _msgList[idx];
		obj.name = "InboxMessage_"+data.data.Id;
		item.data = data.data;
		item.SetTextByData();

		return item;
    }



	public void AddInsert(TelreVo.Ninja.Game.ServiceModel.Dtos.InboxMessage msg)
	{
		var localization = GameData.Instance.data.Localization;
		if(UIInboxMessage_Item.CanClaim(msg))
			UIMain.Instance.rightPanel.claimAll.SetActive(true);

		// Type 5 is a troop delivery. Its Data JSON names a character and level, which are added
		// to the local guild troops and logged. The method returns before insertion, so these
		// messages never appear in the list.
		if(msg.Type == 5)
		{
			TelreVo.Ninja.Game.ServiceModel.Dtos.InboxMessage.SendTroopsData mdata;
			mdata = JsonFx.Json.JsonReader.Deserialize<TelreVo.Ninja.Game.ServiceModel.Dtos.InboxMessage.SendTroopsData>(msg.Data);
			if(mdata == null)
				return;
			TelreVo.Ninja.Game.Shared.eEntityAssetId eid;
			if(!TelreVo.DrUtils.GetEnum(out eid, mdata.CharId)) return;
			if(!TelreVo.Ninja.Game.Shared.eEntityAssetIdEnums.IsCharacters(eid))
				return;

			TelreVo.Ninja.Game.ServiceModel.Dtos.InventoryDto.GuildTroop troop;
			troop = new TelreVo.Ninja.Game.ServiceModel.Dtos.InventoryDto.GuildTroop();
			troop.CharId = mdata.CharId;
			troop.Level = mdata.CharLLevel;
			Player.Instance.UserState.Dto.Inventory.GuildTroops.Add(troop);

			var data = GameData.Instance.data.CharacterData;
			var props = data.GetProperties(troop.CharId);
			if(props != null)
			{
				var str = localization.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_GUILD_TROOP_RECEIVED);
				var text = string.Format(str,  troop.Level, localization.Get(props.name), msg.PlayerName);
				UIStatic.Instance.logger.LogInfo(text);
				if(World.Instance.GuildFort != null)
					World.Instance.GuildFort.OnTroopsReceived();
			}
			return;
		}
		else if(msg.Type == 14 && !UIMain.Instance.rightPanel.isFirstRequest)
		{
			// Join replies, and type 9 leaves below, act only after the first inbox request, so
			// the initial load of older messages does not replay guild changes.
			var mdata = JsonFx.Json.JsonReader.Deserialize<TelreVo.Ninja.Game.ServiceModel.Dtos.InboxMessage.GuildJoinRequestReplyData>(msg.Data);
			if(mdata!=null && mdata.IsAccept)
			{
				var str = localization.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_GUILD_JOIN_OK);
				UIStatic.Instance.logger.LogInfo(string.Format(str, mdata.GuildName));
				UIMain.Instance.guild._Join(mdata.GuildId, mdata.GuildCrest, mdata.GuildName, 3);
				UIMain.Instance.leftPanel.CleanRefershGuild();
			}
		}
		else if(msg.Type == 9 && !UIMain.Instance.rightPanel.isFirstRequest)
		{
			UIMain.Instance.guild._Leave();
		}

		MessageItem m = new MessageItem();
		m.data = msg;
		_msgList.Insert(0, m);
		_InsertItem();

		UIMain.Instance.rightPanel.IncomeingMessage(msg.Ticks);
	}

	public void OnGuildRefershTroops(TelreVo.Ninja.Net.Response response)
	{
		var dto = (TelreVo.Ninja.Game.ServiceModel.Dtos.GuildRefershTroopsResponseDto)response.Object;
		if(dto == null)
			return;
		if(dto.IsOk == false)
			return;
	}

	public void ProcessMessageList(TelreVo.Ninja.Game.ServiceModel.Dtos.GetInboxMessageResponseDto dto)
	{
		if(dto.Messages.Count == 0)
			return;
		// The right panel and this list are forced active while messages are added, then put back
		// to their earlier visibility at the end.
		var wasOpen = UIMain.Instance.rightPanel.activeSelf();
		var wasActive = gameObject.activeSelf;
		UIMain.Instance.rightPanel.gameObject.SetActive(true);
		gameObject.SetActive(true);
		var toRefresh = new TelreVo.Ninja.Game.ServiceModel.Dtos.GuildRefershTroops();
		foreach(var item in dto.Messages)
		{
			AddInsert(item);
			if(item.Type == 5)
				toRefresh.msgIds.Add(item.Id);
		}
		if(toRefresh.msgIds.Count > 0)
		{
			Connection.Instance.Server.GuildRefershTroops(toRefresh, OnGuildRefershTroops);
		}
		SetDirty();
		var rp = UIMain.Instance.rightPanel;
		var m = dto.Messages[dto.Messages.Count - 1];
		// The last message's Ticks is taken as the newest and kept only if it is larger than the
		// stored value; with 500 stored and 420 last, 500 stays.
		rp.lastUpdateTicks = System.Math.Max(m.Ticks, rp.lastUpdateTicks);
		rp.isFirstRequest = false;
		rp.isRequesting = false;
		if(!wasOpen)
			UIMain.Instance.rightPanel.gameObject.SetActive(false);
		if(!wasActive)
			gameObject.SetActive(false);
    }

	public bool HaveAnyResourceMessage()
	{
		foreach(MessageItem item in _msgList)
		{
			if(UIInboxMessage_Item.CanClaim(item.data))
				return true;
		}
		return false;
	}
}
