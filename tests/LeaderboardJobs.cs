using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Leaderboard.Tool;
using TelreVo.Extensions;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;
using Xunit;

/// <summary>Leaderboards.</summary>
public class LeaderboardJobs
{
    const string Current = "__lb_friends_current", AllTime = "__lb_friends_all_time";

    static PlayerSummaryDto Summary(string id, int rating, int attacksWon = 0)
    {
        return new PlayerSummaryDto { PlayerId = id, Name = "name " + id, Rating = rating, AttacksWon = attacksWon, Level = 1 };
    }

    static string Ranking(LeaderboardDto board)
    {
        return string.Join(" ", board.Entries.Select(e => e.PlayerId + ":" + e.Rating + "@" + e.BaseRank));
    }

    /// <summary>GUIController's one UILeaderboard, once the HUD's rankings button has opened the rankings page.</summary>
    static UILeaderboard Rankings()
    {
        Scene.Home().OnRankingClick(null);
        Harness.RunUntil(() => UILeaderboard.enableRefresh); // UIRankings.OnShow, at the end of the page's opening
        return GUIController.Instance.leaderboard;
    }

    /// <summary>The player as the server keeps it.</summary>
    static PlayerSummaryDto Stored()
    {
        return Account.Call<GetPlayerResponseDto>(done => Connection.Instance.Server.GetPlayer(null, done)).Summary;
    }

    /// <summary>The rows the ranking list holds once the board has come, as id:rating.</summary>
    static string[] Rows(UILeaderboard board)
    {
        Harness.RunUntil(() => board.rankingList._items.Count > 0);
        return board.rankingList._items.Where(i => i.entry != null).Select(i => i.entry.PlayerId + ":" + i.entry.Rating).ToArray();
    }

    /// <summary>The player's own row pinned below the list: its rank and rating as shown.</summary>
    static string Pinned(UILeaderboard board)
    {
        var item = board.rankingList.playerRankAnchor.GetComponentInChildren<UILeaderboard_RankingListItem>();
        return item.rankLabel.GetText() + " " + item.valorPointsLabel.GetText();
    }

    [Fact]
    public void RankingsShowThePlayerAmongOthersByCurrentAndByBestRating()
    {
        // The player wins two raids and loses one to a rival: now below the rival, at its best above it.
        Harness.NewServer();
        Harness.HomeWorld();
        string me = Player.Instance.UserState.Dto.Id;
        Account rival = Account.Create();
        Account.Engine.Raid(Account.Create().Id, new EndBattle { NumStars = 3 });
        Account.Engine.Raid(Account.Create().Id, new EndBattle { NumStars = 3 });
        rival.Raid(me, new EndBattle { NumStars = 3 });
        int rating = Stored().Rating;

        // UIRankings' first tab (UILeaderboardTab.OnShow), then the all-time toggle (UILeaderboard.OnSelectCategory)
        // and the country toggle (OnSelectId).
        UILeaderboard board = Rankings();
        var tab = new GameObject("Tab").AddComponent<UILeaderboardTab>();
        tab.leaderboardName = "default";
        tab.OnShow();
        Assert.Equal(new[] { rival.Id + ":17", me + ":" + rating }, Rows(board).Take(2));
        Assert.Equal("2. " + rating, Pinned(board));
        Scene.Click(board.btnSelectAllTime);
        Assert.Equal(new[] { me + ":32", rival.Id + ":17" }, Rows(board).Take(2));
        Assert.Equal("1. 32", Pinned(board));
        Scene.Click(board.btnSelectLocal);
        Assert.Equal("SG", board.leaderboardId);
        Assert.Equal(me + ":32", Rows(board)[0]);
        Assert.Equal(rating, Stored().Rating);

        // The gold a guild costs, bought with crystals as UIPurchaser does; then its members (UIGuild_Info's
        // ShowGuild) and the top guilds (the "guild" tab).
        int shortfall = (int)GameDefinitions.DEF_GUILD_CREATE_COST - Player.Instance.UserState.Dto.Inventory.GoldDust;
        Assert.True(Harness.Send(new ConvertCrystalToResourceCommandDto
        {
            Crystal = CrystalHelper.CalculateResourceCost(eItemTypeId.ITY_GOLD_DUST, shortfall),
            ToItemTypeId = (int)eItemTypeId.ITY_GOLD_DUST,
            ToAmount = shortfall
        }).IsOk);
        GuildCreateResponseDto guild = null;
        Connection.Instance.Server.GuildCreate(new GuildCreate { Name = "Guild " + Guid.NewGuid(), GuildType = 1 },
            response => guild = (GuildCreateResponseDto)response.Object);
        Harness.RunUntil(() => guild != null);
        Player.Instance.UserState.Summary.GuildId = guild.Id; // as UIGuild_Create's answer sets it
        board.ShowGuild(guild.Id, true);
        Assert.Equal(new[] { me + ":" + rating }, Rows(board));
        tab.leaderboardName = "guild";
        tab.OnShow();
        Assert.Equal(new[] { guild.Id + ":" + rating }, Rows(board));
        Assert.Equal("1. " + rating, Pinned(board));
    }

    [Fact]
    public void LeaguePanelShowsTheLeaguesBoardOfTodayAndOfAnEarlierDay()
    {
        // On the first day of a league week a rival gains 16 and the player 6; on the second the player gains 11.
        Harness.NewServer();
        long start = TelreVo.Server.Store.NextWeeklyReset(DateTime.UtcNow.Ticks) + TimeSpan.TicksPerHour;
        TelreVo.Server.Store.ClockOffset = start - DateTime.UtcNow.Ticks;
        try
        {
            Harness.HomeWorld();
            string me = Player.Instance.UserState.Dto.Id;
            Account rival = Account.Create();
            rival.Raid(Account.Create().Id, new EndBattle { NumStars = 3 });
            Account.Engine.Raid(Account.Create().Id, new EndBattle { NumStars = 1 });
            TelreVo.Server.Store.ClockOffset += TimeSpan.TicksPerDay;
            Account.Engine.Raid(Account.Create().Id, new EndBattle { NumStars = 2 });
            // The next login brings the player's league, its day and the day's change.
            Player.Instance.InitializeFromServerLocal(Account.Call<GetPlayerResponseDto>(done => Connection.Instance.Server.GetPlayer(null, done)));
            PlayerSummaryDto summary = Player.Instance.UserState.Summary;
            Assert.Equal(new object[] { "league0", 1, 11, 17 }, new object[] { summary.League, summary.LeagueDay, summary.DailyRatingDelta, summary.WeeklyRatingDelta });

            // UIRankings' league page (UILeaguePanel.OnShow), then its day arrow back (OnSelectDay) and the
            // weekly toggle (UILeaderboard.OnSelectId).
            UILeaderboard board = Rankings();
            UILeaguePanel panel = GUIController.Instance.RankingsWindow.leaguePanel;
            panel.OnShow();
            Assert.Equal(new[] { me + ":11", rival.Id + ":0" }, Rows(board).Take(2));
            Assert.Equal("1. +11", Pinned(board));
            Assert.True(panel.daySelection.activeSelf && panel.btnDayLeft.activeSelf() && !panel.btnDayRight.activeSelf());
            Scene.Click(panel.btnDayLeft);
            Assert.Equal("0_daily", board.leaderboardId);
            Assert.Equal(new[] { rival.Id + ":16", me + ":6" }, Rows(board).Take(2));
            Assert.Equal("2. +6", Pinned(board));
            Assert.True(!panel.btnDayLeft.activeSelf() && panel.btnDayRight.activeSelf());
            Scene.Click(board.btnSelectLocal);
            Assert.Equal(new[] { me + ":17", rival.Id + ":16" }, Rows(board).Take(2));
        }
        finally
        {
            TelreVo.Server.Store.ClockOffset = 0;
        }
    }

    [Fact]
    public void FriendsBoardsAreBuiltFromTheFriendsSummaries()
    {
        // A friend whose Game Center id is linked to the account, then the player on another device.
        Harness.Home();
        string friendGc = "G:" + Guid.NewGuid();
        string friendId = Player.Instance.UserState.Summary.PlayerId;
        bool linked = false;
        Connection.Instance.Server.LinkGameCenter(GameCenter.Instance.GameCenterIdToServerId(friendGc),
            Connection.Instance.Password, response => linked = true);
        Harness.RunUntil(() => linked);
        Harness.HomeWorld();
        PlayerSummaryDto me = Player.Instance.UserState.Summary;

        // The server finds the friends by the ids UIFriendsLeaderboard sends (Game Center ids hashed).
        GetFriendsPlayerSummaryResponseDto friends = null;
        Connection.Instance.Server.GetFriendsPlayerSummaries(null, null,
            new List<string> { GameCenter.Instance.GameCenterIdToServerId(friendGc) },
            response => friends = (GetFriendsPlayerSummaryResponseDto)response.Object, error => true);
        Harness.RunUntil(() => friends != null);
        Assert.Equal(friendId, friends.PlayerSummaries.Single().PlayerId);

        // UIFriendsLeaderboard.Reload: nobody is signed in to a social network here, so both boards hold the player
        // alone, and the page hides the board again once drawn; the player's pinned row keeps what was drawn. The
        // all-time board an earlier visit stored keeps his best rating.
        var best = new PlayerSummaryDto { PlayerId = me.PlayerId, Name = me.Name, Rating = me.Rating + 100, Level = 1 };
        LeaderboardHelper.UpdateLeaderboard(AllTime, 1, new List<PlayerSummaryDto> { best }, string.Empty);
        Scene.Home().OnFriendsClick(null); // the friends page's OnShow reloads its boards
        UIFriendsLeaderboard page = GUIController.Instance.FriendsWindow.leaderboard;
        var pinned = GUIController.Instance.leaderboard.rankingList.playerRankAnchor;
        Func<LeaderboardDto.Entry> shown = () => pinned.GetComponentsInChildren<UILeaderboard_RankingListItem>(true).Select(r => r.Entry).SingleOrDefault();
        Harness.RunUntil(() => shown() != null);
        Assert.Equal(me.Rating, shown().Rating);
        // OnSelectCategory draws the chosen board.
        page.OnSelectCategory(page.btnSelectAllTime);
        Assert.Equal(best.Rating, shown().Rating);

        // The connect button tapped twice while the sign-in is pending: the second tap stops the first tap's wait
        // for the friends lists, so the friends are asked for once.
        Harness.TakeLog();
        Scene.Click(page.btnFb);
        Scene.Click(page.btnFb);
        for (int frame = 0; frame < 90; frame++)
            StandIn.RunFrame();
        Assert.Single(Regex.Matches(Harness.TakeLog(), "Exited wait state"));
    }

    [Fact]
    public void CurrentBoardRanksByRatingAndRemembersEachPlayersFirstRank()
    {
        Harness.NewEngine();
        var summaries = new List<PlayerSummaryDto> { Summary("a", 100), Summary("b", 300), Summary("c", 200) };
        GetLeaderboardResponseDto first = LeaderboardHelper.UpdateAndSaveLeaderboard(Current, 10, summaries, string.Empty);
        Assert.Equal("b:300@0 c:200@1 a:100@2", Ranking(first.Leaderboard));
        Assert.Equal("name b", first.PlayerDetails[0].Name);

        summaries[0].Rating = 400;
        summaries.Add(Summary("d", 150));
        LeaderboardDto second = LeaderboardHelper.UpdateLeaderboard(Current, 10, summaries, string.Empty);
        Assert.Equal("a:400@2 b:300@0 c:200@1 d:150@3", Ranking(second));
        Assert.Equal(Ranking(second), Ranking(LeaderboardHelper.GetLeaderboardDto(Current)));
    }

    [Fact]
    public void AllTimeBoardKeepsEachPlayersBestAndDropsDeletedPlayers()
    {
        Harness.NewEngine();
        LeaderboardHelper.UpdateLeaderboard(AllTime, 10, new List<PlayerSummaryDto> { Summary("a", 300), Summary("b", 200) }, string.Empty);
        LeaderboardDto lower = LeaderboardHelper.UpdateLeaderboard(AllTime, 10,
            new List<PlayerSummaryDto> { Summary("a", 100), Summary("b", 250) }, string.Empty);
        Assert.Equal("a:300@0 b:250@1", Ranking(lower));

        LeaderboardDto deleted = LeaderboardHelper.UpdateLeaderboard(AllTime, 10, new List<PlayerSummaryDto> { Summary("a", 500) }, string.Empty);
        Assert.Equal("a:500@0", Ranking(deleted));
    }

    [Fact]
    public void FullBoardStopsAtItsLowestRatingAndKeepsOnlyTheBest()
    {
        Harness.NewEngine();
        var sorted = new List<PlayerSummaryDto> { Summary("a", 400), Summary("b", 300), Summary("c", 200), Summary("d", 100) };
        var board = new LeaderboardCurrent(LeaderboardHelper.CreateLeaderboardDto(Current), string.Empty, 2);
        int added = 0;
        foreach (PlayerSummaryDto summary in sorted)
        {
            if (board.IsDoneAdding(summary.Rating))
                break;
            board.Add(summary);
            added++;
        }
        Assert.Equal(2, added);
        Assert.False(board.IsDoneAdding(300)); // a tie could still place

        var unsorted = new List<PlayerSummaryDto> { Summary("d", 100), Summary("a", 400), Summary("b", 300) };
        Assert.Equal("a:400@0 b:300@1", Ranking(LeaderboardHelper.UpdateLeaderboard(Current, 2, unsorted, string.Empty)));
        Assert.Null(LeaderboardHelper.UpdateAndSaveLeaderboard("__lb_friends", 2, unsorted, string.Empty));
    }

    [Fact]
    public void BoardsResetOnceTheirStoredResetDateHasPassed()
    {
        string past = DateTime.UtcNow.AddSeconds(-1).ToIso8601String(), next = DateTime.UtcNow.AddDays(1).ToIso8601String();
        Harness.NewEngine();
        var summaries = new List<PlayerSummaryDto> { Summary("a", 100, 5), Summary("b", 300, 7) };
        LeaderboardHelper.UpdateLeaderboard(Current, 10, summaries, string.Empty);
        summaries[0].Rating = 500;
        // Each board keeps its own reset date; the friends page updates all-time first, then current.
        LeaderboardHelper.UpdateLeaderboard(AllTime, 10, summaries, past);
        Assert.Equal("a:500@1 b:300@0", Ranking(LeaderboardHelper.UpdateLeaderboard(Current, 10, summaries, past)));
        LeaderboardDto allTime = LeaderboardHelper.UpdateLeaderboard(AllTime, 10, summaries, next);
        LeaderboardDto current = LeaderboardHelper.UpdateLeaderboard(Current, 10, summaries, next);

        // Current: the season's wins are cleared and the ranks counted again from the ratings.
        Assert.Equal("a:500@0 b:300@1", Ranking(current));
        Assert.All(current.Entries, e => Assert.Equal(0, e.AttacksWon));
        // All-time: the wins stay.
        Assert.Equal(new[] { 5, 7 }, allTime.Entries.Select(e => e.AttacksWon).OrderBy(w => w));
    }

    [Fact]
    public void LeagueBoardsRankTheDailyAndWeeklyChange()
    {
        var summaries = new List<PlayerSummaryDto> { Summary("a", 900, 9), Summary("b", 100, 1) };
        summaries[0].DailyRatingDelta = 5; summaries[0].WeeklyRatingDelta = 50; summaries[0].DailyAttacksWon = 1;
        summaries[1].DailyRatingDelta = 20; summaries[1].WeeklyRatingDelta = 10; summaries[1].DailyAttacksWon = 2;

        var daily = new LeaderboardLeagueDaily(LeaderboardHelper.CreateLeaderboardDto("1_daily"), string.Empty, 10);
        summaries.ForEach(s => daily.Add(s));
        daily.Process();
        Assert.Equal("b:20@0 a:5@1", Ranking(daily.NewLeaderboard));
        Assert.Equal(new[] { 2, 1 }, daily.NewLeaderboard.Entries.Select(e => e.AttacksWon));
        Assert.All(daily.NewLeaderboard.Entries, e => Assert.Equal(2000, e.EntryDate.FromIso8601String().Year));
        daily = new LeaderboardLeagueDaily(daily.NewLeaderboard, string.Empty, 10);
        daily.Reset();
        Assert.All(daily.NewLeaderboard.Entries, e => Assert.Equal(0, e.Rating));

        var weekly = new LeaderboardLeagueWeekly(LeaderboardHelper.CreateLeaderboardDto("0_weekly"), string.Empty, 10);
        summaries.ForEach(s => weekly.Add(s));
        weekly.Process();
        Assert.Equal("a:50@0 b:10@1", Ranking(weekly.NewLeaderboard));
        Assert.Equal(new[] { 9, 1 }, weekly.NewLeaderboard.Entries.Select(e => e.AttacksWon));
        weekly = new LeaderboardLeagueWeekly(weekly.NewLeaderboard, string.Empty, 10);
        weekly.Reset();
        Assert.Equal("a:50@0 b:10@1", Ranking(weekly.NewLeaderboard));
    }
}
