/*
 * Shows a friends-only leaderboard. It gathers friend ids from Facebook and Game Center, sends
 * them to the game server, and displays the returned player summaries as an all-time and a current
 * leaderboard. Reload resets the panel and starts a coroutine that asks both services for friends,
 * then polls once a second until both waiting flags are cleared by their callbacks. On a
 * successful server reply the summaries are stored per leaderboard under an identity-based key,
 * and Refresh shows the selected one. Facebook handlers are attached in Start, while Game Center
 * handlers are attached in Reload and detached in OnCancel.
 */
using System;
using System.Collections;
using System.Collections.Generic;


using UnityEngine;

using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

using Object = UnityEngine.Object;


public class UIFriendsLeaderboard : UIPanel
{
    /// <summary>
    /// Shared leaderboard view taken from GUIController.Instance by SetupLeaderboard on the first
    /// Reload; it stays null until then.
    /// </summary>
    private UILeaderboard leaderboard;
    private UILeaderboard_RankingList rankingList;
    /// <summary>
    /// The two category toggles get their names set in Start, and OnSelectCategory builds the
    /// leaderboard id from those names.
    /// </summary>
    public UIBorderToggleButton btnSelectAllTime;
    public UIBorderToggleButton btnSelectCurrent;
    public UIButton btnFb;
    public UIButton btnFbLogout;
    public UITextMeshShadow fbNotConnectedLabel;
    public UITextMeshShadow fbConnectedLabel;
    public UITextMeshShadow fbNameLabel;
    public UITextMeshShadow fbRefreshLabel;

    public UITextMeshShadow gcNotConnectedLabel;
    public UITextMeshShadow gcConnectedLabel;
    public UITextMeshShadow gcRefreshLabel;

    public GameObject characters;

    /// <summary>
    /// Unprefixed id of the category on display, such as "lb_friends_current"; Refresh prepends
    /// idPrefix to find its data in leaderboards.
    /// </summary>
    private string leaderboardId;

    private bool isInputEnabled = true;

    /// <summary>
    /// Keyed by idPrefix plus an entry of leaderboardIds. For Game Center id "G1" and Facebook id
    /// "F9" the current board is stored under "G1_F9_lb_friends_current".
    /// </summary>
    private Dictionary<string, GetLeaderboardResponseDto> leaderboards = new Dictionary<string, GetLeaderboardResponseDto>();
    /// <summary>
    /// Exactly two ids; their suffixes must match the button names set in Start.
    /// </summary>
    private string[] leaderboardIds = new string[2] { "lb_friends_all_time", "lb_friends_current" };
    /// <summary>
    /// Rebuilt by UpdateLocalLeaderboards on every successful server reply, and empty before the
    /// first one.
    /// </summary>
    private string idPrefix = string.Empty;
    private string myFacebookId;
    private string myFacebookName;

    /// <summary>
    /// The coroutine keeps polling while either flag is true. Every success and failure path of the
    /// matching friend fetch sets its flag back to false.
    /// </summary>
    private bool waitingForFacebookFriends = true;
    private bool waitingForGameCenterFriends = true;

    /// <summary>
    /// Each list is null until a fetch succeeds, and it is passed to the server as-is, null
    /// included.
    /// </summary>
    private List<string> facebookFriendIds;
    private List<string> gameCenterFriendIds;

    /// <summary>
    /// InProgress is set by Reload, Ready by UpdateLocalLeaderboards, and Failed by the server
    /// error handler. OnSelectCategory only switches categories, and Refresh only draws, when the
    /// status is Ready.
    /// </summary>
    private enum LeaderboardUpdateStatus
    {
        InProgress,
        Ready,
        Failed
    };

    private LeaderboardUpdateStatus updateStatus;

    public override void Awake()
    {
        base.Awake();
    }

    public override void Start()
    {
        UniversalLogger.LogInfo("[UIFriendsLeaderboard] Start");
        base.Start();

        isInputEnabled = true;

        SetupFacebookEventHandlers();

        btnSelectAllTime.evClick += OnSelectCategory;
        btnSelectCurrent.evClick += OnSelectCategory;

        // OnSelectCategory computes "lb_friends_" + name, so these names must equal the suffixes
        // in leaderboardIds.
        btnSelectAllTime.name = "all_time";
        btnSelectCurrent.name = "current";

        // Defaults to the current board, which matches the button that
        // EnableLeaderboardButtons(true) highlights.
        leaderboardId = "lb_friends_current";

        // The category toggles stay hidden until Refresh has data to show.
        EnableLeaderboardButtons(false);
    }

    /// <summary>
    /// Detaches the Game Center handlers that Reload attached and hides the shared leaderboard
    /// view.
    /// </summary>
    public void OnCancel()
    {
        GameCenterManager.playerDataLoaded -= OnGameCenterFriendsLoaded;
        GameCenterManager.loadPlayerDataFailed -= OnGameCenterFriendsFailed;

        leaderboard.SetActive(false);
        rankingList.actionList.Hide();
    }

    public void OnSelectCategory(object sender)
    {
        if(!isInputEnabled)
        {
            return;
        }

        // EnableButton(x, true) marks a button selected and makes it unclickable. So after these
        // calls only the clicked tab is highlighted, and the other can be clicked again.
        EnableButton(btnSelectAllTime, false);
        EnableButton(btnSelectCurrent, false);

        UIBorderToggleButton sel = (UIBorderToggleButton)sender;
        EnableButton(sel, true);

        // Before the data is Ready the highlight still moves, but leaderboardId keeps its old
        // value. For example, a click on "all_time" here leaves "lb_friends_current" in place.
        if(updateStatus != LeaderboardUpdateStatus.Ready)
        {
            return;
        }

        leaderboardId = "lb_friends_" + sel.name;
        Refresh();
    }

    /// <summary>
    /// Hides the shared view's own global, local and time buttons, because this panel supplies its
    /// own category toggles. It also sets the ranking list to show the local player without reward
    /// or troop details.
    /// </summary>
    private void SetupLeaderboard()
    {
        if(null == leaderboard)
        {
            leaderboard = GUIController.Instance.leaderboard;
            rankingList = leaderboard.rankingList;
        }

        leaderboard.btnSelectGlobal.SetActive(false);
        leaderboard.btnSelectLocal.SetActive(false);
        leaderboard.btnSelectAllTime.SetActive(false);
        leaderboard.btnSelectCurrent.SetActive(false);

        // Reread on every call so that rankingList follows whatever list the shared view currently
        // holds.
        rankingList = leaderboard.rankingList;

        rankingList.showRewardInfo = false;
        rankingList.showTroopsInfo = false;
        rankingList.showYourself = true;
    }

    private void SetupFacebookEventHandlers()
    {
        // On the first session the player's own id is fetched through the "me" graph request,
        // which then fetches friends. Later sessions, where the id is already known, go straight
        // to the friends request.
        FacebookManager.sessionOpenedEvent += () =>
        {
            UniversalLogger.LogInfo("[FacebookManager] sessionOpenedEvent");
            if (string.IsNullOrEmpty(myFacebookId))
            {
                GetMyFacebookId();
            }
            else
            {
                GetFacebookFriends();
            }
        };

        FacebookManager.loginFailedEvent += (error) =>
        {
            UniversalLogger.LogInfo("[FacebookManager] loginFailedEvent");
            // Clearing the flag lets the coroutine stop waiting, so a failed login does not stall
            // the Game Center path.
            waitingForFacebookFriends = false;
            SetDisconnectedState();
        };

        FacebookManager.reauthorizationSucceededEvent += () =>
        {
            UniversalLogger.LogInfo("[FacebookManager] reauthorizationSucceededEvent");
        };

        FacebookManager.reauthorizationFailedEvent += (error) =>
        {
            UniversalLogger.LogInfo("[FacebookManager] reauthorizationFailedEvent. Error: " + error);
            waitingForFacebookFriends = false;
            SetDisconnectedState();
        };

        // The initial button mode and label follow whether a Facebook session already exists.
        UpdateFbLoginButton(FacebookBinding.isSessionValid());
        fbNotConnectedLabel.gameObject.SetActive(!FacebookBinding.isSessionValid());

        btnFbLogout.evClick += HandleBtnFbLogoutevClick;
    }

    void HandleBtnFbLogoutevClick (UIButton src)
    {
        UniversalLogger.LogInfo("[HandleBtnFbLogoutevClick]");
        LogoutAndSetDisconnectedState();
    }

    /// <summary>
    /// Clearing the cached id forces the next session-opened event through GetMyFacebookId.
    /// </summary>
    private void LogoutAndSetDisconnectedState()
    {
        UniversalLogger.LogInfo("[LogoutAndSetDisconnectedState]");
        FacebookBinding.logout();
        // The next account to sign in fetches its own id and name.
        myFacebookId = null;
        myFacebookName = null;
        SetDisconnectedState();
    }

    /// <summary>
    /// Switches to the connect button, hides the category toggles and the leaderboard, and shows
    /// the characters in their place.
    /// </summary>
    private void SetDisconnectedState()
    {
        UpdateFbLoginButton(false);
        fbNotConnectedLabel.SetActive(true);
        fbConnectedLabel.SetActive(false);
        fbNameLabel.SetActive(false);
        fbRefreshLabel.SetActive(false);
        fbNameLabel.SetActive(false);
        EnableLeaderboardButtons(false);
        characters.gameObject.SetActive(true);
        leaderboard.SetActive(false);
    }

    private void UpdateFbLoginButton(bool isConnected)
    {
        btnFb.gameObject.SetActive(true);
        btnFb.SetText(isConnected ? eLocalizationId.BTN_GEN_REFRESH : eLocalizationId.BTN_GEN_FB_CONNECT);

        // Both handlers are removed first, so repeated calls never leave more than one handler
        // attached to btnFb.
        btnFb.evClick -= HandleBtnFbevClick;
        btnFb.evClick -= HandleBtnFbRefreshevClick;

        // While connected, clicks go to the refresh handler; logging out is btnFbLogout's. While
        // disconnected, they go to the login handler.
        if (isConnected)
        {
            btnFb.evClick += HandleBtnFbRefreshevClick;
        }
        else
        {
            btnFb.evClick += HandleBtnFbevClick;
        }
    }

    void HandleBtnFbRefreshevClick (UIButton src)
    {
        Reload();
    }

    /// <summary>
    /// Acts only when there is no valid session. The wait flag is set before the coroutine
    /// restarts, so the coroutine waits for the friends callback that follows the login started
    /// here.
    /// </summary>
    void HandleBtnFbevClick (UIButton src)
    {
        if (!FacebookBinding.isSessionValid())
        {
            UniversalLogger.LogInfo("[UIFriendsLeaderboard] Logging in to Facebook...");
            // A coroutine started by name can only be stopped by name, so the string forms of
            // StartCoroutine and StopCoroutine must stay paired.
            StopCoroutine("GetFacebookAndGameCenterFriends");
            waitingForFacebookFriends = true;
            UpdateFbLoginButton(true);
            StartCoroutine("GetFacebookAndGameCenterFriends");
            FacebookBinding.login();
        }
    }

    /// <summary>
    /// Clears all cached data, updates the labels to the current connection state, and starts a new
    /// friends fetch. Any fetch already in progress is stopped first.
    /// </summary>
    public void Reload()
    {
        UniversalLogger.LogInfo("[UIFriendsLeaderboard] OnShow");

        SetupLeaderboard();

        StopCoroutine("GetFacebookAndGameCenterFriends");

        // Category clicks are ignored until the coroutine has sent the server request.
        isInputEnabled = false;

        // These handlers are attached before the coroutine calls retrieveFriends, so that its
        // result or failure can clear waitingForGameCenterFriends.
        GameCenterManager.playerDataLoaded += OnGameCenterFriendsLoaded;
        GameCenterManager.loadPlayerDataFailed += OnGameCenterFriendsFailed;

        updateStatus = LeaderboardUpdateStatus.InProgress;

        UpdateFbLoginButton(FacebookBinding.isSessionValid());

        fbNotConnectedLabel.SetActive(!FacebookBinding.isSessionValid());
        fbConnectedLabel.SetActive(false);
        fbNameLabel.SetActive(false);
        fbRefreshLabel.SetActive(false);

        gcNotConnectedLabel.SetActive(true);
        gcConnectedLabel.SetActive(false);
        gcRefreshLabel.SetActive(false);
        characters.SetActive(true);

        // The coroutine waits for Facebook only when a session already exists. Otherwise it would
        // wait for a login that nobody started.
        waitingForFacebookFriends = FacebookBinding.isSessionValid();
        // Always wait for Game Center, because we don't know whether they're authenticated or not.
        waitingForGameCenterFriends = true;

        ClearAll();

        StartCoroutine("GetFacebookAndGameCenterFriends");
    }

    private void ClearAll()
    {
        rankingList.Clear();
        leaderboards.Clear();
        if (facebookFriendIds != null) facebookFriendIds.Clear();
        if (gameCenterFriendIds != null) gameCenterFriendIds.Clear();

        EnableLeaderboardButtons(false);
    }

    /// <summary>
    /// Without a session, Facebook login is left to HandleBtnFbevClick. With a session, login is
    /// called again and the label changes to the refreshing state.
    /// </summary>
    private IEnumerator GetFacebookAndGameCenterFriends()
    {
        if(FacebookBinding.isSessionValid())
        {
            UniversalLogger.LogInfo("[UIFriendsLeaderboard] Logging in to Facebook...");
            waitingForFacebookFriends = true;
            UpdateFbLoginButton(true);
            fbConnectedLabel.SetActive(false);
            fbNameLabel.SetActive(false);
            fbRefreshLabel.SetActive(true);
            FacebookBinding.login();
        }

        UniversalLogger.LogInfo("[UIFriendsLeaderboard] Getting game center friends...");
        GetGameCenterFriends();

        UniversalLogger.LogInfo("[UIFriendsLeaderboard] Waiting for friends lists...");
        // There is no timeout. The loop ends only when both flags are cleared by the friend
        // callbacks, including their failure branches.
        while (waitingForFacebookFriends || waitingForGameCenterFriends)
        {
            yield return new WaitForSeconds(1f);
        }

        UniversalLogger.LogInfo("[GetFacebookAndGameCenterFriends] Exited wait state. Retrieving game friends...");
        // myFacebookId and either friend list may be null here, for example when a service is not
        // connected or its fetch failed.
        Connection.Instance.Server.GetFriendsPlayerSummaries(myFacebookId,
                                                             facebookFriendIds, gameCenterFriendIds,
                                                             OnGetFriendsPlayerSummariesResponse,
                                                             OnGetFriendsPlayerSummariesError);
        // Input is enabled again as soon as the request is sent, not when the reply arrives.
        isInputEnabled = true;
        yield return null;
    }

    #region Facebook

    /// <summary>
    /// If the "me" lookup fails, the flag is cleared without fetching friends, so the Facebook
    /// friend list stays as ClearAll left it.
    /// </summary>
    private void GetMyFacebookId()
    {
        Facebook.instance.graphRequest("me", HTTPVerb.GET, (error, obj) =>
        {
            if(!SetupMyInfo(error, obj))
            {
                waitingForFacebookFriends = false;
                return;
            }

            UniversalLogger.LogInfo("[FacebookManager] myFacebookId = " + myFacebookId);
            UniversalLogger.LogInfo("[FacebookManager] myFacebookName = " + myFacebookName);
            GetFacebookFriends();
        });
    }

    /// <summary>
    /// Returns false for an error string, a null result, a missing key or an empty value. Missing
    /// keys and non-dictionary results throw, and the exception is caught below. On success the
    /// name label is filled.
    /// </summary>
    private bool SetupMyInfo(string error, object obj)
    {
        try
        {
            if (null != error)
            {
                return false;
            }

            if (null == obj)
            {
                return false;
            }

            // If obj is not a dictionary, dict is null and the next line throws into the catch
            // block.
            var dict = obj as Dictionary<string,object>;

            myFacebookId = dict["id"].ToString();
            myFacebookName = dict["name"].ToString();

            if (string.IsNullOrEmpty(myFacebookId) || string.IsNullOrEmpty(myFacebookName))
            {
                return false;
            }

            fbNameLabel.SetText(myFacebookName);

            return true;
        }
        catch(Exception ex)
        {
            UniversalLogger.LogInfo("[SetupMyInfo] " + ex.ToString());
            return false;
        }

    }

    /// <summary>
    /// When the player is not authenticated, the flag is cleared at once. Otherwise the flag stays
    /// set until OnGameCenterFriendsLoaded or OnGameCenterFriendsFailed clears it.
    /// </summary>
    private void GetGameCenterFriends()
    {
        UniversalLogger.LogInfo("[GetGameCenterFriends]");

        if(!GameCenterBinding.isPlayerAuthenticated())
        {
            UniversalLogger.LogInfo("[GetGameCenterFriends] Is Not Authenticated");
            waitingForGameCenterFriends = false;
            gcNotConnectedLabel.SetActive(true);
            gcConnectedLabel.SetActive(false);
            gcRefreshLabel.SetActive(false);
            return;
        }

        UniversalLogger.LogInfo("[GetGameCenterFriends] Is Authenticated");

        GameCenterBinding.retrieveFriends(false, false);

    }

    private void GetFacebookFriends()
    {
        UniversalLogger.LogInfo("[FacebookManager] GetFacebookFriends");

        // Whatever the outcome, the stored list is replaced, and it is null on any error. The flag
        // is then cleared.
        Facebook.instance.getFriendsUsingApplication((error, result) =>
        {
            UniversalLogger.LogInfo("[getFriendsUsingApplication] OnReceive");
            facebookFriendIds = GetFacebookFriendsIds(error, result);
            waitingForFacebookFriends = false;
        });
    }

    #endregion

    private void OnGameCenterFriendsLoaded(List<GameCenterPlayer> players)
    {
        UniversalLogger.LogInfo("[OnGameCenterFriendsLoaded]");

        // A null list clears the flag but leaves gameCenterFriendIds unchanged.
        if(players == null)
        {
            UniversalLogger.LogInfo("[OnGameCenterFriendsLoaded] Player list is null");
            waitingForGameCenterFriends = false;
            return;
        }

        // The player count is only an upper bound on capacity, because players who are not friends
        // are skipped.
        gameCenterFriendIds = new List<string>(players.Count);

        foreach(var player in players)
        {
            UniversalLogger.LogInfo(player);

            if (!player.isFriend)
            {
                continue;
            }

            // Game Center ids are converted to server ids before they are sent in the summaries
            // request.
            gameCenterFriendIds.Add(GameCenter.Instance.GameCenterIdToServerId(player.playerId));
        }

        UniversalLogger.LogInfo("[OnGameCenterFriendsLoaded] Done");
        waitingForGameCenterFriends = false;
    }

    private void OnGameCenterFriendsFailed(string error)
    {
        UniversalLogger.LogInfo("[OnnGameCenterFriendsFailed] " + error);
        waitingForGameCenterFriends = false;
    }


    /// <summary>
    /// Keeps only entries whose "installed" value is true. For example,
    /// [{id:"1",installed:true},{id:"2"}] gives ["1"]. A malformed payload, or an "installed" value
    /// that is not a bool, makes the whole result null through the catch block.
    /// </summary>
    private List<string> GetFacebookFriendsIds(string error, object result)
    {
        if(null != error)
        {
            UniversalLogger.LogError(error);
            return null;
        }

        if(null == result)
        {
            return null;
        }

        try
        {
            var data = (result as Dictionary<string, object>)["data"] as IList;

            var ids = new List<string>();

            foreach (var entry in data)
            {
                var dic = entry as Dictionary<string, object>;

                object installed;
                if (!dic.TryGetValue("installed", out installed))
                {
                    continue;
                }

                if (!(bool)installed)
                {
                    continue;
                }

                var id = dic["id"].ToString();

                ids.Add(id);

                UniversalLogger.LogInfo("[GetFacebookFriendsIds] Added: " + id);
            }

            return ids;

        }
        catch(Exception ex)
        {
            UniversalLogger.LogInfo("[GetFacebookFriendsIds] Exception: " + ex.ToString());
            return null;
        }



    }

    /// <summary>
    /// A null or unsuccessful reply logs out of Facebook and shows the disconnected view. A
    /// successful reply rebuilds the local leaderboards. In both cases the UI work is posted
    /// through UnityThreadHelper.Dispatcher.
    /// </summary>
    private void OnGetFriendsPlayerSummariesResponse(TelreVo.Ninja.Net.Response response)
    {
        UniversalLogger.LogInfo("[UIFriendsLeaderboard][OnGetFriendsPlayerSummariesResponse]");

        var friendsResponse = (GetFriendsPlayerSummaryResponseDto)response.Object;

        if (null == friendsResponse)
        {
            UniversalLogger.LogInfo("[UIFriendsLeaderboard][OnGetFriendsPlayerSummariesResponse] Invalid response");
            UnityThreadHelper.Dispatcher.Dispatch(() =>
            {
                // Skips the UI work if the panel was never set up by Reload.
                if (null == rankingList) return;
                LogoutAndSetDisconnectedState();
            }, true);
            return;
        }

        UniversalLogger.LogInfo("[UIFriendsLeaderboard][OnGetFriendsPlayerSummariesResponse] OperationStatus=" + friendsResponse.Status);

        if(friendsResponse.Status != OperationStatus.Success)
        {
            UnityThreadHelper.Dispatcher.Dispatch(() =>
            {
                if (null == rankingList) return;
                LogoutAndSetDisconnectedState();
            }, true);
            return;
        }

        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            if (null == rankingList) return;

            if (!UpdateLocalLeaderboards(friendsResponse.PlayerSummaries, friendsResponse.NextLeaderboardResetDate))
            {
                UniversalLogger.LogInfo("[UIFriendsLeaderboard][OnGetFriendsPlayerSummariesResponse] Failed to run UpdateLocalLeaderboards");
            }
        }, true);
    }

    /// <summary>
    /// Marks the update as Failed, which blocks category switching and Refresh. It then logs out on
    /// the dispatcher.
    /// </summary>
    private bool OnGetFriendsPlayerSummariesError(ErrorResponse response)
    {
        if(null != response.ResponseStatus && response.ResponseStatus.Message != null)
        {
            UniversalLogger.LogInfo("[UIFriendsLeaderboard][OnGetFriendsPlayerSummariesError] Error message: " + response.ResponseStatus.Message);
        }

        updateStatus = LeaderboardUpdateStatus.Failed;

        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            LogoutAndSetDisconnectedState();
        }, true);

        return true;
    }

    /// <summary>
    /// Returns false only when summaries is null. Otherwise it stores both leaderboards, marks the
    /// data Ready and redraws.
    /// </summary>
    private bool UpdateLocalLeaderboards(List<PlayerSummaryDto> summaries, string nextResetDate)
    {
        if(null == summaries)
        {
            UniversalLogger.LogInfo("[UIFriendsLeaderboard] No player summaries");
            return false;
        }

        string gameCenterIdentityHash = string.Empty;
        if(GameCenterBinding.isPlayerAuthenticated())
        {
            gameCenterIdentityHash = GameCenterBinding.playerIdentifier();
        }

        string facebookIdHash = string.Empty;
        if(FacebookBinding.isSessionValid())
        {
            facebookIdHash = myFacebookId;
        }

        // The prefix ties the cached boards to the signed-in identities. For example, Game Center
        // id "G1" without a Facebook session gives "G1__", and neither service gives "__".
        idPrefix = string.Format("{0}_{1}_", gameCenterIdentityHash, facebookIdHash);

        UniversalLogger.LogInfo("[UIFriendsLeaderboard] idPrefix=" + idPrefix);

        // append us to the end

        summaries.Add(Player.Instance.UserState.Summary);

        foreach(var leaderboardId in leaderboardIds)
        {
            var id = idPrefix + leaderboardId;
            // Both boards are built from the same summaries list and differ only by their id.
            leaderboards[id] = LeaderboardHelper.UpdateAndSaveLeaderboard(id, summaries.Count, summaries, nextResetDate);
        }

        updateStatus = LeaderboardUpdateStatus.Ready;

        Refresh();

        return true;
    }

    /// <summary>
    /// The flag is inverted for clickability: a selected button cannot be clicked, and an
    /// unselected one can.
    /// </summary>
    private void EnableButton(UIBorderToggleButton button, bool enable)
    {
        button.SetState(enable);
        button.Enabled = !enable;
    }

    /// <summary>
    /// Showing the toggles selects the current button and leaves all-time clickable.
    /// </summary>
    private void EnableLeaderboardButtons(bool enable)
    {
        if(enable)
        {
            btnSelectAllTime.gameObject.SetActive(true);
            btnSelectCurrent.gameObject.SetActive(true);

            EnableButton(btnSelectAllTime, false);
            EnableButton(btnSelectCurrent, true);
        }
        else
        {
            btnSelectAllTime.gameObject.SetActive(false);
            btnSelectCurrent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Does nothing until the data is Ready. After that, the leaderboards dictionary holds both
    /// prefixed ids, so the lookup below finds its entry.
    /// </summary>
    private void Refresh()
    {
        if(updateStatus != LeaderboardUpdateStatus.Ready || string.IsNullOrEmpty(leaderboardId))
        {
            return;
        }

        EnableLeaderboardButtons(true);

        characters.gameObject.SetActive(false);
        leaderboard.SetActive(true);
        rankingList.SetActive(true);

        DebugPrintLeaderboards();

        rankingList.Refresh(leaderboards[idPrefix + leaderboardId]);

        GameData.Data data = GameData.Instance.data;

        if (GameCenterBinding.isPlayerAuthenticated())
        {
            gcNotConnectedLabel.SetActive(false);
            gcConnectedLabel.SetActive(true);
            gcRefreshLabel.SetActive(false);

            var str = data.Localization.Get(eLocalizationId.MSG_GEN_ADD_FRIENDS_GAMECENTER_INFO);
            // Inserts the friend count into the localized message, using 0 when the list is null.
            str = string.Format(str, gameCenterFriendIds != null ? gameCenterFriendIds.Count : 0);
            gcConnectedLabel.SetText(str);
        }
        else
        {
            gcNotConnectedLabel.SetActive(true);
            gcConnectedLabel.SetActive(false);
            gcRefreshLabel.SetActive(false);
        }

        if (FacebookBinding.isSessionValid())
        {
            UpdateFbLoginButton(true);
            fbNotConnectedLabel.SetActive(false);
            fbConnectedLabel.SetActive(true);
            fbNameLabel.SetActive(true);
            fbNameLabel.SetText(myFacebookName);
            fbRefreshLabel.SetActive(false);
            var str = data.Localization.Get(eLocalizationId.MSG_GEN_ADD_FRIENDS_FACEBOOK_INFO);
            str = string.Format(str, facebookFriendIds != null ? facebookFriendIds.Count : 0);
            fbConnectedLabel.SetText(str);
        }
        else
        {
            // Without a Facebook session the panel falls back to the disconnected view, which
            // hides the leaderboard that was just shown.
            SetDisconnectedState();
        }
    }

    /// <summary>
    /// Logs every entry of both boards. Each entry is matched to PlayerDetails by position, so both
    /// lists are expected to line up one to one.
    /// </summary>
    private void DebugPrintLeaderboards()
    {
        foreach(var leaderboardId in leaderboardIds)
        {
            var id = idPrefix + leaderboardId;

            UniversalLogger.LogInfo("LeaderboardId=" + id);

            var entries = leaderboards[id].Leaderboard.Entries;
            var players = leaderboards[id].PlayerDetails;
            for(int i = 0; i < entries.Count; ++i)
            {
                var entry = entries[i];
                var player = players[i];

                UniversalLogger.LogInfo("Name=" + player.Name + ", Id=" + entry.PlayerId);
            }
        }
    }
}
