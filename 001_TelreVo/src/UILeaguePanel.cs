/*
 * Panel for stepping through league days; it reloads the shared leaderboard for the chosen day.
 * OnShow starts from the player summary's current league day. OnSelectDay clamps the day, updates
 * the arrows and label, and calls Refresh, which reinitializes and reshows the leaderboard. The
 * day selector is shown only for leaderboard ids containing "daily" when the player has a league.
 * The same check is repeated in OnPreGetLeaderboard, which is subscribed to a static event on
 * UILeaderboard.
 */
using System;
using TelreVo.Ninja;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using UnityEngine;
using TelreVo;
using TelreVo.Ninja.GameData;

public class UILeaguePanel : UIPanel
{
    public GameObject daySelection;
    public UITextMeshShadow dayLabel;
    public UIButton btnDayLeft;
    public UIButton btnDayRight;
    private int day;

    public override void Awake()
    {
        base.Awake();
    }

    public override void Start()
    {
        UniversalLogger.LogInfo("[UILeaguePanel] Start");
        base.Start();

        // Removing before adding keeps a single handler per button.
        btnDayLeft.evClick -= OnSelectDay;
        btnDayRight.evClick -= OnSelectDay;

        btnDayLeft.evClick += OnSelectDay;
        btnDayRight.evClick += OnSelectDay;
    }

    public override void OnShow()
    {
        UniversalLogger.LogInfo("[UILeaguePanel][OnShow]");
        
        PlayerSummaryDto Summary = Player.Instance.UserState.Summary;

        day = Summary.LeagueDay;
        // Passing the right button with day equal to LeagueDay asks for LeagueDay + 1, which the
        // clamp brings back to LeagueDay. So this only refreshes for the current day, e.g. day 4
        // stays 4.
        OnSelectDay(btnDayRight);

        // The event is static and outlives this panel. Removing first stops repeated OnShow calls
        // from stacking handlers; OnDestroy and OnCancel unsubscribe.
        UILeaderboard.evPreGetLeaderboard -= OnPreGetLeaderboard;
        UILeaderboard.evPreGetLeaderboard += OnPreGetLeaderboard;
    }

    void OnDestroy()
    {
        UILeaderboard.evPreGetLeaderboard -= OnPreGetLeaderboard;
    }

    public void OnCancel()
    {
        UILeaderboard.evPreGetLeaderboard -= OnPreGetLeaderboard;
    }

    private void OnSelectDay(object sender)
    {
        PlayerSummaryDto Summary = Player.Instance.UserState.Summary;

        bool dec = object.ReferenceEquals(sender, btnDayLeft);
        // Day stays within 0..LeagueDay. The left arrow hides at day 0, the right arrow hides at
        // the current day, and the label shows day + 1 as a 1-based count.
        day = DrUtils.Clamp((dec) ? day - 1 : day + 1, 0, Summary.LeagueDay);

        btnDayLeft.SetActive(day != 0);
        btnDayRight.SetActive(day != Summary.LeagueDay);

        var loc = GameData.Instance.data.Localization;
        String fmt = loc.Get(eLocalizationId.MSG_GEN_DAY_COUNTER);
        dayLabel.SetText(String.Format(fmt, day + 1));

        Refresh();
    }

    private void Refresh()
    {
        PlayerSummaryDto Summary = Player.Instance.UserState.Summary;

        UILeaderboard leaderboard = GUIController.Instance.leaderboard;
        leaderboard.InitializeLeague(Summary.League, day);

        daySelection.SetActive(leaderboard.leaderboardId.Contains("daily") && !String.IsNullOrEmpty(Summary.League));
        leaderboard.OnShow();
    }

    void OnPreGetLeaderboard(UILeaderboard leaderboard)
    {
        // Unity's overloaded null check catches a destroyed panel still subscribed to the static
        // event; a hidden panel is ignored too.
        if (this == null || null == gameObject || !gameObject.activeSelf)
        {
            return;
        }
        
        PlayerSummaryDto Summary = Player.Instance.UserState.Summary;
        daySelection.SetActive(leaderboard.leaderboardId.Contains("daily") && !String.IsNullOrEmpty(Summary.League));
    }
}
