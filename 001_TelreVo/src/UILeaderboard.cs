/*
 * Drives a leaderboard panel. One of the Initialize entry points sets up the ranking list and four
 * toggle buttons. OnShow or a button click then sets leaderboardName, leaderboardCategory and
 * leaderboardId, and GetLeaderboard sends those three to the server. Input stays locked from the
 * request until a response or error callback re-enables it on the Unity thread. A successful
 * response goes to the ranking list and sets the countdown end, which Update redraws each frame.
 * Button names double as the query values, so an Initialize call must come before OnShow.
 */
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;
using TelreVo.Ninja.Net;
using TelreVo.Extensions;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UILeaderboard : UIEntity
{
	// Controls
	public UILeaderboard_RankingList rankingList;
	/// <summary>
	/// The Global/Local pair selects leaderboardId and the AllTime/Current pair selects
	/// leaderboardCategory; each button's name is the value sent, and the Initialize methods rename
	/// them.
	/// </summary>
	public UIBorderToggleButton btnSelectGlobal;
	public UIBorderToggleButton btnSelectLocal;
	public UIBorderToggleButton btnSelectAllTime;
	public UIBorderToggleButton btnSelectCurrent;
	public UITextMeshShadow countdownLabel;
	public UITextMeshShadow daysLabel;
	public UITextMeshShadow hrsLabel;
	public UITextMeshShadow minsLabel;
	public UITextMeshShadow secsLabel;
	
	public UITextMeshShadow tipLabel;
	/// <summary>
	/// Tip ids for the global or local board; they stay MSG_NULL when the caller of Initialize
	/// passes none.
	/// </summary>
	public eLocalizationId tipGlobal;
	public eLocalizationId tipLocal;
	
	public UITextMeshShadow centerMessageLabel;

	// Runtime
	public string leaderboardName;
	public string leaderboardId;
	public string leaderboardCategory;
	/// <summary>
	/// Kept so GetLeaderboard can reapply it to the ranking list before every request.
	/// </summary>
	private bool showRewardInfo;
	
	public delegate void LeaderboardEventHandler(UILeaderboard leaderboard);
	
	/// <summary>
	/// Raised just before the server call, only for requests that pass the refresh and name checks.
	/// </summary>
	public static event LeaderboardEventHandler evPreGetLeaderboard;

	/// <summary>
	/// Parent recorded by UpdatePosition so that a later call with null can move the panel back.
	/// </summary>
	public Transform prevParent;
	public GameObject countdown;
	/// <summary>
	/// Countdown end time in ticks, compared against World.Instance.Clock.Ticks in UpdateCountdown.
	/// </summary>
	private long countdownEndTicks;
	
	/// <summary>
	/// Static, so it affects every instance; when false, GetLeaderboard clears the list and returns
	/// without contacting the server.
	/// </summary>
	public static bool enableRefresh = true;
	
	/// <summary>
	/// False while a request is in flight, so the selection handlers ignore clicks until a callback
	/// restores it.
	/// </summary>
	private bool isInputEnabled = true;
	
	public override void Awake()
	{
		base.Awake();
	}

	public override void Start()
	{
		base.Start();
		
		isInputEnabled = true;
	}

	public void Update()
	{
		UpdateCountdown();
	}

	/// <summary>
	/// Reparents the panel and snaps it to the new parent's world position; null means the parent
	/// recorded by the previous call. Because prevParent is overwritten each time, two null calls
	/// in a row swap back and forth between the last two parents.
	/// </summary>
	public void UpdatePosition(Transform parent)
	{
		if( null == parent )
		{
			parent = prevParent;
		}
		
		prevParent = transform.parent;

		transform.position = parent.position;
		transform.parent = parent;
	}

	/// <summary>
	/// Handler for the Global/Local pair: untoggles both, toggles the clicked one, takes its name
	/// as leaderboardId and refetches.
	/// </summary>
	public void OnSelectId(object sender)
	{
		if (!isInputEnabled)
		{
			return;
		}
		
		EnableButton(btnSelectGlobal, false);
		EnableButton(btnSelectLocal, false);

		UIBorderToggleButton button = (UIBorderToggleButton)sender;
		EnableButton(button, true);
		leaderboardId = button.name;
		
		tipLabel.SetText(IsLocalLeaderboard() ? tipLocal : tipGlobal);
		
		var localization = GameData.Instance.data.Localization;
		// League ids end in _daily or _weekly (see InitializeLeague), so a substring test picks
		// the timer header; any other id leaves the label unchanged.
		if (leaderboardId.Contains("daily"))
		{
			countdownLabel.SetText(localization.Get(eLocalizationId.MSG_GEN_LEAGUE_DAILY_TIMER_RANKINGS));
		}
		else if (leaderboardId.Contains("weekly"))
		{
			countdownLabel.SetText(localization.Get(eLocalizationId.MSG_GEN_LEAGUE_WEEKLY_TIMER_RANKINGS));
		}

		GetLeaderboard();
	}

	/// <summary>
	/// Handler for the AllTime/Current pair; the clicked button's name becomes leaderboardCategory
	/// before refetching.
	/// </summary>
	public void OnSelectCategory(object sender)
	{
		if (!isInputEnabled)
		{
			return;
		}
		
		EnableButton(btnSelectAllTime, false);
		EnableButton(btnSelectCurrent, false);
		
		UIBorderToggleButton button = (UIBorderToggleButton)sender;
		EnableButton(button, true);
		leaderboardCategory = button.name;

		GetLeaderboard();
	}

	public void ShowGuild(string guildId, bool showYourself)
	{
		Initialize("guild", true, false, true, showYourself);

		// The guild id is also written to btnSelectGlobal.name because SetDefaultState, run by
		// OnShow, copies leaderboardId from that button.
		leaderboardId = guildId;
		btnSelectGlobal.name = guildId;
		
		OnShow();
		// The region buttons are hidden only after OnShow, which has already started the fetch.
		btnSelectGlobal.SetActive(false);
		btnSelectLocal.SetActive(false);
	}

	/// <summary>
	/// League view: the Global/Local pair becomes Daily/Weekly. The daily id is built from the day,
	/// e.g. day 3 gives "3_daily", and the weekly id is "0_weekly". The category row is hidden and
	/// set to current.
	/// </summary>
	public void InitializeLeague(string league, int day)
	{
		Initialize(
			league, 
			false,
			true, 
			false, 
			true, 
			eLocalizationId.MSG_GEN_TIP_LEAGUE_DAILY_RANKINGS, 
			eLocalizationId.MSG_GEN_TIP_LEAGUE_WEEKLY_RANKINGS);
		rankingList.showDeltaRating = true;

		var localization = GameData.Instance.data.Localization;
		
		// With no league, the list is hidden and a message shown instead, but ids are still filled
		// so that a later fetch has a name, id and category.
		if (string.IsNullOrEmpty(league))
		{
			rankingList.SetActive(false);

			leaderboardName = "league0";
			leaderboardId = "0_weekly";
			leaderboardCategory = "current";

			btnSelectGlobal.name = leaderboardId;
			
			btnSelectGlobal.SetActive(false);
			btnSelectLocal.SetActive(false);
			btnSelectAllTime.SetActive(false);
			btnSelectCurrent.SetActive(false);
			
			centerMessageLabel.SetActive(true);
			centerMessageLabel.SetText(localization.Get(eLocalizationId.MSG_GEN_LEAGUE_NO_JOIN));
			return;
		}

		btnSelectGlobal.SetText(localization.Get(eLocalizationId.MSG_GEN_LEAGUE_DAILY_BTN));
		btnSelectLocal.SetText(localization.Get(eLocalizationId.MSG_GEN_LEAGUE_WEEKLY_BTN));

		countdownLabel.SetText(localization.Get(eLocalizationId.MSG_GEN_LEAGUE_DAILY_TIMER_RANKINGS));

		var dayStr = day.ToString();
		leaderboardId = dayStr + "_daily";
		leaderboardCategory = "current";
		btnSelectGlobal.name = leaderboardId;
		btnSelectLocal.name = "0_weekly";
		// SetDefaultState later copies btnSelectCurrent.name into leaderboardCategory, so an
		// OnShow after this call sends an empty category.
		btnSelectAllTime.name = string.Empty;
		btnSelectCurrent.name = string.Empty;
		
		btnSelectAllTime.SetActive(false);
		btnSelectCurrent.SetActive(false);
	}

	/// <summary>
	/// Top-guilds view: the ranking list runs in guild mode and the region buttons are hidden.
	/// </summary>
	public void InitializeTopGuilds()
	{
		Initialize("guild", true, false, false, true, eLocalizationId.MSG_GEN_TIP_GUILD_RANKINGS);
		rankingList.isGuildDetails = true;
		
		btnSelectGlobal.SetActive(false);
		btnSelectLocal.SetActive(false);
	}

	/// <summary>
	/// Resets every shared setting so a panel reused across tabs carries nothing over: list flags,
	/// countdown, center message, button names, labels and toggle states. Each handler is removed
	/// before it is added, so every button keeps exactly one subscription however many times this
	/// runs.
	/// </summary>
	public void Initialize(
		string name, 
		bool showTroopsInfo, 
		bool showRewardInfo, 
		bool showActionListBg, 
		bool showYourself,
		eLocalizationId globalTip = eLocalizationId.MSG_NULL,
		eLocalizationId localTip = eLocalizationId.MSG_NULL)
	{
		var localization = GameData.Instance.data.Localization;
		
		leaderboardName = name;
		this.showRewardInfo = showRewardInfo;
		
		rankingList.SetActive(true);
		rankingList.showDeltaRating = false;
		rankingList.isGuildDetails = false;
		
		countdown.SetActive(false);
		countdownLabel.SetText(localization.Get(eLocalizationId.MSG_GEN_RANKINGS_TIMER_HEADER));
		
		tipLabel.SetActive(true);
		
		tipGlobal = globalTip;
		tipLocal = localTip;
		
		centerMessageLabel.SetActive(false);

		btnSelectGlobal.evClick -= OnSelectId;
		btnSelectLocal.evClick -= OnSelectId;
		btnSelectAllTime.evClick -= OnSelectCategory;
		btnSelectCurrent.evClick -= OnSelectCategory;

		btnSelectGlobal.evClick += OnSelectId;
		btnSelectLocal.evClick += OnSelectId;
		btnSelectAllTime.evClick += OnSelectCategory;
		btnSelectCurrent.evClick += OnSelectCategory;
		
		btnSelectGlobal.name = "global";
		// The local button is named after the player's country code in upper case, which is both
		// the id sent to the server and the {0} argument of its label.
		btnSelectLocal.name = Player.Instance.UserState.Summary.Country.ToUpperInvariant();

		btnSelectAllTime.name = "all_time";
		btnSelectCurrent.name = "current";
		
		btnSelectGlobal.SetText(localization.Get(eLocalizationId.MSG_GEN_GLOBAL_HIGHSCORE_BTN));
		
		var 	fmt = localization.Get(eLocalizationId.MSG_GEN_LOCAL_HIGHSCORE_BTN);
		btnSelectLocal.SetText(string.Format(fmt, btnSelectLocal.name));
		
		btnSelectGlobal.SetActive(true);
		btnSelectLocal.SetActive(true);
		btnSelectAllTime.SetActive(true);
		btnSelectCurrent.SetActive(true);

		// Starts with global and current selected, matching what SetDefaultState applies.
		EnableButton(btnSelectGlobal, true);
		EnableButton(btnSelectLocal, false);
		
		EnableButton(btnSelectAllTime, false);
		EnableButton(btnSelectCurrent, true);

		rankingList.showTroopsInfo = showTroopsInfo;
		rankingList.showRewardInfo = showRewardInfo;
		rankingList.showActionListBg = showActionListBg;
		rankingList.showYourself = showYourself;
	}

	/// <summary>
	/// The list is cleared on every call, even when the active state does not change; the base is
	/// called only on a real change.
	/// </summary>
	public override void SetActive(bool isActive)
	{
		if( null != rankingList ) rankingList.Clear();
		
		if( gameObject.activeSelf == isActive )
		{
			return;
		}
		
		base.SetActive(isActive);
	}

	/// <summary>
	/// Unlocks input in case an earlier request got no answer, then resets to the default buttons
	/// and fetches.
	/// </summary>
	public void OnShow()
	{
		isInputEnabled = true;
		SetActive(true);
		SetDefaultState();
		GetLeaderboard();
	}

	/// <summary>
	/// Substring test: in league mode, for example, "0_weekly" matches the local button named
	/// "0_weekly".
	/// </summary>
	public bool IsLocalLeaderboard()
	{
		return leaderboardId.Contains(btnSelectLocal.name);
	}

	void SetDefaultState()
	{
		leaderboardId = btnSelectGlobal.name;
		
		leaderboardCategory = btnSelectCurrent.name;
		
		tipLabel.SetText(IsLocalLeaderboard() ? tipLocal : tipGlobal);

		EnableButton(btnSelectGlobal, true);
		EnableButton(btnSelectLocal, false);
		
		EnableButton(btnSelectAllTime, false); // force enable
		EnableButton(btnSelectCurrent, true);
	}

	/// <summary>
	/// Sets the toggle state to the argument and clickability to its opposite, so the selected
	/// option cannot be clicked again while the other one stays clickable.
	/// </summary>
	private void EnableButton(UIBorderToggleButton button, bool enable)
	{
		button.SetState(enable);
		button.Enabled = !enable;
	}

	/// <summary>
	/// Clears the list first, so the old rows disappear even when refresh is disabled or the name
	/// is missing.
	/// </summary>
	private void GetLeaderboard()
	{
		SetActive(true);
		
		rankingList.Clear();

		if (!enableRefresh)
		{
			return;
		}

		if (string.IsNullOrEmpty(leaderboardName))
		{
			UniversalLogger.LogError("[UILeaderboard] leaderboard name is not set");
			return;
		}
		
		if (evPreGetLeaderboard != null)
		{
			evPreGetLeaderboard(this);
		}

		// Locks input until OnGetLeaderboardResponse or OnGetLeaderboardError runs.
		isInputEnabled = false;
		
		rankingList.showRewardInfo = showRewardInfo;
		
		UniversalLogger.LogInfo(string.Format("[UILeaderboard] GetLeaderboard. Name={0}, Category={1}, Id={2}", leaderboardName, leaderboardCategory, leaderboardId));
		Connection.Instance.Server.GetLeaderboard(leaderboardName, leaderboardCategory, leaderboardId, OnGetLeaderboardResponse, OnGetLeaderboardError);
	}

	private void OnGetLeaderboardResponse(Response response)
	{
		UniversalLogger.LogInfo("[UILeaderboard] OnGetLeaderboardResponse");
		
		var lbResponse = (GetLeaderboardResponseDto)response.Object;
		// A non-success status unlocks input at once, on the thread the callback runs on, and
		// leaves the cleared list empty.
		if (lbResponse.Status != OperationStatus.Success)
		{
			UniversalLogger.LogInfo("[UILeaderboard] GetLeaderboard failed. Status=" + lbResponse.Status);
			isInputEnabled = true;
			return;
		}
		
		// List and countdown updates are dispatched to the Unity thread, since scene objects are
		// touched there.
		UnityThreadHelper.Dispatcher.Dispatch(() => 
		{
			// A destroyed list compares equal to null in Unity, so a panel torn down before
			// dispatch is skipped, with input left locked.
			if(null == rankingList) return;
			
			// Without a reset date the countdown keeps its previous visibility and end time.
			if (!string.IsNullOrEmpty(lbResponse.Leaderboard.NextResetDate))
			{
				countdown.SetActive(lbResponse.Leaderboard.ShowCountdown);
				countdownEndTicks = lbResponse.Leaderboard.NextResetDate.FromIso8601String().Ticks;
			}

			rankingList.Refresh(lbResponse);

			isInputEnabled = true;
		}, true);
	}

	private bool OnGetLeaderboardError(ErrorResponse errorResponse)
	{
		// Input is unlocked inside the dispatched work, not before it, so clicks stay ignored
		// until the Unity thread runs it.
		UnityThreadHelper.Dispatcher.Dispatch(() => 
		{
			if(null == rankingList) return;
			
			UniversalLogger.LogInfo("[UILeaderboard] OnGetLeaderboardError");
			isInputEnabled = true;
			
			if (errorResponse == null || errorResponse.ResponseStatus == null)
			{
				return;
			}
	
			UniversalLogger.LogInfo("[UILeaderboard] Error: " + errorResponse.ResponseStatus.Message);
		}, true);
		
		return true;
	}

	/// <summary>
	/// Builds an offline response of four entries ranked 0 to 3, with matching player details.
	/// </summary>
	private GetLeaderboardResponseDto CreateDebugLeaderboardResponse()
	{
		GetLeaderboardResponseDto response = new GetLeaderboardResponseDto();
		response.Leaderboard = new LeaderboardDto();
		response.Leaderboard.Entries = new List<LeaderboardDto.Entry>();
		response.PlayerDetails = new List<GetLeaderboardResponseDto.PlayerDetailsDto>();
		
		DebugAddEntry(response);
		DebugAddEntry(response);
		DebugAddEntry(response);
		DebugAddEntry(response);

		return response;
	}

	private void DebugAddEntry(GetLeaderboardResponseDto response)
	{
		// Rank is the entry count before the add, so successive calls give ranks 0, 1, 2, 3,
		// ratings 0, 10, 20, 30 and levels 1 to 4.
		int rank = response.Leaderboard.Entries.Count;
	
		var entry = new LeaderboardDto.Entry();
		entry.PlayerId = "debug_player";
		entry.BaseRank = rank;
		entry.Rating = rank * 10;
		entry.Level = rank + 1;
		entry.AttacksWon = rank;
		entry.DefendsWon = rank;
		entry.TroopsDonated = rank;
		entry.EntryDate = DateTime.UtcNow.ToIso8601String();

		var details = new GetLeaderboardResponseDto.PlayerDetailsDto();
		{
			details.Name = "Player Name " + rank;
			details.GuildId = "guild_id" + rank;
			details.GuildName = "bbbb";
			details.GuildCrest = 1;
			details.GuildRole = 3;
		}
		
		response.Leaderboard.Entries.Add(entry);
		response.PlayerDetails.Add(details);
	}

	private void UpdateCountdown()
	{
		if (null == countdown || !countdown.activeSelf)
		{
			return;
		}

		// Clamped at zero so an elapsed reset shows 00 in every field. For example, 1 day 2 h 3
		// min 4 s left shows 01, 02, 03, 04; D2 pads to two digits but does not cut off 100 days
		// or more.
		var endLeft = System.Math.Max(countdownEndTicks - World.Instance.Clock.Ticks, 0);
		
		var spanLeft = TimeSpan.FromTicks(endLeft);
		daysLabel.SetText(spanLeft.Days.ToString("D2"));
		hrsLabel.SetText(spanLeft.Hours.ToString("D2"));
		minsLabel.SetText(spanLeft.Minutes.ToString("D2"));
		secsLabel.SetText(spanLeft.Seconds.ToString("D2"));
	}
	
	/// <summary>
	/// Refetches with the current name, category and id.
	/// </summary>
	public void Refersh()
	{
		GetLeaderboard();
	}
}
