/*
 * Keeps a stack of game states and drives the top one from Unity's frame callbacks, calling
 * OnBegin on the first frame a new state reaches the top. A plain GameState sits at the bottom, so
 * Peek has something to return and Pop never removes it. The scene and PvE transitions pop the
 * current state and push the target state, then a fade-in state, then a loading state on top. The
 * loader therefore runs first, and popping it exposes the states beneath. Error states clear the
 * stack and lock out further transitions. A reboot tears down every state and the scene objects
 * and reloads the Boot scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TelreVo.Ninja.GameData;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Extensions;
using TelreVo.Ninja.Game.Shared;

public class GameStateManager : MonoBehaviour 
{
    /// <summary>
    /// When false, OnApplicationPause only logs and does not forward pause or resume to the states.
    /// </summary>
    public bool debugPause = false;

    //------------- singleton ---------------
    private static GameStateManager sInstance = null;
	public static GameStateManager Instance
	{
		get
		{
		return sInstance;
		}
	}
	//------------- singleton ---------------

    public Fader fader;
    /// <summary>
    /// Pop and Flush keep at least one entry; SetErrorGameState and ExecuteReboot empty it fully,
    /// and SetErrorGameState then pushes a new base state.
    /// </summary>
    private Stack<GameState> mGameStates;
    /// <summary>
    /// Last state that Update began; compared by reference against the stack top each frame to
    /// detect a change.
    /// </summary>
    public GameState CurrentGameState;

    /// <summary>
    /// Once SetErrorGameState sets this, Push, the Load*Transition methods and further error states
    /// return early; only Awake sets it back to false.
    /// </summary>
    private bool mErrorState = false;

    /// <summary>
    /// A second instance logs an error but still builds its own stack, while Instance keeps
    /// pointing at the first.
    /// </summary>
    void Awake()
    {
        if (sInstance == null)
        {
            sInstance = this;
        }
        else
        {
            UniversalLogger.LogError("More than 1 instance of "+ this.name);
        }

        mErrorState = false;

        mGameStates = new Stack<GameState>();
        mGameStates.Push(new GameState());
    }

    void OnApplicationPause(bool pause)
    {
        UniversalLogger.LogInfo("[OnApplicationPause] debugPause=" + debugPause);

        if (debugPause == false) return;

        UniversalLogger.LogInfo("[OnApplicationPause] pause=" + pause);

        // Pausing and resuming go through the same paths as the native resign and become-active
        // notifications, each with an empty param.
        if (pause)
            OnApplicationWillResignActive(String.Empty);
        else
            OnApplicationDidBecomeActive(String.Empty);
    }

    /// <summary>
    /// Lets the current state vote through cancelReboot, then reboots unless the state cancelled,
    /// only the base state is on the stack, the current state is an error or login state, or param
    /// is "alert".
    /// </summary>
    public void OnApplicationDidBecomeActive(string param)
    {
        UniversalLogger.LogInfo("[OnApplicationDidBecomeActive] "+param);
        if (InputManager.Instance != null)
            InputManager.Instance.KeepAlive();

        if (CurrentGameState != null)
        {
            bool cancelReboot = false;
            CurrentGameState.OnApplicationDidBecomeActive(param, out cancelReboot);

            ErrorGameState errorState = CurrentGameState as ErrorGameState;
            LoginGameState loginState = CurrentGameState as LoginGameState;

            if (cancelReboot == false && 
                mGameStates != null && 
                mGameStates.Count > 1 && 
                errorState == null && 
                loginState == null &&
                param != "alert")
            {
                ExecuteReboot();
            }
        }
    }

    /// <summary>
    /// Static so it can be called with no instance at hand; it does nothing until a manager exists
    /// and has begun a state, and it saves the camera zoom before the state's own handler runs.
    /// </summary>
    public static void OnApplicationWillResignActive(string param)
    {
        UniversalLogger.LogInfo("[OnApplicationWillResignActive] "+param);
        if (Instance != null && Instance.CurrentGameState != null)
        {
            if (World.Instance != null)
            {
                World.Instance.MainCamera.SaveUserZoom();
            }

            Instance.CurrentGameState.OnApplicationWillResignActive(param);
        }
    }

	void Start() 
    {
    }

    void Update()
    {
        // A requested reboot runs at the start of the next frame and skips that frame's state
        // update.
        if (rebootActivated)
        {
            ExecuteReboot();
            return;
        }

        // OnBegin runs lazily here rather than inside Push; a state that becomes the top again
        // after a Pop gets OnBegin a second time.
        if (CurrentGameState != mGameStates.Peek())
        {
            CurrentGameState = mGameStates.Peek();
            CurrentGameState.OnBegin();
        }
        CurrentGameState.Update(Time.deltaTime);
    }

    void FixedUpdate()
    {
        if (CurrentGameState != null)
        {
            CurrentGameState.FixedUpdate(Time.fixedDeltaTime);
        }
    }

    // Have to be public for LoginGameState to call
    public void Pop() 
    {
        // The base entry is never popped; the popped state's OnEnd runs right after removal, while
        // the state beneath waits for the next Update to begin.
        if (mGameStates.Count > 1)
            mGameStates.Pop().OnEnd();
    }
    /// <summary>
    /// Ends the current top state unless force is true, then pushes; Update begins the new state.
    /// Nothing happens once in the error state.
    /// </summary>
    public void Push(GameState newState, bool force = false)
    {
        if (mErrorState)
        {
            return;
        }

        if (!force)
        {
            mGameStates.Peek().OnEnd();
        }
        mGameStates.Push(newState);
    }

	/// <summary>
	/// The single level-load operation shared across states; LoginGameState starts it, reads its
	/// progress and clears it after initializing the world.
	/// </summary>
	public UnityEngine.AsyncOperation async{get;set;}

    /// <summary>
    /// Stack after this call, top first: loading state, fade-in state, nextState. The first two are
    /// pushed directly without OnEnd, and the final Push calls OnEnd on the fade-in state before
    /// the loader goes on top.
    /// </summary>
    public void LoadSceneTransition(string sceneName, GameState nextState, bool splash = false)
    {
        if (mErrorState)
        {
            return;
        }
        Pop();
        mGameStates.Push(nextState);
        mGameStates.Push(new FadeInGameState());
        LoginGameState bs = new LoginGameState(sceneName, nextState, splash);
        Push(bs);
    }

    /// <summary>
    /// Same layout as LoadSceneTransition with the target chosen here: returning from battle goes
    /// to play, otherwise to a new battle state for the given map and mode.
    /// </summary>
    public void LoadPvETransition(string sceneName, bool returnFromBattle, eMapId mapIdToLoad, eMapModeId mode)
    {
        if (mErrorState)
        {
            return;
        }
        Pop();

        GameState nextState = null;
        if (returnFromBattle)
        {
            nextState = new GamePlayGameState();
        }
        else
        {
            nextState = new BattleGameState(null, true, mapIdToLoad, mode, 0L, 0, -1);
        }
        mGameStates.Push(nextState);
        mGameStates.Push(new FadeInGameState());

        PvELoadGameState bs = new PvELoadGameState(sceneName, returnFromBattle, mapIdToLoad, mode, nextState);
        Push(bs);
    }

    /// <summary>
    /// Only the loading state is pushed; nextState is handed to it rather than placed on the stack.
    /// </summary>
    public void LoadPvPTransition(string sceneName, GameState nextState, bool returnFromBattle, string opponentId = "")
    {
        if (mErrorState)
        {
            return;
        }
        Pop();

        PvPLoadGameState bs = new PvPLoadGameState(sceneName, returnFromBattle, nextState, String.Empty, opponentId);
        Push(bs);
    }

    public void DebugDump()
    {
        foreach(GameState gs in mGameStates)
        {
            UniversalLogger.LogInfo("DUMP >>> " + gs.GetType());
        }
    }

    /// <summary>
    /// Drops every state above the base without calling OnEnd on any of them.
    /// </summary>
    public void Flush()
    {
        while(mGameStates.Count > 1)
        {
            mGameStates.Pop();
        }
    }

    /// <summary>
    /// As in the PvP transition, only the loading state is pushed. Returning loads the Main scene
    /// with a play state; otherwise it loads the Visit scene with a visit state, passing visitId to
    /// the loader.
    /// </summary>
    public void LoadVisitMapTransition(string visitId, bool returnFromVisit)
    {
        if (mErrorState)
        {
            return;
        }
        Pop();

        GameState nextState = null;
        if (returnFromVisit)
        {
            nextState = new GamePlayGameState();
        }
        else
        {
            nextState = new VisitGameState();
        }
        string sceneName = returnFromVisit ? "Main" : "Visit";

        PvPLoadGameState loadState = new PvPLoadGameState(sceneName, returnFromVisit, nextState, visitId, String.Empty);
        Push(loadState);
    }

    public void LoadReplayTransition(int replayId)
    {
        if (mErrorState)
        {
            return;
        }
        Pop();
        // A replayId of -1 places a play state under the fade-in state; any other id pushes only
        // fade-in and loader.
        if ( replayId == -1)
        {
            mGameStates.Push(new GamePlayGameState());
        }
        mGameStates.Push(new FadeInGameState());

        ReplayLoadGameState rls= new ReplayLoadGameState(replayId);
        Push(rls);
    }

    bool rebootActivated = false;
    /// <summary>
    /// Only sets a flag; ExecuteReboot runs at the start of the next Update rather than inside the
    /// caller.
    /// </summary>
    public void Reboot()
    {
        rebootActivated = true;
    }

    public void SetConnectionErrorGameState()
    {
        string title        = GameData.Instance.data.Localization.Get( eLocalizationId.MSG_GEN_ERROR_POP_UP_CONNECTION_LOST_TITLE );
        string message      = GameData.Instance.data.Localization.Get( eLocalizationId.MSG_GEN_ERROR_POP_UP_CONNECTION_LOST );
        string buttonLabel  = GameData.Instance.data.Localization.Get( eLocalizationId.MSG_GEN_ERROR_POP_UP_CONNECTION_LOST_BTN );

        SetErrorGameState(title, message, buttonLabel);
    }

    public void SetMultipleDeviceErrorGameState()
    {
        string title        = GameData.Instance.data.Localization.Get( eLocalizationId.MSG_GEN_ERROR_POP_UP_CONNECTION_LOST_TITLE );
        string message      = GameData.Instance.data.Localization.Get( eLocalizationId.MSG_GEN_MULTIPLE_LOGIN_OLD_DEVICE );
        string buttonLabel  = GameData.Instance.data.Localization.Get( eLocalizationId.MSG_GEN_ERROR_POP_UP_CONNECTION_LOST_BTN );

        SetErrorGameState(title, message, buttonLabel);
    }

    public void SetServerVersionOutdatedGameState()
    {
        string title         = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_ERROR_POP_UP_SERVER_MAINTENANCE_TITLE);
        string message       = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_ERROR_POP_UP_SERVER_MAINTENANCE_CLIENT_NEW);
        string buttonLabel   = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_ERROR_POP_UP_SERVER_MAINTENANCE_BTN);

        SetErrorGameState(title, message, buttonLabel);
    }

    public void SetUpdateRequiredGameState()
    {
        string title         = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_ERROR_POP_UP_WRONG_CLIENT_VERSION_TITLE);
        string message       = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_ERROR_POP_UP_WRONG_CLIENT_VERSION);
        string buttonLabel   = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_ERROR_POP_UP_WRONG_CLIENT_VERSION_BTN);

        SetErrorGameState(title, message, buttonLabel);
    }

    /// <summary>
    /// Falls back to the connection-lost error when no message is given or the current local time
    /// is outside the start–end window. The times fill the localized text as the first and second
    /// format arguments in the short "g" pattern. The server text for the player's language is
    /// appended after a blank line when present.
    /// </summary>
    public void SetMaintenanceGameState(MaintenanceMessageDto maintenanceMsg)
    {
        if (maintenanceMsg == null)
        {
            SetConnectionErrorGameState();
            return;
        }

        // Both ISO 8601 strings are parsed and converted to local time so they compare with
        // DateTime.Now.
        DateTime startDate = maintenanceMsg.StartDate.FromIso8601String().ToLocalTime();
        DateTime endDate = maintenanceMsg.EndDate.FromIso8601String().ToLocalTime();

        DateTime now = DateTime.Now;
        if (startDate > now || endDate < now)
        {
            SetConnectionErrorGameState();
            return;
        }

        Localization localization = GameData.Instance.data.Localization;

        string title = localization.Get(eLocalizationId.MSG_GEN_ERROR_POP_UP_SERVER_MAINTENANCE_TITLE);
        string message = localization.Get(eLocalizationId.MSG_GEN_ERROR_POP_UP_SERVER_MAINTENANCE);
        message = String.Format(message, startDate.ToString("g"), endDate.ToString("g"));
        message += System.Environment.NewLine + System.Environment.NewLine;

        string langCode = localization.GetLanguageCode();
        if (maintenanceMsg.Message.ContainsKey(langCode))
        {
            message += maintenanceMsg.Message[langCode];
        }
        UniversalLogger.LogInfo(message);

        string buttonLabel = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_ERROR_POP_UP_SERVER_MAINTENANCE_BTN);

        SetErrorGameState(title, message, buttonLabel);
    }

    /// <summary>
    /// The server keep-alive timer is disabled even when an error is already showing; the rest runs
    /// only once. Every state gets OnEnd, a new base goes under, and Push ends that base before
    /// adding the error state. The error state's OnBegin comes on the next Update. mErrorState is
    /// set last because Push itself returns early once it is set.
    /// </summary>
    public void SetErrorGameState(string title, string msg, string buttonlabel)
    {
        if (Connection.Instance != null && Connection.Instance.Server != null)
            Connection.Instance.Server.EnableKeepAliveTimer(false, TimeSpan.FromSeconds(InputManager.InactivityLimitSec));

        if (mErrorState == true)
        {
            return;
        }

        //clear all previous game states and make it have only this one
        while(mGameStates.Count > 0)
        {
            mGameStates.Pop().OnEnd();
        }
        
        mGameStates.Push(new GameState());
        Push(new ErrorGameState(title, msg, buttonlabel));

        mErrorState = true;
    }

    /// <summary>
    /// Clears the flag first and ends every state, including the base; Pop is not used because it
    /// stops at one. It then destroys the object tagged SceneRoot and the one named Persistent,
    /// allowing asset destruction, and loads the Boot scene.
    /// </summary>
    void ExecuteReboot()
    {
        rebootActivated = false;

        while (mGameStates.Count > 0)
        {
            mGameStates.Pop().OnEnd();
        }

        GameObject sceneRoot = GameObject.FindGameObjectWithTag("SceneRoot");
        if (sceneRoot != null) GameObject.DestroyImmediate(sceneRoot);

        GameObject persistent = GameObject.Find("Persistent");
        if (persistent != null) GameObject.DestroyImmediate(persistent, true);

        Application.LoadLevel("Boot");
    }
}
