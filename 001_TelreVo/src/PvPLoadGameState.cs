/*
 * Loads a PvP map behind the same fade and loader-scene sequence as the PvE loader: a random or
 * revenge opponent, a visited player, or the player's own map when returning. OnBegin subscribes
 * the Connection callback for the mode and fades out. Update then loads the Loader scene, fades
 * in, and once mBeginLoad is set sends the matching request. The reply starts the additive async
 * load or, on failure, shows a message and switches to reloading the home map. Update polls the
 * load, OnLevelLoadComplete sets up player and world, and the exit fade pops this state and pushes
 * the next state plus a fade-in.
 */
using System.Collections.Generic;

using UnityEngine;

using Shared = TelreVo.Ninja.Game.Shared; 
using Rest = TelreVo.Ninja.Game.ServiceModel.Dtos;
using Net = TelreVo.Ninja.Net;

public class PvPLoadGameState : GameState
{

    string mNextScene;
    GameObject Loader;

   
    

    private Rest.GetPlayerResponseDto PlayerDto;
    
    /// <summary>
    /// Indicates that we're returning from a battle.
    /// </summary>
    private bool returnFromBattle;

    /// <summary>
    /// Non-empty when visiting a given player's map; the empty default means a random or revenge
    /// match.
    /// </summary>
    private string visitId;
    /// <summary>
    /// Non-empty for a revenge attack on a given player; it also sets RevengeFlag.
    /// </summary>
    private string opponentId;
    private bool mBeginLoad;
    private bool mWaitForCommandFlush;
    /// <summary>
    /// Pushed after loading; replaced by a new GamePlayGameState when falling back to the home map.
    /// </summary>
    private GameState NextGameState;

    public PvPLoadGameState(string nextScene, bool returnFromBattle, GameState nextGameState, string visitId="", string opponentId="")
    {
        mNextScene = nextScene;

        this.returnFromBattle = returnFromBattle;
        this.visitId = visitId;
        this.opponentId = opponentId;

        mBeginLoad = false;
        mWaitForCommandFlush = false;
        NextGameState = nextGameState;
    }

    /// <summary>
    /// Static, so it persists across loads: ids of random opponents already served, passed to
    /// GetOpponent and cleared when no match is found.
    /// </summary>
    public static List<string> excludedSummaryIds = new List<string>();

    public override void OnBegin()
    {
        Shared.UniversalLogger.LogInfo("PvPLoadGameState OnBegin");

        if (returnFromBattle)
        {
            // Subscribed with += here and removed in OnEnd according to returnFromBattle at that
            // time.
            Connection.Instance.OnGetPlayerComplete += OnGetPlayerComplete;
        }
        else
        {
            Connection.Instance.OnFindOpponentComplete += OnFindOpponentComplete;
        }
        GameStateManager.Instance.fader.FadeToBlack(OnFadeOut);

    }

    /// <summary>
    /// Cancels the reboot on every reactivation while this state is active.
    /// </summary>
    public override void OnApplicationDidBecomeActive(string param, out bool cancelReboot)
    {
        cancelReboot = true;
    }

    /// <summary>
    /// A failed reply leads to the connection error state; success starts the async load unless
    /// another is pending.
    /// </summary>
    private  void OnGetPlayerComplete(Rest.GetPlayerResponseDto dto)
    {
        Shared.UniversalLogger.LogInfo("On Get Player Complete");
        PlayerDto = dto;
        if (dto.Status == Rest.OperationStatus.Success)
        {
            // Check just in case
            if (GameStateManager.Instance.async != null)
            {
                Shared.UniversalLogger.LogError("Failed to enter async load as there is already another in progress!");
                return;
            }
            GameStateManager.Instance.async = Application.LoadLevelAdditiveAsync(mNextScene);

            // Refresh loader link
            Loader = GameObject.FindGameObjectWithTag("Loader");
        }
        else
        {
            GameStateManager.Instance.SetConnectionErrorGameState();
        }
    }

    /// <summary>
    /// Branches on status in order: Success loads; NotFound and Immunity show their messages; any
    /// other status shows a locked message for a revenge target, no match for a random search, or a
    /// not-found message for a visit. Every failure path falls back to the home map.
    /// </summary>
    private void OnFindOpponentComplete(Rest.FindOpponentResponseDto dto)
    {
        PlayerDto = new Rest.GetPlayerResponseDto()
        {
            PlayerId = dto.OpponentId,
            World = dto.World,
            ServerTicks = dto.ServerTicks,
            Inventory = dto.Inventory,
            Status = dto.Status,
            Summary = dto.Summary
        };

        Loader = GameObject.FindGameObjectWithTag("Loader");

        UILoadingScreenMinor loaderScript = Loader.GetComponent<UILoadingScreenMinor>();

        if (dto.Status == Rest.OperationStatus.Success)
        {

            // Only random, non-fake opponents are excluded from later searches, with an "s_"
            // prefix: opponent 123 adds "s_123", while an id ending in "_f" adds nothing.
            if ( string.IsNullOrEmpty(visitId) && string.IsNullOrEmpty(opponentId ) && !IsFakePlayer(dto.OpponentId) )
            {
                excludedSummaryIds.Add("s_" + dto.OpponentId);
            }



            // Check just in case
            if (GameStateManager.Instance.async != null)
            {
                Shared.UniversalLogger.LogError("Failed to enter async load as there is already another in progress!");
                return;
            }
            GameStateManager.Instance.async = Application.LoadLevelAdditiveAsync(mNextScene);
        }
        else if (dto.Status == Rest.OperationStatus.NotFound)
        {
            ShowNoMatchFound(loaderScript.status);
        }
        else if (dto.Status == Rest.OperationStatus.Immunity)
        {
            Shared.UniversalLogger.LogInfo("Player state was locked on immunity ");
            ShowPlayerLockedOnRevenge(dto.Status, loaderScript.status);
        }
        else if (!string.IsNullOrEmpty(opponentId))
        {
            Shared.UniversalLogger.LogInfo("Player state was locked on revenge ");
            ShowPlayerLockedOnRevenge(dto.Status, loaderScript.status);
        }
        else if (visitId == string.Empty)
        {
            Shared.UniversalLogger.LogInfo("No Match Found " + dto.Status.ToString());
            ShowNoMatchFound(loaderScript.status);
        }
        else
        {
            Shared.UniversalLogger.LogInfo("Player not found, possible that it has been deleted");
            ShowVisitMapNotFound(loaderScript.status);
        }
    }

    private void ShowVisitMapNotFound(TextMesh status)
    {
        string textVisit = GameData.Instance.data.Localization.Get(Shared.eLocalizationId.MSG_GEN_ERROR_POP_UP_OUT_OF_SYNC_TITLE);
        status.text = textVisit;
        status.gameObject.SetActive(true);

        //Treat this as we pressed OK
        OnNoMatchOK(string.Empty);
    }

    private void ShowNoMatchFound(TextMesh status)
    {
        string textOK = GameData.Instance.data.Localization.Get(Shared.eLocalizationId.MSG_GEN_ATTACK_FAIL_NO_MATCHES);
        status.text = textOK;
        status.gameObject.SetActive(true);
        // Clears the exclusions so later searches may return earlier opponents again.
        excludedSummaryIds.Clear();

        //Treat this as we pressed OK
        OnNoMatchOK(string.Empty);
    }

    private void ShowPlayerLockedOnRevenge(Rest.OperationStatus status, TextMesh statusText)
    {
        string finalPrompt;

        // Immunity, TargetOnline and SameGuild have their own messages; any other status shows the
        // already-under-attack message.
        switch (status)
        {
            case Rest.OperationStatus.Immunity:
                finalPrompt = GameData.Instance.data.Localization.Get(Shared.eLocalizationId.MSG_GEN_ATTACK_FAIL_IMMUNITY);
                break;
            case Rest.OperationStatus.TargetOnline:
                finalPrompt = GameData.Instance.data.Localization.Get(Shared.eLocalizationId.MSG_GEN_ATTACK_FAIL_TARGET_ONLINE); 
                break;
            case Rest.OperationStatus.SameGuild:
                finalPrompt = GameData.Instance.data.Localization.Get(Shared.eLocalizationId.MSG_GEN_ATTACK_FAIL_SAME_GUILD); 
                break;
            default:
                finalPrompt = GameData.Instance.data.Localization.Get(Shared.eLocalizationId.MSG_GEN_ATTACK_FAIL_ALREADY_UNDER_ATTACK);
                break;
        }

        statusText.text = finalPrompt;
        statusText.gameObject.SetActive(true);

        //Treat this as we pressed OK
        OnNoMatchOK(string.Empty);
    }

    /// <summary>
    /// Handling no found match. Returns to the player's own map.
    /// </summary>
    private void OnNoMatchOK(string result)
    {
        // Switches this state to the home-map path: the next Update requests the player's own map,
        // and loading goes on as for a return from battle.
        returnFromBattle = true;
        mBeginLoad = true;
        mNextScene = "Main";
        NextGameState = new GamePlayGameState();

        // re-add callbacks as in this cycle
        Connection.Instance.OnFindOpponentComplete -= OnFindOpponentComplete;
        // Removing before adding keeps one subscription; with returnFromBattle now true, OnEnd
        // removes this handler.
        Connection.Instance.OnGetPlayerComplete -= OnGetPlayerComplete;
        Connection.Instance.OnGetPlayerComplete += OnGetPlayerComplete;
    }

    public override void Update(float deltaT)
    {
        if (GameStateManager.Instance.async != null)
        {
            if (GameStateManager.Instance.async.isDone && World.Instance != null)
            {
                OnLevelLoadComplete();
                GameStateManager.Instance.async = null;
            }
        }

        if (mBeginLoad)
        {
            if (returnFromBattle)
            {
                // Get player map
                Connection.Instance.GetPlayerMap(null);
            }
            else
            {
                // The empty case asks for an opponent, a revenge target when opponentId is set.
                if (visitId == string.Empty)
                {
                    Connection.Instance.GetOpponent(excludedSummaryIds, opponentId);
                }
                else
                {
                    Shared.UniversalLogger.LogInfo("Load visit player map " + visitId);

                    Connection.Instance.VisitPlayerMap(visitId);
                }
            }

            mBeginLoad = false;
        }

        if (mWaitForCommandFlush)
        {
            Application.LoadLevel("Loader");
            GameStateManager.Instance.fader.FadeIn(delegate()
            {
                this.mBeginLoad = true;
            });

            mWaitForCommandFlush = false;
        }
    }

    /// <summary>
    /// Returning players get local initialization and PvP mode; others get remote initialization,
    /// the visit and revenge flags, and PvP_Enemy mode.
    /// </summary>
    private void OnLevelLoadComplete()
    {
        // init player & world
        if (returnFromBattle)
        {
            Player.Instance.InitializeFromServerLocal(PlayerDto);
        }
        else
        {
            Player.Instance.InitializeFromServerRemote(PlayerDto);
            if (visitId != string.Empty)
            {
                World.Instance.VisitFlag = true;
            }

            World.Instance.RevengeFlag = !string.IsNullOrEmpty(opponentId);
        }

        // set world's mode before initialize, on anim will read it
        World.Instance.mode = returnFromBattle ? World.eMode.PvP : World.eMode.PvP_Enemy;

        World.Instance.InitializeFromServer(PlayerDto, 0);

        // Environment mode
        Environment.Instance.SetPVPMode();

        // pre-load state for a gamestate override here
        // for pvp this is battlegs, mitigate between PvPLoadGS and battleGS
        NextGameState.Preload();

        GameStateManager.Instance.fader.FadeToBlack(OnFadeOutToExit);
    }

    /// <summary>
    /// Unsubscribes the handler matching returnFromBattle, which OnNoMatchOK may have switched.
    /// </summary>
    public override void OnEnd()
    {
        if (returnFromBattle)
        {
            Connection.Instance.OnGetPlayerComplete -= OnGetPlayerComplete;
        }
        else
        {
            Connection.Instance.OnFindOpponentComplete -= OnFindOpponentComplete;
        }
    }

    /// <summary>
    /// NextGameState is pushed first and the FadeInGameState last.
    /// </summary>
    void OnFadeOutToExit()
    {
        World.Instance.PostInitialize();

        GameObject.Destroy(Loader);       
        GameStateManager.Instance.Pop();
        GameStateManager.Instance.Push(NextGameState);
        GameStateManager.Instance.Push(new FadeInGameState());
    }

    void OnFadeOut()
    {
        mWaitForCommandFlush = true;
    }

    private bool IsFakePlayer(string playerId)
    {
        return playerId.EndsWith("_f");
    }
}
