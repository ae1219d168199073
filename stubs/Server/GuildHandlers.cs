// Stand-in for the game's server: a plain in-memory program that answers the calls of ServiceClient.
// It is NOT the real server. This file: guilds, their members, requests, invitations and troop donations.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo.Server
{
    using Math = System.Math; // not the game's TelreVo.Math

    internal static class GuildHandlers
    {
        // The guild rules of the game's GameDefinitions.
        private static readonly int MaxMembers = (int)GameDefinitions.DEF_GUILD_MAX_SIZE;
        private static readonly int MaxDonationsPerRequest = (int)GameDefinitions.DEF_GUILD_MAX_TROOP_DONATION_COUNT; // per donor
        private static readonly int CreateCost = (int)GameDefinitions.DEF_GUILD_CREATE_COST; // in gold dust
        private static readonly long RequestCooldown = TimeSpan.FromSeconds(GameDefinitions.DEF_GUILD_GUILD_TROOP_REQUEST_COOLDOWN).Ticks;

        // Character names by eEntityAssetId value 100..116 (the troop index), as the client names them.
        private static readonly string[] Characters =
        {
            "CBS_CHAR_T1_GLADIATOR", "CBS_CHAR_T1_LADY_RANGER", "CBS_CHAR_T1_THIEF", "CBS_CHAR_T2_TANKER",
            "CBS_CHAR_T2_VANDAL", "CBS_CHAR_T2_SKY_BOMBER", "CBS_CHAR_T2_SORCERER", "CBS_CHAR_T3_BLOOD_WITCH",
            "CBS_CHAR_T3_DRAKE", "CBS_CHAR_T3_CHAMPION", "CBS_CHAR_NPC_FAIRY", "CBS_CHAR_NPC_PIG",
            "CBS_CHAR_NPC_ENEMY_LIZARDMAN", "CBS_CHAR_NPC_ENEMY_ALLIGATOR_KING", "CBS_CHAR_HERO_SINGA_KING",
            "CBS_CHAR_HERO_MAMAKI_KING", "CBS_CHAR_HERO_RANGER_QUEEN"
        };
        private const int FirstCharacter = 100;

        public static void Register(GameServer server)
        {
            server.On<GuildCreate>("GuildCreate", true, Create);
            server.On<GuildJoin>("GuildJoin", true, Join);
            server.On<GuildJoinByRequest>("GuildJoinByRequest", true, JoinByRequest);
            server.On<GuildJoinByRequestReply>("GuildJoinByRequestReply", true, JoinByRequestReply);
            server.On<GuildLeave>("GuildLeave", true, Leave);
            server.On<GuildList>("GuildList", true, List);
            server.On<GuildSearch>("GuildSearch", true, Search);
            server.On<GuildGetInfo>("GuildGetInfo", true, (call, req) =>
            {
                var guild = call.Store.FindGuild(req.GuildId);
                return new GuildGetInfoResponseDto { data = guild == null ? null : Store.Summary(guild) };
            });
            server.On<GuildModify>("GuildModify", true, Modify);
            server.On<GuildPromote>("GuildPromote", true, Promote);
            server.On<GuildInvite>("GuildInvite", true, Invite);
            server.On<GuildInviteAccept>("GuildInviteAccept", true, InviteAccept);
            server.On<GuildInviteReject>("GuildInviteReject", true, InviteReject);
            server.On<GuildRequestTroops>("GuildRequestTroops", true, RequestTroops);
            server.On<GuildSendTroops>("GuildSendTroops", true, SendTroops);
            server.On<GuildRefershTroops>("GuildRefershTroops", true, RefreshTroops);
            server.On<GuildResetRequestTroopsTimer>("GuildResetRequestTroopsTimer", true, ResetRequestTimer);
            server.On<GuildGetMyTroopsInfo>("GuildGetMyTroopsInfo", true, MyTroops);
            server.On<GetPlayerGuildId>("GetPlayerGuildId", true, (call, req) =>
            {
                var player = call.Store.FindPlayer(req.PlayerId);
                var s = player == null ? new PlayerSummaryDto() : player.Summary;
                return new GetPlayerGuildIdResponseDto
                {
                    PlayerId = req.PlayerId, GuildId = s.GuildId, GuildName = s.GuildName, GuildRole = s.GuildRole, GuildCrest = s.GuildCrest
                };
            });
        }

        private static bool InGuild(Store.Player player)
        {
            return !string.IsNullOrEmpty(player.Summary.GuildId);
        }

        private static bool Full(GuildDto guild)
        {
            return guild.PlayerList.Count >= MaxMembers;
        }

        private static bool Officer(Store.Player player)
        {
            return player.Summary.GuildRole == Store.RoleLeader || player.Summary.GuildRole == Store.RoleElder;
        }

        /// <summary>
        /// Seniority: leader, elder, member, none.
        /// </summary>
        private static int Rank(int role)
        {
            return role == Store.RoleLeader ? 3 : role == Store.RoleElder ? 2 : role == Store.RoleMember ? 1 : 0;
        }

        /// <summary>
        /// Puts the player into the guild as a member and tells the guild channel.
        /// </summary>
        private static void Enter(Store store, GuildDto guild, Store.Player player)
        {
            store.AddMember(guild, player, Store.RoleMember);
            store.Post(guild.Info.Id, guild.Info.Id, Store.MsgGuildJoin, player,
                new ChannelMessage.GuildMessageData { GuildRole = Store.RoleMember, Message = string.Empty });
        }

        /// <summary>
        /// A player not in a guild founds one under a name no guild has (compared without case) and leads it,
        /// paying CreateCost gold dust (the client has taken it from its own inventory already).
        /// </summary>
        private static object Create(GameServer.Call call, GuildCreate req)
        {
            var store = call.Store;
            var inventory = call.Player.Dto.Inventory;
            if (InGuild(call.Player) || string.IsNullOrWhiteSpace(req.Name) || inventory.GoldDust < CreateCost ||
                store.Guilds.Values.Any(g => string.Equals(g.Info.Name, req.Name, StringComparison.OrdinalIgnoreCase)))
            {
                return new GuildCreateResponseDto(false);
            }
            var guild = store.CreateGuild(new GuildInfo
            {
                Name = req.Name, Crest = req.Crest, Description = req.Description, GuildType = req.GuildType,
                MinPointToJoin = req.MinPointToJoin, Langauge = req.Langauge
            });
            inventory.GoldDust -= CreateCost;
            store.AddMember(guild, call.Player, Store.RoleLeader);
            var reply = new GuildCreateResponseDto(true);
            reply.SetGuildInfo(guild.Info);
            return reply;
        }

        /// <summary>
        /// Joining an open guild: r_full when it has MaxMembers; r_fail when the guild is unknown or not open,
        /// the caller is in a guild or rated below its minimum.
        /// </summary>
        private static object Join(GameServer.Call call, GuildJoin req)
        {
            var guild = call.Store.FindGuild(req.GuildId);
            var reply = new GuildJoinResponseDto();
            if (guild == null || guild.Info.GuildType != Store.GuildOpen || InGuild(call.Player) ||
                call.Player.Summary.Rating < guild.Info.MinPointToJoin)
            {
                reply.RespondCode = (int)GuildJoinResponseDto.Respond.r_fail;
            }
            else if (Full(guild))
            {
                reply.RespondCode = (int)GuildJoinResponseDto.Respond.r_full;
            }
            else
            {
                Enter(call.Store, guild, call.Player);
                reply.RespondCode = (int)GuildJoinResponseDto.Respond.r_ok;
                reply.SetGuildInfo(guild.Info);
            }
            return reply;
        }

        /// <summary>
        /// The caller's join request to <paramref name="guild"/> still waiting for a reply, or null.
        /// </summary>
        private static ChannelMessage PendingRequest(Store store, GuildDto guild, Store.Player player)
        {
            var channel = store.Channel(guild.Info.Id);
            return channel.FirstOrDefault(m => m.Type == Store.MsgGuildJoinRequest && m.PlayerId == player.Dto.Id &&
                                               Reply(channel, m.Id) == null);
        }

        private static ChannelMessage Reply(List<ChannelMessage> channel, long requestId)
        {
            return channel.FirstOrDefault(m => m.Type == Store.MsgGuildJoinRequestReply &&
                JsonConvert.DeserializeObject<ChannelMessage.GuildJoinRequestReplyData>(m.Data).ChannelMsgId == requestId);
        }

        /// <summary>
        /// Asks to join a request-only guild: a join request message in its channel for its leader or elders.
        /// </summary>
        private static object JoinByRequest(GameServer.Call call, GuildJoinByRequest req)
        {
            var store = call.Store;
            var guild = store.FindGuild(req.GuildId);
            var reply = new GuildJoinByRequestResponseDto();
            if (guild == null || guild.Info.GuildType != Store.GuildByRequest || call.Player.Summary.Rating < guild.Info.MinPointToJoin)
            {
                reply.RespondCode = (int)GuildJoinByRequestResponseDto.Respond.r_fail;
            }
            else if (InGuild(call.Player))
            {
                reply.RespondCode = (int)GuildJoinByRequestResponseDto.Respond.r_already_in_guild;
            }
            else if (Full(guild))
            {
                reply.RespondCode = (int)GuildJoinByRequestResponseDto.Respond.r_full;
            }
            else if (PendingRequest(store, guild, call.Player) != null)
            {
                reply.RespondCode = (int)GuildJoinByRequestResponseDto.Respond.r_already_request;
            }
            else
            {
                store.Post(guild.Info.Id, guild.Info.Id, Store.MsgGuildJoinRequest, call.Player,
                    new ChannelMessage.GuildJoinRequestData { Message = req.Message });
                reply.RespondCode = (int)GuildJoinByRequestResponseDto.Respond.r_ok;
            }
            return reply;
        }

        /// <summary>
        /// A leader or elder answers a join request of their guild's channel, once; on accept the requester
        /// joins (unless in another guild by now, or the guild is full). The requester learns it by inbox.
        /// </summary>
        private static object JoinByRequestReply(GameServer.Call call, GuildJoinByRequestReply req)
        {
            var store = call.Store;
            var guild = store.GuildOf(call.Player);
            var reply = new GuildJoinByRequestReplyResponseDto();
            var request = guild == null ? null : store.FindChannelMessage(guild.Info.Id, req.ChannelMsgId);
            var requester = request == null ? null : store.FindPlayer(request.PlayerId);
            if (!Officer(call.Player) || request == null || request.Type != Store.MsgGuildJoinRequest || requester == null)
            {
                reply.RespondCode = (int)GuildJoinByRequestReplyResponseDto.Respond.r_fail;
            }
            else if (Reply(store.Channel(guild.Info.Id), request.Id) != null)
            {
                reply.RespondCode = (int)GuildJoinByRequestReplyResponseDto.Respond.r_already_reply;
            }
            else if (req.IsAccept && InGuild(requester))
            {
                reply.RespondCode = (int)GuildJoinByRequestReplyResponseDto.Respond.r_already_in_other_guild;
            }
            else if (req.IsAccept && Full(guild))
            {
                reply.RespondCode = (int)GuildJoinByRequestReplyResponseDto.Respond.r_full;
            }
            else
            {
                store.Post(guild.Info.Id, guild.Info.Id, Store.MsgGuildJoinRequestReply, call.Player,
                    new ChannelMessage.GuildJoinRequestReplyData { ChannelMsgId = request.Id, IsAccept = req.IsAccept });
                var answer = new InboxMessage.GuildJoinRequestReplyData { IsAccept = req.IsAccept };
                answer.SetGuildInfo(guild.Info);
                store.Send(requester, Store.MsgGuildJoinRequestReply, call.Player, answer);
                if (req.IsAccept)
                {
                    Enter(store, guild, requester);
                }
                reply.RespondCode = (int)GuildJoinByRequestReplyResponseDto.Respond.r_ok;
            }
            return reply;
        }

        /// <summary>
        /// Leaves the caller's guild. A leaving leader hands over to the first elder, else the first member; the
        /// last one out closes the guild.
        /// </summary>
        private static object Leave(GameServer.Call call, GuildLeave req)
        {
            var store = call.Store;
            var guild = store.GuildOf(call.Player);
            if (guild == null || (!string.IsNullOrEmpty(req.GuildId) && req.GuildId != guild.Info.Id))
            {
                return new GuildLeaveResponseDto(false);
            }
            var me = call.Player;
            bool wasLeader = me.Summary.GuildRole == Store.RoleLeader;
            guild.PlayerList.RemoveAll(m => m.Id == me.Dto.Id);
            store.SetGuild(me, null, Store.RoleNone);
            if (guild.PlayerList.Count == 0)
            {
                store.Guilds.Remove(guild.Info.Id);
                store.Channels.Remove(guild.Info.Id);
                return new GuildLeaveResponseDto(true);
            }
            store.Post(guild.Info.Id, guild.Info.Id, Store.MsgGuildLeave, me,
                new ChannelMessage.GuildMessageData { GuildRole = Store.RoleNone, Message = string.Empty });
            if (wasLeader)
            {
                var heir = guild.PlayerList.FirstOrDefault(m => m.Role == Store.RoleElder) ?? guild.PlayerList[0];
                SetRole(store, guild, me, store.FindPlayer(heir.Id), Store.RoleLeader);
            }
            return new GuildLeaveResponseDto(true);
        }

        /// <summary>
        /// Suggested guilds: not closed, not full, open to the caller's rating, most members first (20).
        /// </summary>
        private static object List(GameServer.Call call, GuildList req)
        {
            var guilds = call.Store.Guilds.Values
                .Where(g => g.Info.GuildType != Store.GuildClosed && !Full(g) && g.Info.MinPointToJoin <= call.Player.Summary.Rating &&
                            g.Info.Id != call.Player.Summary.GuildId)
                .OrderByDescending(g => g.PlayerList.Count).Take(20);
            return new GuildListResponseDto { GuildList = guilds.Select(Store.Summary).ToList() };
        }

        /// <summary>
        /// Guilds whose name holds the keyword (without case; none = any) and that match the options (50).
        /// </summary>
        private static object Search(GameServer.Call call, GuildSearch req)
        {
            var guilds = call.Store.Guilds.Values
                .Where(g => (string.IsNullOrEmpty(req.Keyword) || g.Info.Name.IndexOf(req.Keyword, StringComparison.OrdinalIgnoreCase) >= 0) &&
                            g.Info.IsMatchOption(req))
                .Take(50);
            return new GuildSearchResponseDto { GuildList = guilds.Select(Store.Summary).ToList() };
        }

        /// <summary>
        /// Only the leader edits the guild; a new crest is told to the channel and the members' summaries.
        /// </summary>
        private static object Modify(GameServer.Call call, GuildModify req)
        {
            var store = call.Store;
            var guild = store.GuildOf(call.Player);
            if (guild == null || guild.Info.Id != req.GuildId || call.Player.Summary.GuildRole != Store.RoleLeader)
            {
                return new GuildModifyResponseDto(false);
            }
            var info = guild.Info;
            bool newCrest = info.Crest != req.Crest;
            info.Crest = req.Crest;
            info.Description = req.Description;
            info.GuildType = req.GuildType;
            info.MinPointToJoin = req.MinPointToJoin;
            info.Langauge = req.Langauge;
            if (newCrest)
            {
                foreach (var member in guild.PlayerList.Select(m => store.FindPlayer(m.Id)))
                {
                    member.Summary.GuildCrest = info.Crest;
                }
                store.Post(info.Id, info.Id, Store.MsgGuildCrestUpdate, call.Player, new ChannelMessage.GuildCrestUpdate { Crest = info.Crest });
            }
            return new GuildModifyResponseDto(true) { Crest = info.Crest };
        }

        /// <summary>
        /// Role changes within the caller's guild: the leader may give another member any role (0 removes
        /// them; handing over leadership makes the old leader an elder); an elder may make a member an elder
        /// or remove them (the controls the client offers an elder).
        /// </summary>
        private static object Promote(GameServer.Call call, GuildPromote req)
        {
            var store = call.Store;
            var me = call.Player;
            var guild = store.GuildOf(me);
            var target = store.FindPlayer(req.PlayerId);
            if (guild == null || target == null || target == me || target.Summary.GuildId != guild.Info.Id ||
                Rank(req.GuildRoleId) == 0 && req.GuildRoleId != Store.RoleNone)
            {
                return new GuildPromoteResponseDto(false);
            }
            bool leader = me.Summary.GuildRole == Store.RoleLeader;
            bool elderOnMember = me.Summary.GuildRole == Store.RoleElder && target.Summary.GuildRole == Store.RoleMember &&
                                 (req.GuildRoleId == Store.RoleNone || req.GuildRoleId == Store.RoleElder);
            if (!leader && !elderOnMember)
            {
                return new GuildPromoteResponseDto(false);
            }
            SetRole(store, guild, me, target, req.GuildRoleId);
            if (req.GuildRoleId == Store.RoleLeader)
            {
                SetRole(store, guild, me, me, Store.RoleElder);
            }
            return new GuildPromoteResponseDto(true);
        }

        /// <summary>
        /// Gives the member a role (RoleNone removes them) and tells the channel: a promotion or a demotion.
        /// </summary>
        private static void SetRole(Store store, GuildDto guild, Store.Player by, Store.Player target, int role)
        {
            var member = guild.PlayerList.First(m => m.Id == target.Dto.Id);
            int type = Rank(role) > Rank(member.Role) ? Store.MsgGuildPromote : Store.MsgGuildDemote;
            if (role == Store.RoleNone)
            {
                guild.PlayerList.Remove(member);
                store.SetGuild(target, null, Store.RoleNone);
                store.Send(target, Store.MsgGuildLeave, by, new InboxMessage.GuildLeaveData { GuildName = guild.Info.Name });
            }
            else
            {
                member.Role = role;
                target.Summary.GuildRole = role;
            }
            store.Post(guild.Info.Id, guild.Info.Id, type, by,
                new ChannelMessage.GuildPromoteData { ToPlayerName = target.Summary.Name, ToPlayerId = target.Dto.Id, ToRoleId = role });
        }

        /// <summary>
        /// A leader or elder invites a player who is in no guild and holds no invitation of this guild yet.
        /// </summary>
        private static object Invite(GameServer.Call call, GuildInvite req)
        {
            var store = call.Store;
            var guild = store.GuildOf(call.Player);
            var target = store.FindPlayer(req.PlayerId);
            var reply = new GuildInviteResponseDto();
            if (guild == null || !Officer(call.Player) || target == null || target == call.Player || Full(guild))
            {
                reply.RespondCode = (int)GuildInviteResponseDto.Respond.r_fail;
            }
            else if (InGuild(target))
            {
                reply.RespondCode = (int)GuildInviteResponseDto.Respond.r_already_in_guild;
            }
            else if (target.Inbox.Any(m => m.Type == Store.MsgGuildInvite && InviteOf(m).GuildId == guild.Info.Id))
            {
                reply.RespondCode = (int)GuildInviteResponseDto.Respond.r_already_invite;
            }
            else
            {
                store.Send(target, Store.MsgGuildInvite, call.Player,
                    new InboxMessage.GuildInviteData { GuildName = guild.Info.Name, GuildId = guild.Info.Id });
                store.Post(guild.Info.Id, guild.Info.Id, Store.MsgGuildInvite, call.Player, new ChannelMessage.GuildInviteData
                {
                    GuildRole = call.Player.Summary.GuildRole, InvitedPlayerName = target.Summary.Name, InvitedPlayerId = target.Dto.Id
                });
                reply.RespondCode = (int)GuildInviteResponseDto.Respond.r_ok;
            }
            return reply;
        }

        private static InboxMessage.GuildInviteData InviteOf(InboxMessage message)
        {
            return JsonConvert.DeserializeObject<InboxMessage.GuildInviteData>(message.Data);
        }

        private static object InviteAccept(GameServer.Call call, GuildInviteAccept req)
        {
            var store = call.Store;
            var me = call.Player;
            var reply = new GuildInviteAcceptResponseDto();
            var invite = me.Inbox.FirstOrDefault(m => m.Id == req.InboxMsgId && m.Type == Store.MsgGuildInvite);
            var guild = invite == null ? null : store.FindGuild(InviteOf(invite).GuildId);
            if (guild == null)
            {
                reply.RespondCode = (int)GuildInviteAcceptResponseDto.Respond.r_fail;
            }
            else if (InGuild(me))
            {
                reply.RespondCode = (int)GuildInviteAcceptResponseDto.Respond.r_already_have_guild;
            }
            else if (Full(guild))
            {
                reply.RespondCode = (int)GuildInviteAcceptResponseDto.Respond.r_full;
            }
            else
            {
                me.Inbox.Remove(invite);
                store.Post(guild.Info.Id, guild.Info.Id, Store.MsgGuildInviteReply, me,
                    new ChannelMessage.GuildInviteReplyData { InvitedPlayerId = me.Dto.Id, IsAccept = true });
                Enter(store, guild, me);
                reply.RespondCode = (int)GuildInviteAcceptResponseDto.Respond.r_ok;
                reply.SetGuildInfo(guild.Info);
            }
            return reply;
        }

        private static object InviteReject(GameServer.Call call, GuildInviteReject req)
        {
            var store = call.Store;
            var invite = call.Player.Inbox.FirstOrDefault(m => m.Id == req.InboxMsgId && m.Type == Store.MsgGuildInvite);
            if (invite == null)
            {
                return new GuildInviteRejectResponseDto { IsOk = false };
            }
            call.Player.Inbox.Remove(invite);
            var guild = store.FindGuild(InviteOf(invite).GuildId);
            if (guild != null)
            {
                store.Post(guild.Info.Id, guild.Info.Id, Store.MsgGuildInviteReply, call.Player,
                    new ChannelMessage.GuildInviteReplyData { InvitedPlayerId = call.Player.Dto.Id, IsAccept = false });
            }
            return new GuildInviteRejectResponseDto { IsOk = true };
        }

        /// <summary>
        /// A troop request in the guild channel, at most once per cooldown: the room of the requester's guild fort
        /// and the room its guild troops take, by the tables.
        /// </summary>
        private static object RequestTroops(GameServer.Call call, GuildRequestTroops req)
        {
            var me = call.Player;
            var inventory = me.Dto.Inventory;
            long now = Store.Now;
            if (!InGuild(me) || now - inventory.GuildLastRequestToopsTicks < RequestCooldown)
            {
                return new GuildRequestTroopsResponseDto(false);
            }
            inventory.GuildLastRequestToopsTicks = now;
            call.Store.Post(me.Summary.GuildId, me.Summary.GuildId, Store.MsgRequestTroops, me, new ChannelMessage.RequestTroopsData
            {
                GuildRole = me.Summary.GuildRole,
                MaxCap = InventoryHelper.GuildTroopsCapacityMax(inventory, Rules.Data.BuildingFunctionData, WorldDtoHelper.GuildLevel(me.Dto.World)),
                CurrCap = InventoryHelper.GuildTroopsCapacityCount(inventory, Rules.Data.CharacterData),
                Message = req.Message
            });
            return new GuildRequestTroopsResponseDto(true) { Ticks = now };
        }

        /// <summary>
        /// Donates one troop to a guild mate's request: each donor at most MaxDonationsPerRequest times, while the
        /// troop's capacity still fits the room the request has left. The troop reaches the requester by inbox; the
        /// donated and received counts grow by its capacity.
        /// </summary>
        private static object SendTroops(GameServer.Call call, GuildSendTroops req)
        {
            var store = call.Store;
            var me = call.Player;
            var reply = new GuildSendTroopsResponseDto(false) { ChannelMsgId = req.ChannelMsgId, CharId = req.CharId };
            int index = req.CharId - FirstCharacter;
            var request = InGuild(me) ? store.FindChannelMessage(me.Summary.GuildId, req.ChannelMsgId) : null;
            var requester = request == null ? null : store.FindPlayer(request.PlayerId);
            if (request == null || request.Type != Store.MsgRequestTroops || requester == null || requester == me ||
                requester.Summary.GuildId != me.Summary.GuildId || index < 0 || index >= Characters.Length)
            {
                return reply;
            }
            var donations = store.Channel(me.Summary.GuildId)
                .Where(m => m.Type == Store.MsgSendTroops &&
                            JsonConvert.DeserializeObject<ChannelMessage.SendTroopsData>(m.Data).RequestMsgId == request.Id)
                .ToList();
            var requested = JsonConvert.DeserializeObject<ChannelMessage.RequestTroopsData>(request.Data);
            int capacity = Rules.Data.CharacterData.GetProperties(Characters[index]).storeCapacity;
            if (donations.Count(m => m.PlayerId == me.Dto.Id) >= MaxDonationsPerRequest ||
                requested.CurrCap + donations.Sum(m => JsonConvert.DeserializeObject<ChannelMessage.SendTroopsData>(m.Data).StorageCapacity) + capacity > requested.MaxCap)
            {
                return reply;
            }

            var troops = me.Dto.Inventory.Troops;
            troops[index] = Math.Max(0, troops[index] - 1);
            store.Post(me.Summary.GuildId, me.Summary.GuildId, Store.MsgSendTroops, me,
                new ChannelMessage.SendTroopsData { RequestMsgId = request.Id, CharId = Characters[index], StorageCapacity = capacity });
            store.Send(requester, Store.MsgSendTroops, me, new InboxMessage.SendTroopsData
            {
                CharId = Characters[index], CharLLevel = me.Dto.Inventory.ResearchState.TroopsLevel[index]
            });
            me.Summary.TroopsDonated += capacity;
            requester.Summary.TroopsReceived += capacity;
            var guild = store.GuildOf(me);
            guild.PlayerList.First(m => m.Id == me.Dto.Id).SendCount++;
            guild.PlayerList.First(m => m.Id == requester.Dto.Id).RevCount++;
            reply.IsOk = true;
            return reply;
        }

        /// <summary>
        /// The client confirms the donated troops it took from its inbox: they join the stored guild troops and
        /// leave the inbox.
        /// </summary>
        private static object RefreshTroops(GameServer.Call call, GuildRefershTroops req)
        {
            var me = call.Player;
            foreach (var id in req.msgIds ?? new List<long>())
            {
                var message = me.Inbox.FirstOrDefault(m => m.Id == id && m.Type == Store.MsgSendTroops);
                if (message == null)
                {
                    continue;
                }
                var troop = JsonConvert.DeserializeObject<InboxMessage.SendTroopsData>(message.Data);
                me.Dto.Inventory.GuildTroops.Add(new InventoryDto.GuildTroop { CharId = troop.CharId, Level = troop.CharLLevel });
                me.Inbox.Remove(message);
            }
            return new GuildRefershTroopsResponseDto(true);
        }

        private static object ResetRequestTimer(GameServer.Call call, GuildResetRequestTroopsTimer req)
        {
            var inventory = call.Player.Dto.Inventory;
            if (req.Crystal < 0 || inventory.Crystal < req.Crystal)
            {
                return new GuildResetRequestTroopsTimerResponseDto();
            }
            inventory.Crystal -= req.Crystal;
            inventory.GuildLastRequestToopsTicks = 0;
            return new GuildResetRequestTroopsTimerResponseDto { IsOk = true };
        }

        /// <summary>
        /// The caller's guild troops counted per character, indexed like Inventory.Troops.
        /// </summary>
        private static object MyTroops(GameServer.Call call, GuildGetMyTroopsInfo req)
        {
            var troops = new int[Characters.Length];
            foreach (var troop in call.Player.Dto.Inventory.GuildTroops)
            {
                int index = Array.IndexOf(Characters, troop.CharId);
                if (index >= 0)
                {
                    troops[index]++;
                }
            }
            return new GuildGetMyTroopsInfoResponseDto { Troops = troops };
        }
    }
}
