// Stand-in for the game's server: a plain in-memory program that answers the calls of ServiceClient.
// It is NOT the real server. This file: channel chat (country and guild), reports and the inbox.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo.Server
{
    internal static class ChatHandlers
    {
        // Rules of this stand-in: a player reported by this many different players cannot chat for BanDays;
        // a player may send at most ReportsPerDay reports a day; a poll returns at most PageSize messages.
        private const int ReportsToBan = 3, BanDays = 3, ReportsPerDay = 5, PageSize = 50;

        public static void Register(GameServer server)
        {
            server.On<GetChannelMessage>("getchannelmessage", true, GetChannel);
            server.On<SendChannelMessage>("sendchannelmessage", true, SendChannel);
            server.On<ReportBlackList>("reportblacklist", true, Report);
            server.On<RequestBlackListInfo>("requestblacklistinfo", true, (call, req) => new RequestBlackListInfoResponseDto
            {
                EndTicks = call.Player.ChatBanEndTicks,
                Days = call.Player.ChatBanEndTicks > Store.Now ? BanDays : 0
            });
            server.On<GetInboxMessage>("getinboxmessage", true, (call, req) => new GetInboxMessageResponseDto(true)
            {
                // Oldest first: the client inserts each on top and keeps the last one's Ticks.
                Messages = call.Player.Inbox.Where(m => m.Ticks > req.Ticks && (m.ExpiredTicks == 0 || m.ExpiredTicks > Store.Now)).ToList()
            });
            server.On<SendInboxMessage>("sendinboxmessage", true, SendInbox);
            server.On<DeleteInboxMessage>("DeleteInboxMessage", true, (call, req) => new DeleteInboxMessageResponseDto
            {
                IsOk = call.Player.Inbox.RemoveAll(m => m.Id == req.MsgId) > 0,
                MsgId = req.MsgId
            });
            server.On<ClaimResource>("ClaimResource", true, ClaimResource);
        }

        /// <summary>
        /// ChannelId "" is the country channel of Country (lower case, "sg" when none); any other id must be the
        /// caller's guild (null when it is not).
        /// </summary>
        private static string ChannelKey(Store.Player me, string channelId, string country)
        {
            if (string.IsNullOrEmpty(channelId))
            {
                return "country:" + (string.IsNullOrEmpty(country) ? "sg" : country.ToLowerInvariant());
            }
            return channelId == me.Summary.GuildId ? channelId : null;
        }

        /// <summary>
        /// A poll returns the messages after Ticks, a history request those before it, newest first.
        /// </summary>
        private static object GetChannel(GameServer.Call call, GetChannelMessage req)
        {
            var key = ChannelKey(call.Player, req.ChannelId, req.Country);
            if (key == null)
            {
                return new GetChannelMessageResponseDto(false) { ChannelId = req.ChannelId, Messages = new List<ChannelMessage>() };
            }
            var messages = call.Store.Channel(key)
                .Where(m => req.IsGetHistory ? m.Ticks < req.Ticks : m.Ticks > req.Ticks)
                .OrderByDescending(m => m.Ticks).Take(PageSize).ToList();
            return new GetChannelMessageResponseDto(true) { ChannelId = req.ChannelId ?? string.Empty, Messages = messages };
        }

        private static object SendChannel(GameServer.Call call, SendChannelMessage req)
        {
            var me = call.Player;
            var reply = new SendChannelMessageResponseDto();
            var key = ChannelKey(me, req.ChannelId, req.Country);
            if (me.ChatBanEndTicks > Store.Now)
            {
                reply.RespondCode = (int)SendChannelMessageResponseDto.Respond.r_blacklist;
            }
            else if (key != null && !string.IsNullOrWhiteSpace(req.Message))
            {
                var s = me.Summary;
                object data = string.IsNullOrEmpty(req.ChannelId)
                    ? (object)new ChannelMessage.PublicMessageData
                    {
                        GuildId = s.GuildId, GuildName = s.GuildName, GuildCrest = s.GuildCrest, GuildRole = s.GuildRole, Message = req.Message
                    }
                    : new ChannelMessage.GuildMessageData { GuildRole = s.GuildRole, Message = req.Message };
                call.Store.Post(key, req.ChannelId ?? string.Empty,
                    string.IsNullOrEmpty(req.ChannelId) ? Store.MsgPublic : Store.MsgGuild, me, data);
                reply.RespondCode = (int)SendChannelMessageResponseDto.Respond.r_ok;
            }
            return reply;
        }

        /// <summary>
        /// Reports a player once per reporter (r_reported after that), at most ReportsPerDay a day
        /// (r_tooManySent); ReportsToBan different reporters ban the player from chat for BanDays.
        /// </summary>
        private static object Report(GameServer.Call call, ReportBlackList req)
        {
            var me = call.Player;
            var target = call.Store.FindPlayer(req.PlayerId);
            var reply = new ReportBlackListResponseDto();
            long now = Store.Now;
            me.ReportsSent.RemoveAll(t => t < now - TimeSpan.TicksPerDay);
            if (target == null || target == me)
            {
                reply.RespondCode = (int)ReportBlackListResponseDto.Respond.r_fail;
            }
            else if (target.ReportedBy.Contains(me.Dto.Id))
            {
                reply.RespondCode = (int)ReportBlackListResponseDto.Respond.r_reported;
            }
            else if (me.ReportsSent.Count >= ReportsPerDay)
            {
                reply.RespondCode = (int)ReportBlackListResponseDto.Respond.r_tooManySent;
            }
            else
            {
                me.ReportsSent.Add(now);
                target.ReportedBy.Add(me.Dto.Id);
                if (target.ReportedBy.Count >= ReportsToBan)
                {
                    target.ChatBanEndTicks = now + TimeSpan.TicksPerDay * BanDays;
                    target.ReportedBy.Clear();
                }
                reply.RespondCode = (int)ReportBlackListResponseDto.Respond.r_ok;
            }
            return reply;
        }

        private static object SendInbox(GameServer.Call call, SendInboxMessage req)
        {
            var target = call.Store.FindPlayer(req.PlayerId);
            if (target == null)
            {
                return new SendInboxMessageResponseDto(false);
            }
            call.Store.Send(target, Store.MsgInbox, call.Player, new InboxMessage.NormalMessage { Subject = req.Subject, Message = req.Message });
            return new SendInboxMessageResponseDto(true);
        }

        /// <summary>
        /// Takes the resources of a resource message of the caller's inbox into the stored inventory and removes
        /// the message.
        /// </summary>
        private static object ClaimResource(GameServer.Call call, ClaimResource req)
        {
            var me = call.Player;
            var message = me.Inbox.FirstOrDefault(m => m.Id == req.MsgId &&
                                                       (m.Type == Store.MsgResource || m.Type == Store.MsgResourceMultiLang));
            if (message == null)
            {
                return new ClaimResourceResponseDto(false) { MsgId = req.MsgId };
            }
            var resource = JsonConvert.DeserializeObject<InboxMessage.ResourceData>(message.Data);
            var inventory = me.Dto.Inventory;
            inventory.GoldDust += resource.GoldDust;
            inventory.Essence += resource.Essence;
            inventory.RainbowEssence += resource.RainbowEssence;
            inventory.Crystal += resource.Crystal;
            me.Inbox.Remove(message);
            return new ClaimResourceResponseDto(true) { MsgId = req.MsgId };
        }
    }
}
