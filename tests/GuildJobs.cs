/*
 * Drives guild, chat, inbox and report requests for the engine's player and for extra accounts,
 * then checks each result twice: first by the response code or IsOk, then by a second read such as
 * GuildGetInfo, GetPlayerGuildId, GetPlayer, a channel or an inbox. Every test first builds its
 * world with Harness.HomeWorld, except the profanity test, which uses Harness.Boot. The static
 * helpers each wrap one request through Account.Call, and larger ones compose them: Found runs
 * Afford then Create, and TroopRequest chains Found, Join, Fort, RequestTroops and Channel. State
 * is shared through the Player, Connection, World and GameData singletons and through
 * Harness.Server.Store, which Fort edits under a lock. Where a UI handler sends the request,
 * Harness.RunUntil waits for the reply to reach local state before asserting; Hud must come after
 * HomeWorld and before Poll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JsonFx.Json;
using TelreVo;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;
using Xunit;

/// <summary>
/// Guilds, chat and inbox. Every request is sent by the UI handler (on the scene parts
/// Scene.Home makes) or built as it builds it, and goes through the game's ServiceClient
/// (Connection.Instance.Server for the player the engine runs, an Account of its own for the others) to the
/// server stand-in.
/// </summary>
public class GuildJobs
{
    /// <summary>
    /// Read from Player.Instance on every access rather than stored, so it reflects whatever state
    /// HomeWorld or Sync last loaded.
    /// </summary>
    static string MyId { get { return Player.Instance.UserState.Dto.Id; } }

    /// <summary>
    /// The engine player's own client: requests sent through it act as that player, while other
    /// accounts use their Account.Client.
    /// </summary>
    static ServiceClient Server { get { return Connection.Instance.Server; } }

    /// <summary>
    /// Hands the send action to Account.Call and returns the typed response it yields, so each
    /// helper and test reads the answer on the very next line.
    /// </summary>
    static T Call<T>(Action<TelreVo.Ninja.Net.ResponseCallback> send) where T : class
    {
        return Account.Call<T>(send);
    }

    /// <summary>
    /// The gold the account lacks for DEF_GUILD_CREATE_COST, bought with crystals as UIPurchaser sends it.
    /// </summary>
    static void Afford(Account leader)
    {
        // The gold is read from the account's stored inventory through GetPlayer, so the shortfall
        // is based on what the server holds for that account.
        int gold = Call<GetPlayerResponseDto>(done => leader.Client.GetPlayer(null, done)).Inventory.GoldDust;
        // Example: a cost of 1000 with 300 gold gives a shortfall of 700, which becomes both
        // ToAmount and the input to the crystal price.
        int shortfall = (int)GameDefinitions.DEF_GUILD_CREATE_COST - gold;
        // Crystal is priced by CrystalHelper.CalculateResourceCost for exactly the shortfall, so
        // the command's crystal and gold amounts describe the same trade.
        var exchange = new ConvertCrystalToResourceCommandDto
        {
            Crystal = CrystalHelper.CalculateResourceCost(eItemTypeId.ITY_GOLD_DUST, shortfall),
            ToItemTypeId = (int)eItemTypeId.ITY_GOLD_DUST,
            ToAmount = shortfall
        };
        // The exchange is sent as a one-command batch and its answer is discarded. Its outcome is
        // only seen through the GuildCreate that Found sends next.
        Call<CommandResponseDto>(done => leader.Client.SendCommands(1, new List<CommandDto> { exchange }, done));
    }

    /// <summary>GuildCreate as UIGuild_Create.OnCreateChecked builds it.</summary>
    static GuildCreateResponseDto Create(Account leader, GuildType type, string name = null)
    {
        // Without a name, a unique one is built from "Guild " and the first 8 hex digits of a new
        // GUID, so guilds created by different tests never share a name under the taken-name
        // check.
        var request = new GuildCreate
        {
            Name = name ?? "Guild " + Guid.NewGuid().ToString("N").Substring(0, 8),
            Crest = 4,
            Description = string.Empty,
            GuildType = (int)type,
            MinPointToJoin = 0,
            Langauge = 0
        };
        // The response is returned unchecked, so refusal tests can assert IsOk false themselves.
        return Call<GuildCreateResponseDto>(done => leader.Client.GuildCreate(request, done));
    }

    /// <summary>
    /// Pays first, then creates, and asserts success, so callers can rely on a usable guild id.
    /// Tests that expect a refusal call Create directly instead.
    /// </summary>
    static GuildCreateResponseDto Found(Account leader, GuildType type, string name = null)
    {
        Afford(leader);
        GuildCreateResponseDto created = Create(leader, type, name);
        Assert.True(created.IsOk);
        return created;
    }

    /// <summary>
    /// Returns the raw code: 0 means the account became a member, and the refusal test expects 2
    /// for a closed guild.
    /// </summary>
    static int Join(Account account, string guildId)
    {
        return Call<GuildJoinResponseDto>(done => account.Client.GuildJoin(new GuildJoin { GuildId = guildId }, done)).RespondCode;
    }

    /// <summary>
    /// Asks, through the asker's client, for a player's guild id, role and crest. An empty GuildId
    /// means that player is in no guild, which the leave and kick tests check.
    /// </summary>
    static GetPlayerGuildIdResponseDto GuildOf(Account asker, string playerId)
    {
        return Call<GetPlayerGuildIdResponseDto>(done => asker.Client.GetPlayerGuildId(new GetPlayerGuildId { PlayerId = playerId }, done));
    }

    /// <summary>
    /// Ticks 0 reads the channel from its start. An empty channel id is the public channel, and a
    /// guild's channel id is the guild id.
    /// </summary>
    static List<ChannelMessage> Channel(Account reader, string channelId)
    {
        var request = new GetChannelMessage { ChannelId = channelId, Ticks = 0, Country = "sg" };
        var answer = Call<GetChannelMessageResponseDto>(done => reader.Client.GetChannelMessage(request, done, null));
        // A refused read returns null rather than an empty list; the chat test relies on this for
        // a reader outside the guild.
        return answer.IsOk ? answer.Messages : null;
    }

    static List<InboxMessage> Inbox(Account reader)
    {
        // Ticks 0 fetches the whole inbox. Unlike Channel, IsOk is not checked here.
        return Call<GetInboxMessageResponseDto>(done => reader.Client.GetInboxMessage(new GetInboxMessage { Ticks = 0 }, done, null)).Messages;
    }

    static int Promote(Account by, string playerId, GuildRoleType role)
    {
        var request = new GuildPromote { PlayerId = playerId, GuildRoleId = (int)role };
        // Returns 1 for accepted and 0 for refused, so tests can compare with Assert.Equal.
        // Passing GRT_NULL as the role is how the tests kick a member.
        return Call<GuildPromoteResponseDto>(done => by.Client.GuildPromote(request, done)).IsOk ? 1 : 0;
    }

    /// <summary>
    /// The player's guild fort repaired (level 1) in the stored world, as repairing it leaves it (the server stand-in
    /// acknowledges the building commands without replaying them).
    /// </summary>
    static void Fort(string playerId)
    {
        // Locking Harness.Server.Store keeps this edit from interleaving with any other code that
        // locks the same store.
        lock (Harness.Server.Store)
        {
            // The player must be stored and must own a guild fort in the stored world; otherwise
            // this line throws.
            WorldDtoHelper.Find(Harness.Server.Store.FindPlayer(playerId).Dto.World, eEntityAssetId.BBS_GUILD_FORT).Level = 1;
        }
    }

    /// <summary>
    /// A guild mate's troop request as the player's guild chat holds it: the requester founds an open guild, the player
    /// joins it, the requester's fort is repaired and the request made.
    /// </summary>
    static ChannelMessage TroopRequest(out Account requester, out string guildId)
    {
        requester = Account.Create();
        string id = Found(requester, GuildType.GLT_ANYONE).Id;
        // The engine joins before the request is made, so the request line lands in a channel the
        // engine can read as a member.
        Join(Account.Engine, id);
        // The requester's fort is repaired before the request; in the capacity test a broken fort
        // offers no room.
        Fort(requester.Id);
        RequestTroops(requester);
        guildId = id;
        // Single asserts that the guild chat holds exactly one troop request line.
        return Channel(Account.Engine, id).Single(m => m.Type == ChannelMessage.GUILD_REQUEST_TROOPS);
    }

    static GuildRequestTroopsResponseDto RequestTroops(Account account)
    {
        // The answer is returned unchecked.
        return Call<GuildRequestTroopsResponseDto>(done => account.Client.GuildRequestTroops(new GuildRequestTroops { Message = "troops please" }, done));
    }

    static void Invite(Account by, string playerId)
    {
        // The answer is discarded; the invite tests send their own GuildInvite when they need the
        // code.
        Call<GuildInviteResponseDto>(done => by.Client.GuildInvite(new GuildInvite { PlayerId = playerId }, done));
    }

    /// <summary>A line the account says in its guild's chat, as the channel holds it.</summary>
    static ChannelMessage Say(Account account, string guildId)
    {
        var say = new SendChannelMessage { ChannelId = guildId, Message = "hello", Country = "sg" };
        // The send's answer is ignored; the line is read back from the channel so the caller gets
        // the stored ChannelMessage with its id.
        Call<SendChannelMessageResponseDto>(done => account.Client.SendChannelMessage(say, done));
        // If the account has spoken more than once, First returns whichever of its lines the
        // channel lists first.
        return Channel(account, guildId).First(m => m.PlayerId == account.Id);
    }

    /// <summary>The player's chat line once the reader's channel holds it.</summary>
    static ChannelMessage Heard(Account reader, string channelId)
    {
        ChannelMessage line = null;
        // Polls because the UI handler's line may not be stored yet when it returns. The
        // assignment inside the predicate keeps the match, and only public or guild text lines
        // from MyId count, so notices such as troop requests are skipped.
        Harness.RunUntil(() => (line = Channel(reader, channelId).FirstOrDefault(m => m.PlayerId == MyId &&
            (m.Type == ChannelMessage.PUBLIC_MESSAGE || m.Type == ChannelMessage.GUILD_MESSAGE))) != null);
        return line;
    }

    /// <summary>The player as the game holds him from the server's answer, as on the next login.</summary>
    static PlayerState Sync()
    {
        // Reloads Player.Instance from the engine's stored player, so local state picks up changes
        // made through the helpers, such as a join.
        Player.Instance.InitializeFromServerLocal(Call<GetPlayerResponseDto>(done => Server.GetPlayer(null, done)));
        return Player.Instance.UserState;
    }

    /// <summary>The menu ActionList.Show opens on that guild-chat line.</summary>
    static ActionList Tap(ActionList menu, ChannelMessage line)
    {
        // Builds a chat row holding the line with Scene.Make and shows the shared menu on it. The
        // tests tap again before each action so the action applies to that line.
        menu.Show(Scene.Make<UIChannelChat_Item>(3, row => row.data = line), Scene.Make<exClipping>(0));
        return menu;
    }

    /// <summary>The home scene's HUD over a base with its guild fort repaired, whose label the guild handlers refresh.</summary>
    static UIMain Hud()
    {
        // The HUD is made first, then the fort is repaired both in the stored world through Fort
        // and in the local World.Instance copy, so both sides see a level-1 fort before
        // Scene.Building creates the GuildFort.
        UIMain hud = Scene.Home();
        Fort(MyId);
        WorldEntityDto fort = WorldDtoHelper.Find(World.Instance.Dto, eEntityAssetId.BBS_GUILD_FORT);
        fort.Level = 1;
        Scene.Building<GuildFort>(fort);
        return hud;
    }

    /// <summary>The inbox as UIRightPanel's poll fetches it (UIRightPanel._GetMsg, on the world's clock).</summary>
    static UIInboxMessage_Panel Poll(UIMain hud)
    {
        // The clock is updated before _GetMsg so the poll runs at the current world time. RunUntil
        // then waits for isRequesting to clear, so the returned panel already holds the answer.
        World.Instance.Clock.Update();
        hud.rightPanel._GetMsg();
        Harness.RunUntil(() => !hud.rightPanel.isRequesting);
        return hud.rightPanel.inbox;
    }

    [Fact]
    public void BrowseSuggestsOpenGuildsWithTheirMembers()
    {
        Harness.HomeWorld();
        GuildCreateResponseDto open = Found(Account.Create(), GuildType.GLT_ANYONE);
        // Two extra accounts join directly; 0 means each became a member.
        Assert.Equal(0, Join(Account.Create(), open.Id));
        Assert.Equal(0, Join(Account.Create(), open.Id));
        GuildCreateResponseDto closed = Found(Account.Create(), GuildType.GLT_CLOSED);

        // UIGuild_Join.GetDataFromServer
        List<GuildSummary> list = Call<GuildListResponseDto>(done => Server.GuildList(new GuildList(), done)).GuildList;
        // 3 is the founder plus the two joiners. The closed guild is left out of the suggestions
        // altogether.
        Assert.Equal(3, list.Single(g => g.Info.Id == open.Id).MembersCount);
        Assert.DoesNotContain(list, g => g.Info.Id == closed.Id);
    }

    [Fact]
    public void SearchFindsGuildsByNameAndOptions()
    {
        Harness.HomeWorld();
        string name = "Seek " + Guid.NewGuid().ToString("N").Substring(0, 8);
        GuildCreateResponseDto guild = Found(Account.Create(), GuildType.GLT_INV_ONLY, name);

        // UIGuild_Search.OnSearch: trimmed keyword, type option "RequestToJoin", the others "any".
        var search = new GuildSearch { Keyword = (" " + name.Substring(5) + " ").Trim(), GuildType = (int)GuildType.RequestToJoin, Langauge = -1, MinPointToJoin = -1 };
        // The guild created as GLT_INV_ONLY is the single hit for the RequestToJoin option, and
        // the search below finds nothing for Public.
        Assert.Equal(guild.Id, Call<GuildSearchResponseDto>(done => Server.GuildSearch(search, done)).GuildList.Single().Info.Id);
        search.GuildType = (int)GuildType.Public;
        Assert.Empty(Call<GuildSearchResponseDto>(done => Server.GuildSearch(search, done)).GuildList);
    }

    [Fact]
    public void GuildInfoShowsTheGuildAndAPlayersPlaceInIt()
    {
        Harness.HomeWorld();
        var leader = Account.Create();
        GuildCreateResponseDto guild = Found(leader, GuildType.GLT_ANYONE);

        // UIGuild_Info.Show, ActionList.OnViewGuild
        GuildSummary info = Call<GuildGetInfoResponseDto>(done => Server.GuildGetInfo(new GuildGetInfo { GuildId = guild.Id }, done)).data;
        Assert.Equal(guild.Name, info.Info.Name);
        // Only the founder is in the guild so far.
        Assert.Equal(1, info.MembersCount);
        var texts = GameData.Instance.data.Localization;
        Assert.Equal(texts.Get(eLocalizationId.MSG_NAME_GLT_ANYONE), UIGuild_Info.TypeToText(info.Info.GuildType));

        // The engine's account looks up the leader, showing that any player can read another
        // player's place and role.
        GetPlayerGuildIdResponseDto place = GuildOf(Account.Engine, leader.Id);
        Assert.Equal(guild.Id, place.GuildId);
        Assert.Equal(texts.Get(eLocalizationId.MSG_NAME_GRT_LEADER), UIGuild_Info.RoleToText(place.GuildRole));
    }

    [Fact]
    public void CreateAGuildPaysItsCostAndMakesTheFounderLeader()
    {
        Harness.HomeWorld();
        UIMain hud = Hud();
        PlayerState me = Player.Instance.UserState;
        // Taken before the purchase, so the final crystal check can price exactly cost - gold.
        int cost = (int)GameDefinitions.DEF_GUILD_CREATE_COST, gold = me.Dto.Inventory.GoldDust, crystals = me.Dto.Inventory.Crystal;
        UIGuild_Create page = hud.guild.pageCreate;
        page.selectionType.sprite = page.selectionMinPointToJoin.sprite = null; // only the language selection shows flags
        hud.OnGuildCommand(null); // the guild window, whose third tab (without a guild) is the create page
        hud.guild.ShowPage(2);
        StandIn.RunFrame(); // Start fills the selections
        string name = "Founders " + Guid.NewGuid().ToString("N").Substring(0, 6);
        page.textCreateName.SetText(name);
        page.textDescription.SetText("we build");
        // Crest 7 is asserted on the summary once the guild exists.
        page.SetCrestId(7);

        // UIGuild_Create.OnCreate; the purchaser sells the missing gold for crystals (UIPurchaser.OnUseCrystalClick),
        // then OnCreateChecked pays and sends the request, and OnCmdGuildCreate makes the founder leader.
        page.OnCreate(null);
        hud.purchaser.OnUseCrystalClick(null);
        // The create handler sets the guild id on the local summary when the answer arrives;
        // RunUntil waits for it.
        Harness.RunUntil(() => !string.IsNullOrEmpty(me.Summary.GuildId));
        Assert.Equal(name, me.Summary.GuildName);
        Assert.Equal(7, me.Summary.GuildCrest);
        Assert.Equal((int)GuildRoleType.GRT_LEADER, me.Summary.GuildRole);
        // The purchase brings gold up to exactly the cost, and creating the guild spends it all.
        // For example, 300 gold against a cost of 1000 buys 700 and ends at 0.
        Assert.Equal(0, me.Dto.Inventory.GoldDust);
        Assert.Equal(crystals - CrystalHelper.CalculateResourceCost(eItemTypeId.ITY_GOLD_DUST, cost - gold), me.Dto.Inventory.Crystal);

        // Read back from the server to prove the stored summary and inventory match what the local
        // handlers changed.
        GetPlayerResponseDto home = Call<GetPlayerResponseDto>(done => Server.GetPlayer(null, done));
        Assert.Equal(me.Summary.GuildId, home.Summary.GuildId);
        Assert.Equal((int)GuildRoleType.GRT_LEADER, home.Summary.GuildRole);
        Assert.Equal(me.Dto.Inventory.GoldDust, home.Inventory.GoldDust);
        Assert.Equal(me.Dto.Inventory.Crystal, home.Inventory.Crystal);
    }

    [Fact]
    public void GuildCreationIsRefusedWithoutTheGoldForATakenNameOrInAGuild()
    {
        Harness.HomeWorld();
        Account me = Account.Engine;
        // The new home player lacks the gold, so creating without Afford is refused.
        Assert.False(Create(me, GuildType.GLT_ANYONE).IsOk);

        GuildCreateResponseDto first = Found(me, GuildType.GLT_ANYONE);
        var rival = Account.Create();
        Afford(rival);
        // The name differs from the taken one only in letter case, so the taken-name check ignores
        // case.
        Assert.False(Create(rival, GuildType.GLT_ANYONE, first.Name.ToUpperInvariant()).IsOk);
        // Even with enough gold, a player already in a guild cannot found another one.
        Afford(me);
        Assert.False(Create(me, GuildType.GLT_ANYONE).IsOk);
    }

    [Fact]
    public void JoinAnOpenGuildOrAskToJoinARequestOnlyOne()
    {
        Harness.HomeWorld();
        GuildCreateResponseDto byRequest = Found(Account.Create(), GuildType.GLT_INV_ONLY);
        GuildCreateResponseDto open = Found(Account.Create(), GuildType.GLT_ANYONE);

        // UIJoinGuildRequest.OnSend; 0 shows MSG_GEN_GUILD_JOIN_REQUEST_OK
        var ask = new GuildJoinByRequest { GuildId = byRequest.Id, Message = "hello" };
        Assert.Equal(0, Call<GuildJoinByRequestResponseDto>(done => Server.GuildJoinByRequest(ask, done)).RespondCode);

        // UIGuild_Info.OnJoin; 0 joins as a member
        GuildJoinResponseDto joined = Call<GuildJoinResponseDto>(done => Server.GuildJoin(new GuildJoin { GuildId = open.Id }, done));
        Assert.Equal(0, joined.RespondCode);
        Assert.Equal(open.Name, joined.Name);
        GetPlayerGuildIdResponseDto place = GuildOf(Account.Engine, MyId);
        Assert.Equal(open.Id, place.GuildId);
        // Joining an open guild directly gives the plain member role.
        Assert.Equal((int)GuildRoleType.GRT_MEMBER, place.GuildRole);
    }

    [Fact]
    public void GuildJoinRefusalsCarryTheCodesTheJoinDialogsShow()
    {
        Harness.HomeWorld();
        GuildCreateResponseDto byRequest = Found(Account.Create(), GuildType.GLT_INV_ONLY);
        GuildCreateResponseDto closed = Found(Account.Create(), GuildType.GLT_CLOSED);
        var ask = new GuildJoinByRequest { GuildId = byRequest.Id, Message = "hello" };
        // This first request is sent so that the repeat below gets code 3, already sent.
        Call<GuildJoinByRequestResponseDto>(done => Server.GuildJoinByRequest(ask, done));

        // ShowOnGuildJoinByRequestMsg: 3 already sent, 2 already in a guild; OnCmdGuildJoin: 2 generic.
        Assert.Equal(3, Call<GuildJoinByRequestResponseDto>(done => Server.GuildJoinByRequest(ask, done)).RespondCode);
        Assert.Equal(2, Join(Account.Engine, closed.Id));
        Found(Account.Engine, GuildType.GLT_ANYONE);
        // The request was already sent, yet after founding a guild the answer is 2, not 3. The
        // in-guild check therefore comes before the already-sent check.
        Assert.Equal(2, Call<GuildJoinByRequestResponseDto>(done => Server.GuildJoinByRequest(ask, done)).RespondCode);
    }

    [Fact]
    public void LeaderAcceptsAJoinRequestFromGuildChat()
    {
        Harness.HomeWorld();
        GuildCreateResponseDto guild = Found(Account.Engine, GuildType.GLT_INV_ONLY);
        var asker = Account.Create();
        Call<GuildJoinByRequestResponseDto>(done => asker.Client.GuildJoinByRequest(new GuildJoinByRequest { GuildId = guild.Id, Message = "let me in" }, done));

        // The join request reaches the leader as a GuildJoinRequest line in the guild's channel.
        // Its Data is JSON carrying the asker's message.
        ChannelMessage request = Channel(Account.Engine, guild.Id).Single(m => m.Type == (int)MessageType.GuildJoinRequest);
        Assert.Equal("let me in", JsonReader.Deserialize<ChannelMessage.GuildJoinRequestData>(request.Data).Message);
        // UIChannelChat_Item.OnGuildRequestAccept
        var accept = new GuildJoinByRequestReply { IsAccept = true, ChannelMsgId = request.Id };
        Assert.Equal((int)GuildJoinByRequestReplyResponseDto.Respond.r_ok,
            Call<GuildJoinByRequestReplyResponseDto>(done => Server.GuildJoinByRequestReply(accept, done)).RespondCode);
        Assert.Equal(guild.Id, GuildOf(asker, asker.Id).GuildId);
        // The asker's inbox says so (type 14, joined by UIInboxMessage_Panel.AddInsert)
        InboxMessage news = Inbox(asker).Single(m => m.Type == (int)MessageType.GuildJoinRequestReply);
        Assert.Equal(guild.Id, JsonReader.Deserialize<InboxMessage.GuildJoinRequestReplyData>(news.Data).GuildId);

        // Replying again to the same line gets r_already_reply, so a request can be decided only
        // once.
        Assert.Equal((int)GuildJoinByRequestReplyResponseDto.Respond.r_already_reply,
            Call<GuildJoinByRequestReplyResponseDto>(done => Server.GuildJoinByRequestReply(accept, done)).RespondCode);
    }

    [Fact]
    public void LeaderEditsTheGuildAndMembersSeeTheNewCrest()
    {
        Harness.HomeWorld();
        GuildCreateResponseDto guild = Found(Account.Engine, GuildType.GLT_ANYONE);
        var member = Account.Create();
        Join(member, guild.Id);

        // UIGuild_EditPopup.OnEdit
        var edit = new GuildModify { GuildId = guild.Id, Crest = 9, Description = "new words", GuildType = (int)GuildType.GLT_INV_ONLY, MinPointToJoin = 0, Langauge = 1 };
        // The client checks the description against the profanity list before sending; this
        // confirms the new text passes.
        Assert.True(GameData.Instance.profanityChecker.IsValid(edit.Description));
        GuildModifyResponseDto edited = Call<GuildModifyResponseDto>(done => Server.GuildModify(edit, done));
        Assert.True(edited.IsOk);
        Assert.Equal(9, edited.Crest);
        GuildInfo info = Call<GuildGetInfoResponseDto>(done => Server.GuildGetInfo(new GuildGetInfo { GuildId = guild.Id }, done)).data.Info;
        Assert.Equal("new words", info.Description);
        Assert.Equal((int)GuildType.GLT_INV_ONLY, info.GuildType);
        // The member's answer carries the new crest 9 instead of the 4 the guild was created with,
        // so the crest is read from the guild's current state.
        Assert.Equal(9, GuildOf(member, member.Id).GuildCrest);

        // Only the leader gets the edit button; the server refuses the others as well.
        Assert.False(Call<GuildModifyResponseDto>(done => member.Client.GuildModify(edit, done)).IsOk);
    }

    [Fact]
    public void LeaderPromotesDemotesHandsOverAndIsKicked()
    {
        Harness.HomeWorld();
        GuildCreateResponseDto guild = Found(Account.Engine, GuildType.GLT_ANYONE);
        var member = Account.Create();
        var gone = Account.Create();
        Join(member, guild.Id);
        Join(gone, guild.Id);
        // Both members speak so the menu has lines to open on; gone then leaves, so its line
        // points at a non-member.
        ChannelMessage line = Say(member, guild.Id), left = Say(gone, guild.Id);
        Call<GuildLeaveResponseDto>(done => gone.Client.GuildLeave(new GuildLeave { GuildId = guild.Id }, done));
        // me is the summary object Sync loaded. Later asserts read it again, so the local handlers
        // must update this same object.
        PlayerSummaryDto me = Sync().Summary;
        ActionList menu = Hud().leftPanel.guildChat.actionList;
        Account engine = Account.Engine;

        // A guild-chat line's menu (ActionList.Show), then each confirmed action (*_SendCmd); the server answers in turn.
        Tap(menu, line).OnPromoteToElder_SendCmd(true);
        // Each role check asks the server through GetPlayerGuildId, not local state.
        Assert.Equal((int)GuildRoleType.GRT_ELDER, GuildOf(engine, member.Id).GuildRole);
        Tap(menu, line).OnDemoteToMember_SendCmd(true);
        Assert.Equal((int)GuildRoleType.GRT_MEMBER, GuildOf(engine, member.Id).GuildRole);
        // A refused hand-over (the player has left) keeps the leader a leader, here as on the server.
        Tap(menu, left).OnPromoteToLeader_SendCmd(true);
        Assert.Equal((int)GuildRoleType.GRT_LEADER, GuildOf(engine, MyId).GuildRole);
        Assert.Equal((int)GuildRoleType.GRT_LEADER, me.GuildRole);
        // OnCmdPromoteToLeader makes the old leader an elder locally; so does the server.
        Tap(menu, line).OnPromoteToLeader_SendCmd(true);
        Assert.Equal((int)GuildRoleType.GRT_LEADER, GuildOf(engine, member.Id).GuildRole);
        Assert.Equal((int)GuildRoleType.GRT_ELDER, GuildOf(engine, MyId).GuildRole);
        Assert.Equal((int)GuildRoleType.GRT_ELDER, me.GuildRole);

        // The new leader kicks the old one by setting GRT_NULL, and 1 means the kick was accepted.
        Assert.Equal(1, Promote(member, MyId, GuildRoleType.GRT_NULL));
        Assert.True(string.IsNullOrEmpty(GuildOf(engine, MyId).GuildId));
        // The kicked player receives a GuildLeave inbox message naming the guild.
        InboxMessage kicked = Inbox(engine).Single(m => m.Type == (int)MessageType.GuildLeave);
        Assert.Equal(guild.Name, JsonReader.Deserialize<InboxMessage.GuildLeaveData>(kicked.Data).GuildName);
    }

    [Fact]
    public void AnElderActsOnMembersOnlyAndAMemberOnNobody()
    {
        Harness.HomeWorld();
        var leader = Account.Create();
        GuildCreateResponseDto guild = Found(leader, GuildType.GLT_ANYONE);
        Account me = Account.Engine;
        var member = Account.Create();
        var other = Account.Create();
        Join(me, guild.Id);
        Join(member, guild.Id);
        Join(other, guild.Id);
        // While still a plain member, the engine cannot promote anyone, so the answer is 0.
        Assert.Equal(0, Promote(me, member.Id, GuildRoleType.GRT_ELDER));
        Promote(leader, MyId, GuildRoleType.GRT_ELDER);

        // ActionList.ShowGuildControl: an elder may promote a member to elder or kick a member.
        Assert.Equal(1, Promote(me, member.Id, GuildRoleType.GRT_ELDER));
        // Kicking the player just made an elder is refused, because an elder acts only on members.
        Assert.Equal(0, Promote(me, member.Id, GuildRoleType.GRT_NULL));
        // An elder cannot act on the leader either.
        Assert.Equal(0, Promote(me, leader.Id, GuildRoleType.GRT_MEMBER));
        // other is still a plain member, so the elder's kick goes through.
        Assert.Equal(1, Promote(me, other.Id, GuildRoleType.GRT_NULL));
        // 3 is the leader, the engine and member; other was kicked.
        Assert.Equal(3, Call<GuildGetInfoResponseDto>(done => Server.GuildGetInfo(new GuildGetInfo { GuildId = guild.Id }, done)).data.MembersCount);
    }

    [Fact]
    public void InviteAGuildlessPlayer()
    {
        Harness.HomeWorld();
        GuildCreateResponseDto guild = Found(Account.Engine, GuildType.GLT_ANYONE);
        var guest = Account.Create();

        // ActionList.OnGuildinvite
        var invite = new GuildInvite { PlayerId = guest.Id };
        Assert.Equal((int)GuildInviteResponseDto.Respond.r_ok, Call<GuildInviteResponseDto>(done => Server.GuildInvite(invite, done)).RespondCode);
        // The guest's inbox gets a GuildInvite message whose JSON names the guild.
        InboxMessage card = Inbox(guest).Single(m => m.Type == (int)MessageType.GuildInvite);
        Assert.Equal(guild.Id, JsonReader.Deserialize<InboxMessage.GuildInviteData>(card.Data).GuildId);
    }

    [Fact]
    public void GuildInviteRefusalsCarryTheCodesActionListShows()
    {
        Harness.HomeWorld();
        Found(Account.Engine, GuildType.GLT_ANYONE);
        var guest = Account.Create();
        var invite = new GuildInvite { PlayerId = guest.Id };
        // The first invite succeeds, so sending the same one again gets r_already_invite.
        Call<GuildInviteResponseDto>(done => Server.GuildInvite(invite, done));
        Assert.Equal((int)GuildInviteResponseDto.Respond.r_already_invite, Call<GuildInviteResponseDto>(done => Server.GuildInvite(invite, done)).RespondCode);

        var settled = Account.Create();
        // settled founds its own guild, so it cannot be invited.
        Found(settled, GuildType.GLT_ANYONE);
        invite.PlayerId = settled.Id;
        Assert.Equal((int)GuildInviteResponseDto.Respond.r_already_in_guild, Call<GuildInviteResponseDto>(done => Server.GuildInvite(invite, done)).RespondCode);

        // A plain member has no invite button, and the server refuses one.
        var member = Account.Create();
        // GuildOf on the engine's own id gives the guild the engine founded above.
        Join(member, GuildOf(Account.Engine, MyId).GuildId);
        // A fresh guildless account is the target, so only the sender's rank can cause the
        // refusal.
        invite.PlayerId = Account.Create().Id;
        Assert.Equal((int)GuildInviteResponseDto.Respond.r_fail, Call<GuildInviteResponseDto>(done => member.Client.GuildInvite(invite, done)).RespondCode);
    }

    [Fact]
    public void AcceptOneInvitationAndRejectAnother()
    {
        Harness.HomeWorld();
        var first = Account.Create();
        GuildCreateResponseDto wanted = Found(first, GuildType.GLT_CLOSED);
        var second = Account.Create();
        Found(second, GuildType.GLT_CLOSED);
        var other = Account.Create();
        // Two invitations for the engine come from different guilds. A third, from the first guild
        // to another player, gives that player a chat row that must stay unanswered.
        Invite(first, MyId);
        Invite(second, MyId);
        Invite(first, other.Id);
        UIMain hud = Hud();
        UIInboxMessage_Panel inbox = Poll(hud);
        PlayerSummaryDto me = Player.Instance.UserState.Summary;

        // UIInboxMessage_Item.OnReject / OnAccept on the invitations' rows; the accepted one joins as a member.
        Scene.Row<UIInboxMessage_Item>(inbox, r => r.data.PlayerId == second.Id).OnReject(null);
        Scene.Row<UIInboxMessage_Item>(inbox, r => r.data.PlayerId == first.Id).OnAccept(null);
        // Accepting goes through a UI handler, so RunUntil waits for the local summary to show the
        // wanted guild.
        Harness.RunUntil(() => me.GuildId == wanted.Id);
        Assert.Equal((int)GuildRoleType.GRT_MEMBER, me.GuildRole);
        Assert.Equal((int)GuildRoleType.GRT_MEMBER, GuildOf(Account.Engine, MyId).GuildRole);
        // No GuildInvite is left in the engine's inbox, so both accepting and rejecting remove
        // their messages.
        Assert.DoesNotContain(Inbox(Account.Engine), m => m.Type == (int)MessageType.GuildInvite);

        // The guild chat the join refreshes marks this player's invitation accepted, not the other's (UIChannelChat_Panel.Add).
        UIChannelChat chat = hud.leftPanel.guildChat;
        // Waits for the guild chat's first fetch after the join, so its rows exist before they are
        // searched.
        Harness.RunUntil(() => !chat.isFirstRequestUpdate);
        var texts = GameData.Instance.data.Localization;
        // Finds the GUILD_INVITE row whose data names the given invited player and returns its
        // result text.
        Func<string, string> answer = id => Scene.Row<UIChannelChat_Item>(chat.panel, r => r.data.Type == ChannelMessage.GUILD_INVITE &&
            JsonReader.Deserialize<ChannelMessage.GuildInviteData>(r.data.Data).InvitedPlayerId == id).textGuildInviteResult.GetText();
        // The engine's own invitation reads as accepted by "you"; the other player's row stays
        // empty.
        Assert.Equal(string.Format(texts.Get(eLocalizationId.MSG_GEN_GUILD_ACCEPTED_BY), texts.Get(eLocalizationId.MSG_GEN_NOTIFY_SENDER_YOU)), answer(MyId));
        Assert.Empty(answer(other.Id));
    }

    [Fact]
    public void LeaveTheGuild()
    {
        Harness.HomeWorld();
        var leader = Account.Create();
        GuildCreateResponseDto guild = Found(leader, GuildType.GLT_ANYONE);
        Join(Account.Engine, guild.Id);
        // Loads the joined guild into the local summary, since the leave request takes its guild
        // id from there.
        Player.Instance.InitializeFromServerLocal(Call<GetPlayerResponseDto>(done => Server.GetPlayer(null, done)));

        // UIGuild_Info.OnLeaveGroup_Leave
        var leave = new GuildLeave { GuildId = Player.Instance.UserState.Summary.GuildId };
        Assert.True(Call<GuildLeaveResponseDto>(done => Server.GuildLeave(leave, done)).IsOk);
        Assert.True(string.IsNullOrEmpty(GuildOf(leader, MyId).GuildId));
        // 1 means only the leader remains.
        Assert.Equal(1, Call<GuildGetInfoResponseDto>(done => Server.GuildGetInfo(new GuildGetInfo { GuildId = guild.Id }, done)).data.MembersCount);
    }

    [Fact]
    public void ALeavingLeaderHandsTheGuildOnAndTheLastOneOutClosesIt()
    {
        Harness.HomeWorld();
        GuildCreateResponseDto guild = Found(Account.Engine, GuildType.GLT_ANYONE);
        var member = Account.Create();
        Join(member, guild.Id);

        // The engine, who leads, leaves; member, the only one left, is made leader.
        Assert.True(Call<GuildLeaveResponseDto>(done => Server.GuildLeave(new GuildLeave { GuildId = guild.Id }, done)).IsOk);
        Assert.Equal((int)GuildRoleType.GRT_LEADER, GuildOf(member, member.Id).GuildRole);
        Assert.True(Call<GuildLeaveResponseDto>(done => member.Client.GuildLeave(new GuildLeave { GuildId = guild.Id }, done)).IsOk);
        // After the last member leaves, GuildGetInfo answers with null data, because the guild no
        // longer exists.
        Assert.Null(Call<GuildGetInfoResponseDto>(done => Server.GuildGetInfo(new GuildGetInfo { GuildId = guild.Id }, done)).data);
    }

    [Fact]
    public void RequestTroopsThenSkipTheCooldownWithCrystals()
    {
        Harness.HomeWorld();
        Join(Account.Engine, Found(Account.Create(), GuildType.GLT_ANYONE).Id);
        // inventory is the local object the troop handlers update; the RunUntil waits below poll
        // it.
        InventoryDto inventory = Sync().Dto.Inventory;
        UIMain hud = Hud();
        // Selects the fort, whose request button opens the dialog.
        Scene.Select(World.Instance.GuildFort);

        // The fort's request button opens UIRequestTroops with the saved message; OnSend; OnCmdRequestTroops starts the cooldown.
        hud.OnRequestTroops(hud.btnRequestTroops);
        hud.requestTroops.OnSend(null);
        // A nonzero GuildLastRequestToopsTicks marks an active cooldown; zero, as restored below,
        // lets a request be sent again.
        Harness.RunUntil(() => inventory.GuildLastRequestToopsTicks != 0);
        Assert.False(hud.requestTroops.CanSendRequest());
        Assert.NotEqual(0, Call<GetPlayerResponseDto>(done => Server.GetPlayer(null, done)).Inventory.GuildLastRequestToopsTicks);

        // During it: the price UIMain.CalcRequestTroopsNowCost shows, OnRequestTroopsNow_CheckCrystal, then its response.
        int crystals = inventory.Crystal;
        hud.CalcRequestTroopsNowCost();
        // The price is parsed back from the label and must lie between 1 and the player's
        // crystals, so the purchase can go through.
        int cost = int.Parse(hud.textRequestTroopsNowCost.GetText());
        Assert.InRange(cost, 1, crystals);
        hud.OnRequestTroopsNow_CheckCrystal();
        Harness.RunUntil(() => inventory.GuildLastRequestToopsTicks == 0);
        // Exactly the shown price is taken from the crystals.
        Assert.Equal(crystals - cost, inventory.Crystal);
        Assert.True(hud.requestTroops.CanSendRequest());
        InventoryDto stored = Call<GetPlayerResponseDto>(done => Server.GetPlayer(null, done)).Inventory;
        Assert.Equal(inventory.Crystal, stored.Crystal);
        Assert.Equal(0, stored.GuildLastRequestToopsTicks);
    }

    [Fact]
    public void ATroopRequestNeedsAGuildFortWithRoomLeft()
    {
        World world = Harness.HomeWorld();
        InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
        var data = GameData.Instance.data;
        // UIMain.OnRequestTroops refuses with MSG_GEN_TROOP_REQUEST_FAIL_GUILDFORT_FULL at 0: the new base's fort is broken.
        Assert.Equal(0, InventoryHelper.GuildRemainTroopsCapacity(inventory, world.Dto, data));

        WorldDtoHelper.Find(world.Dto, eEntityAssetId.BBS_GUILD_FORT).Level = 1; // repaired
        // After the repair the fort offers 10 slots; these edits are local, on world.Dto and the
        // inventory only.
        Assert.Equal(10, InventoryHelper.GuildRemainTroopsCapacity(inventory, world.Dto, data));
        // Ten level-1 gladiators use up all 10 slots, so each one takes a single slot.
        for (int i = 0; i < 10; i++)
        {
            inventory.GuildTroops.Add(new InventoryDto.GuildTroop { CharId = "CBS_CHAR_T1_GLADIATOR", Level = 1 });
        }
        Assert.Equal(0, InventoryHelper.GuildRemainTroopsCapacity(inventory, world.Dto, data));
    }

    [Fact]
    public void DonateATroopToAGuildMatesRequest()
    {
        Harness.HomeWorld();
        Account requester;
        string guildId;
        ChannelMessage request = TroopRequest(out requester, out guildId);

        // The request row offers the room of the requester's fort (UIChannelChat_Panel reads MaxCap and CurrCap).
        var room = JsonReader.Deserialize<ChannelMessage.RequestTroopsData>(request.Data);
        // MaxCap in the request data equals the capacity of a level-1 fort with an empty
        // inventory.
        Assert.Equal(InventoryHelper.GuildTroopsCapacityMax(new InventoryDto(), GameData.Instance.data.BuildingFunctionData, 1), room.MaxCap);
        // UISendTroops_Panel.OnTroopsClick, OnCmdGuildSendTroops: a tanker takes the room of several troops.
        var gift = new GuildSendTroops { ChannelMsgId = request.Id, CharId = (int)eEntityAssetId.CBS_CHAR_T2_TANKER };
        GuildSendTroopsResponseDto sent = Call<GuildSendTroopsResponseDto>(done => Server.GuildSendTroops(gift, done));
        Assert.True(sent.IsOk);
        CharacterProperties tanker = GameData.Instance.data.CharacterData.GetProperties((eEntityAssetId)sent.CharId);
        // storeCapacity above 1 lets the counts below tell slots from troops.
        Assert.True(tanker.storeCapacity > 1);
        // After one tanker, TroopsDonated equals its storeCapacity, so donations count slots, not
        // troops.
        Assert.Equal(tanker.storeCapacity, Call<GetPlayerResponseDto>(done => Server.GetPlayer(null, done)).Summary.TroopsDonated);
        Assert.Equal(tanker.storeCapacity, JsonReader.Deserialize<ChannelMessage.SendTroopsData>(
            Channel(Account.Engine, guildId).Single(m => m.Type == ChannelMessage.GUILD_SEND_TROOPS).Data).StorageCapacity);

        // The requester's inbox brings the troop (type 5); UIInboxMessage_Panel confirms it with GuildRefershTroops.
        InboxMessage arrival = Inbox(requester).Single(m => m.Type == (int)MessageType.SendTroops);
        eEntityAssetId troop;
        // The inbox data carries the troop as text, which DrUtils.GetEnum must parse to the tanker
        // id.
        Assert.True(DrUtils.GetEnum(out troop, JsonReader.Deserialize<InboxMessage.SendTroopsData>(arrival.Data).CharId));
        Assert.Equal(eEntityAssetId.CBS_CHAR_T2_TANKER, troop);
        var refresh = new GuildRefershTroops();
        refresh.msgIds.Add(arrival.Id);
        // Confirming the inbox message id through GuildRefershTroops puts the troop into the
        // requester's stored inventory.
        Assert.True(Call<GuildRefershTroopsResponseDto>(done => requester.Client.GuildRefershTroops(refresh, done)).IsOk);
        InventoryDto received = Call<GetPlayerResponseDto>(done => requester.Client.GetPlayer(null, done)).Inventory;
        // The received troop fills storeCapacity slots of the requester's fort.
        Assert.Equal(tanker.storeCapacity, InventoryHelper.GuildTroopsCapacityCount(received, GameData.Instance.data.CharacterData));
    }

    [Fact]
    public void DonationsStopAtTheDonorsLimitAndNeverGoToOnesOwnRequest()
    {
        Harness.HomeWorld();
        Account requester;
        ChannelMessage request = TroopRequest(out requester, out _);
        var gift = new GuildSendTroops { ChannelMsgId = request.Id, CharId = (int)eEntityAssetId.CBS_CHAR_T1_GLADIATOR };

        // Exactly DEF_GUILD_MAX_TROOP_DONATION_COUNT gladiators go to the same request, and the
        // gift after that is refused.
        for (int i = 0; i < (int)GameDefinitions.DEF_GUILD_MAX_TROOP_DONATION_COUNT; i++)
        {
            Assert.True(Call<GuildSendTroopsResponseDto>(done => Server.GuildSendTroops(gift, done)).IsOk);
        }
        Assert.False(Call<GuildSendTroopsResponseDto>(done => Server.GuildSendTroops(gift, done)).IsOk);
        // The requester cannot fill his own request.
        Assert.False(Call<GuildSendTroopsResponseDto>(done => requester.Client.GuildSendTroops(gift, done)).IsOk);
    }

    [Fact]
    public void ChatInTheCountryAndGuildChannelsWithProfanityMasked()
    {
        Harness.HomeWorld();
        UILeftPanel chats = Hud().leftPanel;
        var friend = Account.Create();
        StandIn.RunFrame(); // UILeftPanel.Start names the channels

        // UIChannelChat.OnSendMessage (SendMessage, SendMsg): the typed text filtered, trimmed and sent; the box emptied.
        chats.publicChat.editBox.SetText("hello you Bastard ");
        chats.publicChat.OnSendMessage(null);
        Assert.Equal(string.Empty, chats.publicChat.editBox.GetText());
        // The public channel is read with an empty channel id.
        ChannelMessage heard = Heard(friend, string.Empty);
        // The trailing space is gone and the word is replaced by one star per letter: seven
        // letters give seven stars.
        Assert.Equal("hello you *******", JsonReader.Deserialize<ChannelMessage.PublicMessageData>(heard.Data).Message);

        // The guild channel is the guild's id, for its members only.
        GuildCreateResponseDto guild = Found(friend, GuildType.GLT_ANYONE);
        Join(Account.Engine, guild.Id);
        // Sync loads the new guild id, which the guild chat uses as its channel.
        Sync();
        chats.guildChat.editBox.SetText("guild hello");
        chats.guildChat.OnSendMessage(null);
        ChannelMessage said = Heard(friend, guild.Id);
        Assert.Equal("guild hello", JsonReader.Deserialize<ChannelMessage.GuildMessageData>(said.Data).Message);
        // An account outside the guild gets null, so the read is refused.
        Assert.Null(Channel(Account.Create(), guild.Id));
    }

    [Fact]
    public void TheProfanityListRefusesNamesAndMasksWholeWordsInChat()
    {
        Harness.Boot();
        ProfanityDB list = GameData.Instance.profanityChecker;
        // Names and requests are refused on any listed word inside them, whatever the case.
        Assert.False(list.IsValid("The BASTARDS"));
        Assert.True(list.IsValid("The Builders"));
        // Chat masks listed words only where they stand alone.
        Assert.Equal("a ******* and bastards", list.Filter("a bastard and bastards"));
    }

    [Fact]
    public void ReportsBanAPlayerFromChatAndMuteIsKeptOnTheDevice()
    {
        Harness.HomeWorld();
        var rude = Account.Create();
        var report = new ReportBlackList { PlayerId = rude.Id };
        // ActionList.OnReport_Ok: 0 reported, 1 already reported
        Assert.Equal(0, Call<ReportBlackListResponseDto>(done => Server.ReportBlackList(report, done)).RespondCode);
        Assert.Equal(1, Call<ReportBlackListResponseDto>(done => Server.ReportBlackList(report, done)).RespondCode);
        // Two more reporters bring the total to three reports, after which the player's chat
        // message is refused.
        for (int i = 0; i < 2; i++)
        {
            var reporter = Account.Create();
            Call<ReportBlackListResponseDto>(done => reporter.Client.ReportBlackList(report, done));
        }
        // UIChannelChat.OnChannelMessageSent: r_blacklist asks for the ban period
        var say = new SendChannelMessage { ChannelId = string.Empty, Message = "hi", Country = "sg" };
        Assert.Equal((int)SendChannelMessageResponseDto.Respond.r_blacklist, Call<SendChannelMessageResponseDto>(done => rude.Client.SendChannelMessage(say, done)).RespondCode);
        RequestBlackListInfoResponseDto ban = Call<RequestBlackListInfoResponseDto>(done => rude.Client.RequestBlackListInfo(new RequestBlackListInfo(), done));
        // The ban ends after the current world time and lasts at least one day.
        Assert.True(ban.EndTicks > World.Instance.Clock.Ticks);
        Assert.True(ban.Days > 0);

        // ActionList.OnMute_Ok: the public chat panel keeps the muted ids in the chatMuteList preference.
        var panel = new GameObject("PublicChat").AddComponent<UIChannelChat_Panel>();
        // Disabled so Unity runs none of the panel's frame callbacks; the test only uses its mute
        // list.
        panel.enabled = false;
        panel.Mute(rude.Id);
        var later = new GameObject("PublicChat").AddComponent<UIChannelChat_Panel>();
        later.enabled = false;
        // A second panel reloads the list from the device, so a mute outlives the panel that set
        // it.
        later.GetMuteListFromDevice();
        Assert.True(later.IsMuted(rude.Id));
    }

    [Fact]
    public void ReportsAreLimitedPerDay()
    {
        Harness.HomeWorld();
        for (int i = 0; i < 5; i++)
        {
            var someone = Account.Create();
            Call<ReportBlackListResponseDto>(done => Server.ReportBlackList(new ReportBlackList { PlayerId = someone.Id }, done));
        }
        var report = new ReportBlackList { PlayerId = Account.Create().Id };
        // After five reports in the same day, a sixth is answered 2, the daily limit code.
        Assert.Equal(2, Call<ReportBlackListResponseDto>(done => Server.ReportBlackList(report, done)).RespondCode);
    }

    [Fact]
    public void InboxResourceMailIsClaimedOnce()
    {
        Harness.HomeWorld();
        InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
        int gold = inventory.GoldDust, crystals = inventory.Crystal;
        // SendResource places a claimable resource mail in the engine player's inbox.
        Assert.True(Harness.Server.SendResource(MyId, new InboxMessage.ResourceData { GoldDust = 300, Crystal = 5 }));

        // UIRightPanel._GetMsg, then the mail's row: UIInboxMessage_Item.OnClaim (Claim: into the local inventory, then ClaimResource).
        UIInboxMessage_Item mail = Scene.Row<UIInboxMessage_Item>(Poll(Hud()), r => UIInboxMessage_Item.CanClaim(r.data));
        mail.OnClaim(null);
        // The claim button is disabled at once, so the row cannot be claimed twice from the UI.
        Assert.False(mail.btnClaim.Enabled);
        Assert.Equal(gold + 300, inventory.GoldDust);
        Assert.Equal(crystals + 5, inventory.Crystal);
        InventoryDto stored = Call<GetPlayerResponseDto>(done => Server.GetPlayer(null, done)).Inventory;
        Assert.Equal(inventory.GoldDust, stored.GoldDust);
        Assert.Equal(inventory.Crystal, stored.Crystal);

        // Claimed once: a second claim is refused (OnCmdClaim then restarts the game out of sync).
        Assert.False(Call<ClaimResourceResponseDto>(done => Server.ClaimResource(new ClaimResource { MsgId = mail.data.Id }, done)).IsOk);
        // A claimed mail leaves the inbox.
        Assert.Empty(Inbox(Account.Engine));
    }

    [Fact]
    public void ARemovalNoticeClearsTheGuildWhenItArrivesNotWhenItsRowIsDrawn()
    {
        Harness.HomeWorld();
        var leader = Account.Create();
        GuildCreateResponseDto guild = Found(leader, GuildType.GLT_ANYONE);
        Join(Account.Engine, guild.Id);
        // The engine joins, is kicked and joins again, so the inbox holds an old GuildLeave notice
        // while the player is a member once more.
        Promote(leader, MyId, GuildRoleType.GRT_NULL);
        Join(Account.Engine, guild.Id);
        PlayerSummaryDto me = Sync().Summary;
        UIMain hud = Hud();

        // The first fetch brings the old notice; drawing its row leaves the player in the guild he is in again.
        Scene.Row<UIInboxMessage_Item>(Poll(hud), r => r.data.Type == (int)MessageType.GuildLeave);
        Assert.Equal(guild.Id, me.GuildId);
        Assert.Equal(guild.Id, GuildOf(Account.Engine, MyId).GuildId);

        // A notice that arrives later (UIInboxMessage_Panel.AddInsert) clears the guild at once, as the server has.
        Promote(leader, MyId, GuildRoleType.GRT_NULL);
        Poll(hud);
        Assert.True(string.IsNullOrEmpty(me.GuildId));
        Assert.True(string.IsNullOrEmpty(GuildOf(Account.Engine, MyId).GuildId));
    }
}
