/*
 * Renders one chat channel message as a clickable row and resizes the row to fit whatever the
 * message type needs. SetTextByData is the main entry: it hides every optional widget, refreshes
 * the age text, sender name and rating, then reads the JSON payload in data.Data for the message
 * type. It fills textMessage, places result lines or the troop progress bar under it, and sums
 * their heights into offY for SetExpandY, which grows the collider and moves the time text and
 * separator. Start wires the click handlers and starts a 10-second age refresh. Guild join
 * requests are answered through the server connection, invite and join outcomes arrive through the
 * two reply setters, and troop requests draw on the nested TroopsData donation list.
 */
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;
using TelreVo.Ninja.Net;
using JsonFx.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// SetTextByData, UpdateTimer, the click handlers and the reply setters all read data directly, so
/// a ChannelMessage must be assigned before any of them runs.
/// </summary>
public class UIChannelChat_Item
    : UIButton
{
    /// <summary>
    /// NotAnswer and None share the value 0. The reply setters only act on Accept and Reject, so
    /// either zero value leaves the result text as it was.
    /// </summary>
    public enum RequestReply
    { NotAnswer = 0, Accept = 1, Reject = 2, None = NotAnswer, }

    public UITextMeshShadow textThanks;
    public UIButton btnSendTroops;
    public UITextMeshShadow textSenderName;
    public UITextMeshShadow textTitle;
    public UITextMeshShadow textTime;
    public UITextMeshShadow textMessage;
    public UIProgressBar troopsProgressBar;
    /// <summary>
    /// Distance the progress bar was last moved down below the message text. SetTextByData moves
    /// the bar back up by this amount before applying a new offset, so reusing the row for another
    /// message does not pile up shifts.
    /// </summary>
    private float _troopsProgressBarOffY = 0.0f;
    public UITextMeshShadow textGuildInviteResult;
    /// <summary>
    /// Last downward shift of the invite result line, undone on the next SetTextByData in the same
    /// way as the progress bar shift.
    /// </summary>
    private float _textGuildInviteResultOffY = 0.0f;
    public UITextMeshShadow textGuildJoinRequestResult;
    /// <summary>
    /// Last downward shift of the join-request result line, undone on the next SetTextByData before
    /// the new shift is applied.
    /// </summary>
    private float _textGuildJoinRequestResultOffY = 0.0f;
    public UIButton btnGuildRequestAccept;
    public UIButton btnGuildRequestReject;
    public UIRatingIcon ratingIcon;
    public exSpriteBorder spSeparator;
    public UITextMeshShadow textGuildName;
    public exSprite spGuildCrest;

    /// <summary>
    /// Donation state for RequestTroops messages. SetFromTroopsData reads it without a check, so it
    /// must be set before a RequestTroops message is rendered.
    /// </summary>
    public UIChannelChat_Item.TroopsData troopsData = null;
    public ChannelMessage data;
    /// <summary>
    /// Total height SetExpandY has already added to the collider, so each call only applies the
    /// difference.
    /// </summary>
    private float _expandY = 0.0f;

    /// <summary>
    /// Static table passed with the wrap width to every textMessage.SetText call, so all rows share
    /// the same instance.
    /// </summary>
    public static Hashtable dictTextMsg = new Hashtable();

    public override string debugName()
    { return "UIChannelChat_Item"; }

    public override void Start()
    {
        isAnimate = false;
        colliderExpand = 1.0f;

        evClick += OnClick;

        base.Start();

        // Refreshes the age text on the first tick and then every 10 seconds for the life of the
        // component. Unity finds the method by this string, so renaming UpdateTimer without
        // updating the string stops the refresh without any compile error.
        InvokeRepeating("UpdateTimer", 0.0f, 10.0f);

        // These buttons exist only on some prefabs, so handlers are attached only to the ones that
        // are assigned.
        if (btnSendTroops != null)
        { btnSendTroops.evClick += OnSendTroops; }
        if (btnGuildRequestAccept != null)
        { btnGuildRequestAccept.evClick += OnGuildRequestAccept; }
        if (btnGuildRequestReject != null)
        { btnGuildRequestReject.evClick += OnGuildRequestReject; }
    }

    public void OnGuildRequestAccept(UIButton sender)
    {
        // Both buttons are disabled before the request goes out, so the row cannot send a second
        // reply while this one is pending. Nothing in the callback turns them back on.
        btnGuildRequestAccept.Enabled = false;
        btnGuildRequestReject.Enabled = false;
        var reply = new GuildJoinByRequestReply
        {
            IsAccept = true,
            ChannelMsgId = data.Id,
        };
        // ChannelMsgId tells the server which join-request message is being answered. The outcome
        // arrives in OnGuildJoinByRequestReply.
        Connection.Instance.Server.GuildJoinByRequestReply(reply,
            OnGuildJoinByRequestReply);
    }

    public void OnGuildRequestReject(UIButton sender)
    {
        btnGuildRequestAccept.Enabled = false;
        btnGuildRequestReject.Enabled = false;
        var reply = new GuildJoinByRequestReply
        {
            IsAccept = false,
            ChannelMsgId = data.Id,
        };
        Connection.Instance.Server.GuildJoinByRequestReply(reply,
            OnGuildJoinByRequestReply);
    }

    /// <summary>
    /// Only failures produce visible output. r_ok, and any code not listed in the switch, leave
    /// locId at MSG_NULL, so nothing is logged. On success the buttons stay disabled until
    /// SetGuildJoinRequestReply hides them.
    /// </summary>
    public void OnGuildJoinByRequestReply(Response response)
    {
        // A direct cast: a payload of another type throws InvalidCastException, while a null
        // payload returns quietly.
        var res = (GuildJoinByRequestReplyResponseDto)response.Object;
        if (res == null) { return; }

        var logger = UIStatic.Instance.logger;
        var locId = eLocalizationId.MSG_NULL;

        switch (res.RespondCode)
        {
            case (int)GuildJoinByRequestReplyResponseDto.Respond.r_ok:
                break;

            case (int)GuildJoinByRequestReplyResponseDto.Respond.r_already_in_other_guild:
                locId = eLocalizationId
                    .MSG_GEN_GUILD_INVITATION_FAILED_ALREADY_IN_GUILD;
                break;

            case (int)GuildJoinByRequestReplyResponseDto.Respond.r_full:
                locId = eLocalizationId
                    .MSG_GEN_GUILD_JOIN_FAIL_FULL;
                break;

            // An answer that was already given and a generic failure show the same message.
            case (int)GuildJoinByRequestReplyResponseDto.Respond.r_already_reply:
            case (int)GuildJoinByRequestReplyResponseDto.Respond.r_fail:
                locId = eLocalizationId
                    .MSG_GEN_GUILD_JOIN_FAIL_GENERIC;
                break;
        }

        if (locId != eLocalizationId.MSG_NULL)
        {
            // The logger call is passed through the dispatcher to the Unity thread, because this
            // callback comes from the network layer.
            UnityThreadHelper.Dispatcher.Dispatch(() => { logger.LogError(locId); }, true);
        }
    }

    /// <summary>
    /// Public messages open the public chat's action list. Every other type opens the guild chat's
    /// list, clipped by that panel's exClipping.
    /// </summary>
    public void OnClick(UIButton sender)
    {
        UILeftPanel panel = UIMain.Instance.leftPanel;

        if (data.Type == (int)MessageType.PublicMessage)
        {
            var myClip = panel.publicChat.panel.GetComponent<exClipping>();
            panel.publicChat.actionList.Show(this, myClip);
        }
        else
        {
            var myClip = panel.guildChat.panel.GetComponent<exClipping>();
            panel.guildChat.actionList.Show(this, myClip);
        }
    }

    public void OnSendTroops(UIButton sender)
    {
        UILeftPanel panel = UIMain.Instance.leftPanel;
        // Closes any open guild chat action list before the send-troops panel is shown.
        panel.guildChat.actionList.Hide();

        UISendTroops troops = UIMain.Instance.sendTroops;
        if (troops == null)
        { return; }

        // Passes the row's bottom edge in local space, found as centre y minus half the height.
        // For example, y 200 with height 80 gives 160.
        troops.SetInfo(this, transform.localPosition.y - GetSize().y / 2);
    }

    public void UpdateTimer()
    {
        // A negative Ticks value means the message has no timestamp, so the age text is cleared.
        if (data.Ticks < 0)
        {
            textTime.SetText(string.Empty);
            return;
        }

        // Compare to World clock
        var t = new DateTime(data.Ticks, DateTimeKind.Utc);
        var l = GameData.Instance.data.Localization;
        // Age is the world clock minus the message time. A message stamped 10 minutes before
        // World.Instance.Clock gives a 10-minute delta, which is formatted and inserted into the
        // MSG_GEN_NOTIFY_AGE pattern.
        var delta = TimeSpan.FromTicks(World.Instance.Clock.Ticks - t.Ticks);
        if (delta.Milliseconds < 0)
        { delta = TimeSpan.FromMilliseconds(0); }

        var time = StringUtils.FormatTimeString(delta, string.Empty);
        // When the formatted age is empty, the text is cleared instead of showing the pattern with
        // nothing in it.
        if (!string.IsNullOrEmpty(time))
        {
            var str = l.Get(eLocalizationId.MSG_GEN_NOTIFY_AGE);
            textTime.SetText(string.Format(str, time));
        }
        else
        {
            textTime.SetText(string.Empty);
        }
    }

    /// <summary>
    /// offY is the desired total extra height, not an increment. Subtracting _expandY turns it into
    /// the change since the last call. Calls of 40, then 60, then 30 grow the row by 40, grow it by
    /// 20, then shrink it by 30, and a repeated value does nothing.
    /// </summary>
    public void SetExpandY(float offY)
    {
        var col = gameObject.GetComponent<BoxCollider>();
        if (col == null)
        { return; }

        offY -= _expandY;
        if (offY == 0)
        { return; }

        var center = col.center;
        // Moving the centre down by half the growth while the size grows by the full amount keeps
        // the top edge fixed, so only the bottom edge moves.
        center.y -= offY / 2;
        col.center = center;

        var size = col.size;
        size.y += offY;
        col.size = size;

        // The time text and the separator move down by the same change, so they stay along the
        // bottom edge.
        textTime.Move(0, -offY);

        // Move separator
        var pos = spSeparator.transform.position;
        pos.y -= offY;
        spSeparator.transform.position = pos;

        _expandY += offY;
    }

    /// <summary>
    /// How far textMessage is currently shifted down to make room for the guild line. Zero means it
    /// is not shifted.
    /// </summary>
    private float guildInfoOffY = 0.0f;
    public float SetGuildInfo(ChannelMessage.PublicMessageData cdata)
    {
        return SetGuildInfo(cdata.GuildName, cdata.GuildRole, cdata.GuildCrest);
    }
    /// <summary>
    /// Returns the height added for the guild line, or 0 when the sender has no guild, so
    /// SetTextByData can add it to offY.
    /// </summary>
    public float SetGuildInfo(string guildName, int guildRole, int guildCrest)
    {
        // Set sender guild
        float offY = 0.0f;
        if (string.IsNullOrEmpty(guildName))
        {
            spGuildCrest.gameObject.SetActive(false);
            textTitle.SetText(string.Empty);
            textTitle.SetActive(false);
            textGuildName.SetText(string.Empty);
            textGuildName.SetActive(false);
            // Undoes an earlier shift when a reused row no longer carries a guild.
            if (guildInfoOffY != 0.0f)
            {
                textMessage.Move(0.0f, guildInfoOffY);
                guildInfoOffY = 0.0f;
            }
        }
        else
        {
            textTitle.SetActive(true);
            textTitle.SetText(UIGuild_Info.RoleToText(guildRole));
            textGuildName.SetActive(true);
            textGuildName.SetText(guildName);
            spGuildCrest.gameObject.SetActive(true);
            UIGuildCrest.Set(spGuildCrest, guildCrest);
            offY = textGuildName.GetSize().y;
            // The message is shifted only once. Later calls that still have a guild keep the first
            // recorded offset even if the guild name height changes.
            if (guildInfoOffY == 0.0f)
            {
                guildInfoOffY = offY;
                textMessage.Move(0.0f, -offY);
            }
        }
        return offY;
    }

    /// <summary>
    /// Applies only to GuildInvite rows. It parses the payload again to find the invited player and
    /// shows the localized "you" when that player is the local player. A payload that fails to
    /// parse leaves the line unchanged.
    /// </summary>
    public void SetGuildInviteReply(RequestReply r)
    {
        if (data.Type != (int)MessageType.GuildInvite)
        { return; }

        var player = Player.Instance.UserState.Dto;
        var l = GameData.Instance.data.Localization;
        var invite = JsonReader.Deserialize<ChannelMessage.GuildInviteData>(data.Data);
        if (invite == null)
        { return; }

        string name = string.Empty;
        if (invite.InvitedPlayerId == player.Id)
        { name = l.Get(eLocalizationId.MSG_GEN_NOTIFY_SENDER_YOU); }
        else
        { name = invite.InvitedPlayerName; }

        switch (r)
        {
            case RequestReply.Accept:
                textGuildInviteResult.SetSkinColor(UITextMeshShadow.SkinColor.GuildChatGreen);
                var accept = l.Get(eLocalizationId.MSG_GEN_GUILD_ACCEPTED_BY);
                textGuildInviteResult.SetText(string.Format(accept, name));
                break;
            case RequestReply.Reject:
                textGuildInviteResult.SetSkinColor(UITextMeshShadow.SkinColor.GuildChatRed);
                var reject = l.Get(eLocalizationId.MSG_GEN_GUILD_REJECTED_BY);
                textGuildInviteResult.SetText(string.Format(reject, name));
                break;
        }
    }

    /// <summary>
    /// Applies only to GuildJoinRequest rows. The responder comes from the arguments, and an Accept
    /// or Reject also hides the accept and reject buttons.
    /// </summary>
    public void SetGuildJoinRequestReply(RequestReply r,
        string byPlayerId, string byPlayerName)
    {
        if (data.Type != (int)MessageType.GuildJoinRequest)
        { return; }

        var player = Player.Instance.UserState.Dto;
        var l = GameData.Instance.data.Localization;

        string name = string.Empty;
        if (byPlayerId == player.Id)
        { name = l.Get(eLocalizationId.MSG_GEN_NOTIFY_SENDER_YOU); }
        else
        { name = byPlayerName; }

        switch (r)
        {
            case RequestReply.Accept:
                btnGuildRequestAccept.SetActive(false);
                btnGuildRequestReject.SetActive(false);
                textGuildJoinRequestResult.SetSkinColor(UITextMeshShadow.SkinColor.GuildChatGreen);
                var accept = l.Get(eLocalizationId.MSG_GEN_GUILD_ACCEPTED_BY);
                textGuildJoinRequestResult.SetText(string.Format(accept, name));
                break;
            case RequestReply.Reject:
                btnGuildRequestAccept.SetActive(false);
                btnGuildRequestReject.SetActive(false);
                textGuildJoinRequestResult.SetSkinColor(UITextMeshShadow.SkinColor.GuildChatRed);
                var reject = l.Get(eLocalizationId.MSG_GEN_GUILD_REJECTED_BY);
                textGuildJoinRequestResult.SetText(string.Format(reject, name));
                break;
        }
    }

    /// <summary>
    /// For the local player's own messages, shows the localized "you" in yellow and sets Enabled to
    /// false. Other senders appear by name in Info2 colour.
    /// </summary>
    public void SetSenderName(string playerId, string playerName)
    {
        var l = GameData.Instance.data.Localization;

        var player = Player.Instance.UserState.Dto;
        if (player.Id == playerId)
        {
            textSenderName.SetSkinColor(UITextMeshShadow.SkinColor.Yellow);
            textSenderName.SetText(l.Get(
                eLocalizationId.MSG_GEN_NOTIFY_SENDER_YOU));
            Enabled = false;
        }
        else
        {
            textSenderName.SetSkinColor(UITextMeshShadow.SkinColor.Info2);
            textSenderName.SetText(playerName);
        }
    }

    public void UpdateRatingIcon()
    {
        ratingIcon.Set(data.PlayerRating);
    }

    public void SetTextByData()
    {
        // Enabled is reset to true first, so a reused row can be clicked again unless
        // SetSenderName disables it below.
        Enabled = true;
        // Names the object from channel and message id. Channel 3 with message 17 gives
        // "Msg_3_17".
        gameObject.name = "Msg_" + data.ChannelId + "_" + data.Id;
        textTitle.SetActive(false);
        if (textGuildName != null)
        { textGuildName.SetActive(false); }
        if (btnSendTroops != null)
        { btnSendTroops.SetActive(false); }
        if (troopsProgressBar != null)
        { troopsProgressBar.SetActive(false); }

        if (textThanks != null)
        { textThanks.SetActive(false); }
        if (spGuildCrest != null)
        { spGuildCrest.gameObject.SetActive(false); }
        if (textGuildInviteResult != null)
        { textGuildInviteResult.SetActive(false); }
        if (textGuildJoinRequestResult != null)
        { textGuildJoinRequestResult.SetActive(false); }
        if (btnGuildRequestAccept != null)
        { btnGuildRequestAccept.SetActive(false); }
        if (btnGuildRequestReject != null)
        { btnGuildRequestReject.SetActive(false); }

        UpdateTimer();

        var l = GameData.Instance.data.Localization;
        var player = Player.Instance.UserState.Dto;
        var summary = Player.Instance.UserState.Summary;
        SetSenderName(data.PlayerId, data.PlayerName);
        UpdateRatingIcon();

        // The row width is the wrap width for every message text below.
        int width = (int)GetSize().x;
        float offY = 0.0f;
        switch ((MessageType)data.Type)
        {
            case MessageType.GuildJoinRequest:
                var req = JsonReader.Deserialize<ChannelMessage.GuildJoinRequestData>(data.Data);
                // If the payload does not parse, the method returns before SetExpandY, so the
                // collider keeps its previous expansion.
                if (req == null)
                { return; }
                textMessage.SetSkinColor(UITextMeshShadow.SkinColor.GuildChatYellow);
                textMessage.SetText(req.Message, width, dictTextMsg);
                offY += textMessage.GetSize().y;

                textGuildJoinRequestResult.SetActive(true);
                textGuildJoinRequestResult.SetText(string.Empty);
                // The result line first moves back up by its last offset, then down by the new
                // text height. A previous 30 with a new 50 ends 20 lower than before.
                if (_textGuildJoinRequestResultOffY > 0)
                {
                    textGuildJoinRequestResult.Move(0, _textGuildJoinRequestResultOffY);
                }
                textGuildJoinRequestResult.Move(0, -offY);
                _textGuildJoinRequestResultOffY = offY;
                // The result line's collider height is added, so the row grows to include it.
                offY += textGuildJoinRequestResult.GetColliderSize().y;

                // Only elders and leaders get the accept and reject buttons. Other members see
                // just the empty result line.
                bool show = false;
                if (summary.GuildRole == (int)GuildRoleType.GRT_ELDER ||
                    summary.GuildRole == (int)GuildRoleType.GRT_LEADER)
                { show = true; }
                if (show)
                {
                    btnGuildRequestAccept.SetText(eLocalizationId.MSG_GEN_ACCEPT_BTN);
                    btnGuildRequestReject.SetText(eLocalizationId.MSG_GEN_REJECT_BTN);
                    btnGuildRequestAccept.SetActive(true);
                    btnGuildRequestReject.SetActive(true);
                }
                break;

            case MessageType.GuildInvite:
                Enabled = true;
                var invite = JsonReader.Deserialize<ChannelMessage.GuildInviteData>(data.Data);
                if (invite == null)
                { return; }
                textTitle.SetActive(true);
                textTitle.SetText(UIGuild_Info.RoleToText(invite.GuildRole));

                string name = string.Empty;
                if (invite.InvitedPlayerId == player.Id)
                { name = l.Get(eLocalizationId.MSG_GEN_NOTIFY_SENDER_YOU); }
                else
                { name = invite.InvitedPlayerName; }

                var inviteText1 = l.Get(eLocalizationId.MSG_GEN_GUILD_INVITE_TEXT_STREAM);
                var text = string.Format(inviteText1, name);
                textMessage.SetSkinColor(UITextMeshShadow.SkinColor.GuildChatYellow);
                textMessage.SetText(text, width, dictTextMsg);
                offY += textMessage.GetSize().y;

                textGuildInviteResult.SetText(string.Empty);
                textGuildInviteResult.SetActive(true);
                if (_textGuildInviteResultOffY > 0)
                {
                    textGuildInviteResult.Move(0, _textGuildInviteResultOffY);
                }
                textGuildInviteResult.Move(0, -offY);
                _textGuildInviteResultOffY = offY;
                offY += textGuildInviteResult.GetColliderSize().y;
                break;

            case MessageType.GuildDemote:
                var kick = JsonReader.Deserialize<ChannelMessage.GuildPromoteData>(data.Data);
                if (kick == null)
                { return; }
                textMessage.SetSkinColor(UITextMeshShadow.SkinColor.GuildChatRed);
                // A target role of 0 is shown as a kick. Any other role is shown as a demotion to
                // that role.
                if (kick.ToRoleId == 0)
                {
                    var kicked = l.Get(eLocalizationId.MSG_GEN_NOTIFY_EVENT_KICKED);
                    // The text uses textSenderName as set before the switch, meaning the original
                    // sender. Only afterwards does SetSenderName switch the header to the affected
                    // player, so this order must be kept.
                    var text2 = string.Format(kicked, textSenderName.GetText());
                    textMessage.SetText(text2, width, dictTextMsg);
                }
                else
                {
                    var demoted = l.Get(eLocalizationId.MSG_GEN_NOTIFY_EVENT_DEMOTED);
                    var text2 = string.Format(demoted, textSenderName.GetText(),
                        UIGuild_Info.RoleToText(kick.ToRoleId));
                    textMessage.SetText(text2, width, dictTextMsg);
                }
                offY += textMessage.GetSize().y;
                SetSenderName(kick.ToPlayerId, kick.ToPlayerName);
                break;

            case MessageType.GuildMasterLeave:
                var lead = JsonReader.Deserialize<ChannelMessage.GuildPromoteData>(data.Data);
                var leading = l.Get(eLocalizationId.MSG_GEN_GUILD_MASTER_LEAVE_GUILD_CHAT);
                var output0 = string.Format(leading, lead.ToPlayerName);
                textMessage.SetSkinColor(UITextMeshShadow.SkinColor.GuildChatGreen);
                textMessage.SetText(output0, width, dictTextMsg);
                offY += textMessage.GetSize().y;
                break;

            case MessageType.GuildPromote:
                var promote = JsonReader.Deserialize<ChannelMessage.GuildPromoteData>(data.Data);
                textMessage.SetSkinColor(UITextMeshShadow.SkinColor.GuildChatGreen);
                // A promotion to leader uses its own announcement. Any other role uses the general
                // promotion text with the role name.
                if (promote.ToRoleId == (int)GuildRoleType.GRT_LEADER)
                {
                    var promoted = l.Get(eLocalizationId.MSG_GEN_GUILD_MASTER_PROMOTE_NOTIFY);
                    var output = string.Format(promoted, textSenderName.GetText());
                    textMessage.SetText(output, width, dictTextMsg);
                }
                else
                {
                    var promoted = l.Get(eLocalizationId.MSG_GEN_NOTIFY_EVENT_PROMOTED);
                    var output = string.Format(promoted, textSenderName.GetText(),
                        UIGuild_Info.RoleToText(promote.ToRoleId));
                    textMessage.SetText(output, width, dictTextMsg);
                }
                offY += textMessage.GetSize().y;
                SetSenderName(promote.ToPlayerId, promote.ToPlayerName);
                break;

            case MessageType.GuildLeave:
                var left = l.Get(eLocalizationId.MSG_GEN_NOTIFY_EVENT_LEFT);
                textMessage.SetSkinColor(UITextMeshShadow.SkinColor.GuildChatRed);
                textMessage.SetText(left, width, dictTextMsg);
                offY += textMessage.GetSize().y;
                break;

            case MessageType.GuildJoin:
                var joined = l.Get(eLocalizationId.MSG_GEN_NOTIFY_EVENT_JOINED);
                textMessage.SetSkinColor(UITextMeshShadow.SkinColor.GuildChatGreen);
                textMessage.SetText(joined, width, dictTextMsg);
                offY += textMessage.GetSize().y;
                break;

            case MessageType.GuildMessage:
                var mes = JsonReader.Deserialize<ChannelMessage.GuildMessageData>(data.Data);
                if (mes == null)
                { return; }
                textTitle.SetActive(true);
                textTitle.SetText(UIGuild_Info.RoleToText(mes.GuildRole));

                textMessage.SetSkinColor(UITextMeshShadow.SkinColor.White);
                textMessage.SetText(mes.Message, width, dictTextMsg);
                offY += textMessage.GetSize().y;
                break;

            case MessageType.PublicMessage:
                var msg = JsonReader.Deserialize<ChannelMessage.PublicMessageData>(data.Data);
                if (msg == null)
                { return; }

                textMessage.SetSkinColor(UITextMeshShadow.SkinColor.White);
                textMessage.SetText(msg.Message, width, dictTextMsg);
                // The guild line's height is added alongside the message height, because
                // SetGuildInfo pushes textMessage down by that amount.
                offY += SetGuildInfo(msg);
                offY += textMessage.GetSize().y;
                break;

            case MessageType.RequestTroops:
                var request = JsonReader.Deserialize<ChannelMessage.RequestTroopsData>(data.Data);
                if (request == null)
                { return; }
                textTitle.SetActive(true);
                textTitle.SetText(UIGuild_Info.RoleToText(request.GuildRole));
                var nstr = request.Message;
                if (string.IsNullOrEmpty(nstr))
                { nstr = l.Get(eLocalizationId.MSG_GEN_STREAM_DONATE_TEXT); }
                textMessage.SetSkinColor(UITextMeshShadow.SkinColor.White);
                textMessage.SetText(nstr, (int)GetSize().x, dictTextMsg);
                offY += textMessage.GetSize().y;
                troopsProgressBar.SetActive(true);
                // Same undo-then-move handling as the result lines, so the bar sits directly under
                // the message text.
                if (_troopsProgressBarOffY > 0)
                {
                    troopsProgressBar.Move(0, _troopsProgressBarOffY);
                    _troopsProgressBarOffY = 0;
                }
                troopsProgressBar.Move(0, -offY);
                _troopsProgressBarOffY = offY;
                // The bar is filled before its height is added to offY.
                SetFromTroopsData();
                offY += troopsProgressBar.GetSize().y;
                break;

            default:
                break;
        }

        SetExpandY(offY);
    }

    public void SetFromTroopsData()
    {
        textThanks.SetActive(false);
        btnSendTroops.SetActive(false);
        int current = troopsData.GetCurrentCap();
        // Fill percentage, truncated to an integer. For example, 15 of 20 gives 75.
        int ratio = (int)(((float)current / (float)troopsData.maxCap) * 100);
        troopsProgressBar.value = ratio;
        troopsProgressBar.text.SetText(current + "/" + troopsData.maxCap);

        bool active = true;

        var player = Player.Instance.UserState.Dto;
        // On the requester's own row only the bar is shown. For others, the donate button appears
        // unless the request is full or the local player has already made
        // DEF_GUILD_MAX_TROOP_DONATION_COUNT donations, in which case the thanks text shows
        // instead. For example, 20 of 20 shows thanks.
        if (player.Id != data.PlayerId)
        {
            if (current >= troopsData.maxCap)
            { active = false; }

            if (active)
            {
                int sendCount = troopsData.GetAllMySendCount();
                if (sendCount >= (int)GameDefinitions.DEF_GUILD_MAX_TROOP_DONATION_COUNT)
                { active = false; }
            }

            if (!active)
            {
                textThanks.SetActive(true);
                textThanks.SetText(eLocalizationId.MSG_GEN_GUILD_STREAM_THANKS);
            }

            if (active)
            {
                btnSendTroops.SetActive(true);
                btnSendTroops.SetText(eLocalizationId.MSG_GEN_STREAM_DONATE_BTN);
            }
        }
    }

    /// <summary>
    /// Tracks one troop request: base capacity figures plus a list of donation entries. Entries
    /// flagged isTempData can be removed one at a time with DeleteTempData.
    /// </summary>
    public class TroopsData
    {
        public class Node
        {
            public string playerId;
            public eEntityAssetId charId;
            public int cap;
            public bool isTempData;
        }

        public string requestPlayerId;
        public int maxCap;
        public int initCap;
        public int usedCap;
        public long ticks;

        private List<Node> ls = new List<Node>();

        public void DeleteTempData(eEntityAssetId charId)
        {
            // Removes only the first temp entry for this charId. If there is none, nothing
            // happens.
            int quantity = ls.FindIndex(e => e.isTempData && e.charId == charId);
            if (quantity < 0) { return; }
            ls.RemoveAt(quantity);
        }

        public void Add(string playerId, eEntityAssetId charId, int cap, bool isTempData)
        {
            var node = new Node();
            node.playerId = playerId;
            node.charId = charId;
            node.cap = cap;
            node.isTempData = isTempData;
            ls.Add(node);
        }

        public int GetAvaliableCap()
        {
            // Because GetCurrentCap never returns more than maxCap, this result is never negative.
            return maxCap - GetCurrentCap();
        }

        public int GetCurrentCap()
        {
            // Starts from initCap minus usedCap, adds every entry's cap, and clamps at maxCap. For
            // example, init 10, used 4 and entries of 3 and 5 give 14, and with maxCap 12 the
            // result is 12.
            int current = initCap - usedCap;
            foreach (Node node in ls)
            { current += node.cap; }
            return System.Math.Min(current, maxCap);
        }

        /// <summary>
        /// Sums cap over the local player's entries only, temp entries included.
        /// </summary>
        public int GetAllMySendCap()
        {
            int current = 0;
            var player = Player.Instance.UserState.Dto;
            string playerId = player.Id;
            foreach (Node node in ls)
            {
                if (node.playerId != playerId)
                { continue; }
                current += node.cap;
            }
            return current;
        }

        /// <summary>
        /// Counts the local player's entries rather than their cap. SetFromTroopsData compares this
        /// count with the donation limit.
        /// </summary>
        public int GetAllMySendCount()
        {
            int count = 0;
            var player = Player.Instance.UserState.Dto;
            string playerId = player.Id;
            foreach (Node node in ls)
            {
                if (node.playerId != playerId)
                { continue; }
                count += 1;
            }
            return count;
        }

        /// <summary>
        /// totalSend counts all of the local player's entries for charId, and tempSend counts the
        /// temp subset of those, so tempSend never exceeds totalSend.
        /// </summary>
        public void GetMySendCount(eEntityAssetId charId,
            out int totalSend, out int tempSend)
        {
            totalSend = 0;
            tempSend = 0;
            var player = Player.Instance.UserState.Dto;
            string playerId = player.Id;
            foreach (Node node in ls)
            {
                if (node.charId != charId) { continue; }
                if (node.playerId != playerId) { continue; }
                if (node.isTempData)
                { tempSend += 1; }
                totalSend += 1;
            }
        }
    }
}
