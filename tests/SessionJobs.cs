/*
 * Tests for account binding through GameCenter, server keep-alive and maintenance reporting,
 * server-status errors, the inactivity disconnect and the settings panel, run against the
 * harness's local GameServer. Each test starts from Harness.Home or HomeWorld. It drives the
 * client with Account.Call, StandIn.RunFrame and Harness.RunUntil, then reads the outcome from the
 * state managers or from the log that Harness.TakeLog drains. The helpers Validate,
 * CheckMaintenance and ExpectError change server fields and restore them in finally blocks, so a
 * timed-out wait doesn't leave later tests running against maintenance or version limits.
 */
using System;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;
using TelreVo.Server;
using UnityEngine;
using Xunit;

/// <summary>Account, session and settings.</summary>
public class SessionJobs
{
    /// <summary>Validates the id as GameCenter does after a sign-in; returns the log until the answer is handled.</summary>
    static string Validate(string gameCenterId)
    {
        // Draining the log first means the returned text holds only what this validation produced.
        Harness.TakeLog();
        GameCenter.Instance.ValidateGameCenter(gameCenterId);
        // Requests are answered in order: once this one is, the validation's handler is posted.
        Account.Call<KeepAliveResponseDto>(cb => Connection.Instance.Server.KeepAlive(cb));
        // One frame lets the posted validation handler run before the log is read.
        StandIn.RunFrame();
        return Harness.TakeLog();
    }

    [Fact]
    public void GameCenterSignsNobodyInThenValidateAndLinkBindTheAccount()
    {
        Harness.Home();
        GameCenter.Instance.Authenticate();
        // Five frames give authentication time to settle. With nobody signed in, the player stays
        // unauthenticated and no server lookup is logged.
        for (int i = 0; i < 5; i++)
        {
            StandIn.RunFrame();
        }
        Assert.False(GameCenter.Instance.IsPlayerAuthenticated());
        Assert.DoesNotContain("getplayerbygamecenter", Harness.TakeLog());

        // Each id comes from a fresh GUID, so it has never been linked to any account on the
        // server.
        string gcId = GameCenter.Instance.GameCenterIdToServerId("G:" + Guid.NewGuid());
        // Before the link, validation leaves Linked false. After LinkGameCenter answers
        // GameCenterLinked, the same id validates as linked.
        Validate(gcId);
        Assert.False(GameCenter.Instance.Linked);

        var link = Account.Call<LinkGameCenterResponseDto>(cb => Connection.Instance.Server.LinkGameCenter(gcId, Connection.Instance.Password, cb));
        Assert.Equal(OperationStatus.GameCenterLinked, link.Status);
        Validate(gcId);
        Assert.True(GameCenter.Instance.Linked);

        // keepDevice restarts with the same device, so the GameCenter id is read back from the
        // stored user state.
        Harness.Home(keepDevice: true);
        Assert.Equal(gcId, Player.Instance.UserState.GameCenterId);
    }

    [Fact]
    public void AccountBoundToAnotherGameCenterIdCannotSwitch()
    {
        Harness.Home();
        string gcId = GameCenter.Instance.GameCenterIdToServerId("G:" + Guid.NewGuid());
        Account.Call<LinkGameCenterResponseDto>(cb => Connection.Instance.Server.LinkGameCenter(gcId, Connection.Instance.Password, cb));

        // A second fresh id, different from the one already bound, makes the validation end in
        // ErrorGameState with the account-switch reboot.
        string log = Validate(GameCenter.Instance.GameCenterIdToServerId("G:" + Guid.NewGuid()));
        Assert.False(GameCenter.Instance.Linked);
        Assert.IsType<ErrorGameState>(GameStateManager.Instance.CurrentGameState);
        Assert.Contains("On error reboot: Account switch failed", log);
    }

    [Fact]
    public void KeepAliveReachesTheServerAndMaintenanceTicksReachThePlayer()
    {
        World world = Harness.HomeWorld();
        Harness.TakeLog();
        string log = string.Empty;
        Connection.Instance.Server.EnableKeepAliveTimer(true, TimeSpan.FromMilliseconds(100));
        // TakeLog empties the log on each check, so the text is appended across iterations and a
        // keepalive line from any frame counts.
        Harness.RunUntil(() => (log += Harness.TakeLog()).Contains("[Server] keepalive"));
        // The timer is switched off so the maintenance checks below make their own server calls.
        Connection.Instance.Server.EnableKeepAliveTimer(false, TimeSpan.Zero);

        // Raids stay open two hours before; the warnings are scheduled as the game resigns.
        Assert.True(CheckMaintenance(world, DateTime.UtcNow.AddHours(2)));
        Harness.TakeLog();
        Notifier.Update();
        string[] lines = Harness.TakeLog().Split('\n');
        // Maintenance two hours out schedules exactly three maintenance-soon notifications.
        Assert.Equal(3, Array.FindAll(lines, l => l.Contains("msg=MSG_GEN_MAINTENANCE_SOON_TEXT")).Length);

        // Five minutes before, raids are refused with a countdown; once the server reports none, they open again.
        Scene.Home();
        // Two minutes before the start is inside the refusal window, so the check fails. Clearing
        // the report on the next line lets it pass.
        Assert.False(CheckMaintenance(world, DateTime.UtcNow.AddMinutes(2)));
        Assert.True(CheckMaintenance(world, null));
    }

    /// <summary>Lets the server report maintenance from start (none when null), then asks the attack selection.</summary>
    static bool CheckMaintenance(World world, DateTime? start)
    {
        Harness.Server.MaintenanceStart = start;
        // The end is set one hour after the start, and both are null when start is null.
        Harness.Server.MaintenanceEnd = start?.AddHours(1);
        try
        {
            // Flushing a command makes a server round trip. The wait ends once the player's
            // MaintenanceTicks equal start's ticks, or 0 when start is null.
            world.FlushCommands(new TutorialAdvanceCommandDto { Step = 17 }, world.Clock.Ticks);
            Harness.RunUntil(() => Player.Instance.MaintenanceTicks == (start?.Ticks ?? 0));
        }
        finally
        {
            // Reset in finally so a failed wait cannot leave maintenance reported for later tests.
            Harness.Server.MaintenanceStart = null;
            Harness.Server.MaintenanceEnd = null;
        }
        // The server fields are already cleared here, so the check depends only on the ticks the
        // player stored.
        return UIAttackSelection.CheckMaintenanceWarning();
    }

    /// <summary>
    /// Each DRSTATUS word the server sends on a call ends in its own error state: maintenance,
    /// forced update, outdated server and a newer login from another device.
    /// </summary>
    [Fact]
    public void ServerStatesReachTheirErrorStates()
    {
        GameServer server = Harness.Server;
        // Maintenance began a minute ago and lasts an hour. The expected text ends with the
        // server's message.
        ExpectError("MSG_GEN_ERROR_POP_UP_SERVER_MAINTENANCE |  | Back soon", () =>
            {
                server.MaintenanceStart = DateTime.UtcNow.AddMinutes(-1);
                server.MaintenanceEnd = DateTime.UtcNow.AddHours(1);
                server.MaintenanceMessage = "Back soon";
            },
            () => { server.MaintenanceStart = null; server.MaintenanceEnd = null; server.MaintenanceMessage = null; });
        // The minimum version is one above the client's version. The reset to int.MinValue admits
        // every version.
        ExpectError("MSG_GEN_ERROR_POP_UP_WRONG_CLIENT_VERSION",
            () => server.MinClientVersion = GameDataCommon.Version + 1, () => server.MinClientVersion = int.MinValue);
        // The maximum version is one below the client's version. The reset to int.MaxValue admits
        // every version.
        ExpectError("MSG_GEN_ERROR_POP_UP_SERVER_MAINTENANCE_CLIENT_NEW",
            () => server.MaxClientVersion = GameDataCommon.Version - 1, () => server.MaxClientVersion = int.MaxValue);
        // The other login changes no server field, so there is nothing to reset.
        ExpectError("MSG_GEN_MULTIPLE_LOGIN_OLD_DEVICE", LogInFromAnotherDevice, () => { });
    }

    /// <summary>
    /// Sets the server state, makes one keep-alive call and waits for ErrorGameState. It then
    /// resets the state and requires the reboot message with the given text in the log.
    /// </summary>
    static void ExpectError(string message, Action set, Action reset)
    {
        Harness.Home();
        Harness.TakeLog();
        set();
        try
        {
            Connection.Instance.Server.KeepAlive(response => { });
            Harness.RunUntil(() => GameStateManager.Instance.CurrentGameState is ErrorGameState);
        }
        finally
        {
            reset();
        }
        string log = Harness.TakeLog();
        // The log is the failure message, so a mismatch shows what was actually logged.
        Assert.True(log.Contains("On error reboot: " + message), log);
    }

    static void LogInFromAnotherDevice()
    {
        // A second client on its own GameObject points at the same server. Its keep-alive timer is
        // off, so it makes only the authenticate call.
        ServiceClient other = new GameObject("OtherDevice").AddComponent<ServiceClient>();
        other.Initialize(Harness.Server.BaseUrl, 0, null, TimeSpan.FromHours(1));
        other.EnableKeepAliveTimer(false, TimeSpan.Zero);
        Account.Call<AuthenticateUserResponse>(cb => other.Authenticate(Connection.Instance.Username, string.Empty,
            Connection.Instance.Password, GameDataCommon.Version, cb, null));
    }

    [Fact]
    public void InactivityEndsTheSessionUnlessKeptAlive()
    {
        Harness.Home();
        InputManager input = Scene.Make<InputManager>(0, i => i.enabled = false); // its Start needs the scene's camera
        input.KeepAlive();
        // After the keep-alive, the clock advances one second short of the limit.
        StandIn.RunFrame(InputManager.InactivityLimitSec - 1f);
        input.GameStateUpdate(0f);
        GameStateManager.Instance.OnApplicationDidBecomeActive("alert"); // a resume counts as activity
        // Another near-limit stretch passes. It totals over the limit since the keep-alive, but
        // the resume reset the count, so no error follows.
        StandIn.RunFrame(InputManager.InactivityLimitSec - 1f);
        input.GameStateUpdate(0f);
        StandIn.RunFrame();
        Assert.IsNotType<ErrorGameState>(GameStateManager.Instance.CurrentGameState);

        // Two more seconds put the time since the resume at the limit plus one, so the next update
        // disconnects.
        StandIn.RunFrame(2f);
        input.GameStateUpdate(0f);
        StandIn.RunFrame();
        Assert.IsType<ErrorGameState>(GameStateManager.Instance.CurrentGameState);
        Assert.Contains("On error reboot: MSG_GEN_ERROR_POP_UP_AUTO_DISCONNECTED", Harness.TakeLog());
    }

    [Fact]
    public void SettingsShowThePlayerIdSwitchMusicAndLanguageAndOpenTheSupportPage()
    {
        Harness.HomeWorld();
        UISetting settings = Scene.Home().setting;
        // The id is fetched straight from the server, so the panel is compared with the server's
        // value.
        string userId = Account.Call<GetUserIdResponseDto>(cb => Connection.Instance.Server.GetUserId(cb)).UserId;
        UIMain.Instance.OnSettingClick(null);
        // Music is on, so only the Off button is enabled.
        Assert.True(settings.musicOffBtn.Enabled && !settings.musicOnBtn.Enabled);
        // The HUD's update, run by GamePlayGameState.Update each frame, polls for the id the server gives.
        Harness.RunUntil(() => { InputManager.Instance.GameStateUpdate(0.1f); return settings.playerId.GetText() == userId; });

        settings.OnMusicClicked(settings.musicOffBtn);
        Assert.True(settings.musicOnBtn.Enabled && !settings.musicOffBtn.Enabled);
        settings.OnSupportClicked(null);
        Assert.Contains("[Application] OpenURL " + Connection.Instance.HomePageEn, Harness.TakeLog());

        // Japanese picked, the panel closed and the change confirmed: stored, then the game restarts.
        settings.langSelection.Select((int)Localization.eLanguages.JPN);
        settings.OnClose(settings.closeBtn);
        UIMain.Instance.messageBox.OnOK(UIMain.Instance.messageBox.btnOkay);
        string log = string.Empty;
        // The log is appended until the Boot reload appears, since each TakeLog empties it.
        Harness.RunUntil(() => (log += Harness.TakeLog()).Contains("[Application] LoadLevel Boot"));
        Harness.Home(keepDevice: true);

        Assert.Equal(Localization.eLanguages.JPN, GameData.Instance.data.Localization.Language);
        Assert.False(bool.Parse(Preferences.Instance.Get(Preferences.ePreferences.music)));
        // A fresh UISetting after the restart picks the support page for the stored Japanese
        // language.
        new GameObject("Setting").AddComponent<UISetting>().OnSupportClicked(null);
        Assert.Contains("[Application] OpenURL " + Connection.Instance.HomePageJp, Harness.TakeLog());
        Assert.NotEqual(Connection.Instance.HomePageEn, Connection.Instance.HomePageJp);
    }

    [Fact]
    public void FirstStartTakesTheDeviceLanguageAndCountry()
    {
        Harness.NewEngine();
        // A DR_Language preference of "ko" is saved before the first Home. The stored language
        // then comes out Korean and the country "SG".
        PlayerPrefs.SetString("DR_Language", "ko");
        PlayerPrefs.Save();
        Harness.Home(keepDevice: true);
        Assert.Equal(Localization.eLanguages.KOR, GameData.Instance.data.Localization.Language);
        Assert.Equal("SG", Player.Instance.UserState.Summary.Country);
    }
}
