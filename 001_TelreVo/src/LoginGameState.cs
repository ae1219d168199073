/*
 * Drives login and the first load: OnBegin subscribes to connection events and fades to black. The
 * fade then loads the Loader or SplashLoader scene and sets a flag that makes Update initialize
 * the connection. When login completes, the player map is requested through the dispatcher along
 * with any cached end-of-battle state. A successful player response starts the target scene's
 * additive load; a locked account shows a dialog and arms a 180-second reboot, and other statuses
 * switch to an error state. Once the load is done and the world exists, Update initializes player
 * and world, preloads the next state and fades out, after which this state pops itself.
 */
using UnityEngine;
using System;
using TelreVo.Ninja;
using TelreVo.Ninja.GameData;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Extensions;
using TelreVo.Ninja.Game.Shared;
using JsonFx.Json;

public class LoginGameState : GameState 
{
    string              mNextScene;
    GameObject          Loader;
    /// <summary>
    /// Player response kept from OnGetPlayerComplete until BeginInitWorld uses it.
    /// </summary>
    GetPlayerResponseDto Dto;
    /// <summary>
    /// Set inside the fade-in callback and consumed by the next Update, which initializes the
    /// connection once.
    /// </summary>
    bool                mBeginLoad;
    bool                useSplash;
    /// <summary>
    /// Seconds left before an automatic reboot; -1 means disarmed.
    /// </summary>
    float               rebootCounter = -1;
    UIProgressBar       loadProgressBar = null;
    TextMesh            loadStatus;
    GameState           nextState;

    private bool gameDataLoaded = false;
    private float asyncLoadProgress = 0f;

    /// <summary>
    /// Cached battle passed to GetPlayerMap; null when absent, unreadable or from another data
    /// version.
    /// </summary>
    private EndBattle battle = null;

    public LoginGameState(string nextScene, GameState nextState, bool splash = false) 
    {
        mNextScene          = nextScene;
        mBeginLoad          = false;
        useSplash           = splash;
        this.nextState = nextState;

        // Any failure reading or deserializing the cached battle, including a null result whose
        // Version access throws, drops it and deletes the stored key so the next login does not
        // meet it again.
        try
        {
            if (Preferences.Instance.HasKey(Preferences.ePreferences.battleState))
            {
                UniversalLogger.LogInfo("[LoginGameState][Battle] Reading cached battle state");

                string battleJson = Preferences.Instance.Get(Preferences.ePreferences.battleState);
                battle = JsonReader.Deserialize<EndBattle>(battleJson);

                if (battle.Version != GameDataCommon.Version)   // only replay battles from the same build
                {
                    UniversalLogger.LogInfo("[LoginGameState][Battle] Incorrect version");
                    battle = null;
                    Preferences.Instance.Delete(Preferences.ePreferences.battleState);
                }
            }
        }
        catch (Exception exception)
        {
            UniversalLogger.LogInfo("Failed to read preferences EndBattle. Exception=" + exception.ToString());
            battle = null;
            Preferences.Instance.Delete(Preferences.ePreferences.battleState);
        }
    }
	
    /// <summary>
    /// The handlers added here are removed in OnEnd; the fade to black leads to OnFadeOut.
    /// </summary>
    public override void OnBegin() 
    {
        UniversalLogger.LogInfo("LoginGameState OnBegin");

        // subscribe to connection events
        Connection.Instance.OnLoginComplete += OnLoginComplete;
        Connection.Instance.OnGetPlayerComplete += OnGetPlayerComplete;
		
        GameStateManager.Instance.fader.FadeToBlack(OnFadeOut);
    }

    private void OnLoginComplete()
    {
        // Runs the map request through UnityThreadHelper's dispatcher rather than directly on the
        // calling thread.
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            UniversalLogger.LogInfo("LoginGameState OnLoginComplete");

            // initiate GetPlayerMap
            Connection.Instance.GetPlayerMap(this.battle);
        }, true);
    }

    private void OnGetPlayerComplete(GetPlayerResponseDto dto)
    {
        UniversalLogger.LogInfo("LoginGameState OnGetPlayerComplete");
        // Game data and bundle preloads start for every status, before the status is checked.
        GameData.Instance.Load();
        BundleManager.Instance.Preload();

        Dto = dto;
        if (dto.Status == OperationStatus.Ok)
        {
            // The cached battle is deleted only after a successful response.
            Preferences.Instance.Delete(Preferences.ePreferences.battleState);

            // use Flurry only on iOS
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // set flurry user id
                FlurryBinding.setUserId(dto.PlayerId);

                // send login event to Flurry
                Connection.SendFlurryEvent("Login");
            }

            // Only one shared level load may be in flight; a second is refused and logged, and
            // Update then waits on the existing operation.
            if (GameStateManager.Instance.async != null)
            {
                UniversalLogger.LogError("Failed to enter async load as there is already another in progress!");
            }
            else
            {
                GameStateManager.Instance.async = Application.LoadLevelAdditiveAsync(mNextScene);
            }
        }
        else if (dto.Status == OperationStatus.PlayerStateLocked)
        {
            ShowPlayerLockDialog();
            UniversalLogger.LogInfo("Player state is locked");
        }
        else
        {
            UniversalLogger.LogInfo("GetPlayer Error State: "+dto.Status);
            string msg = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_FATAL_ERROR_ACCOUNT);
            msg = String.Format(msg, Connection.Instance.Username);

            string okBtn = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_OKAY_BTN);
            GameStateManager.Instance.SetErrorGameState(String.Empty, msg, okBtn);
        }
    }

    private void ShowPlayerLockDialog()
    {
        string header = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_POPUP_HEADER_WARNING);
        string message = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_POPUP_UNDER_ATTACK);
        string buttonLabel = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_OKAY_BTN);

        // Arms the countdown in Update: a reboot fires after 180 seconds unless the player presses
        // the button first.
        rebootCounter = 180;

        UIModalPopup.Show(header, message, buttonLabel, OnPlayerLockRepro);
    }

    private void OnPlayerLockRepro(string result)
    {
        GameStateManager.Instance.Reboot();
    }

    /// <summary>
    /// Weights are 1 for the scene load, 0.2 for game data and 0.5 for audio, 1.7 in total; e.g.
    /// scene progress 0.9 with audio ready gives (0.9 + 0.5) / 1.7 ≈ 0.82. Once async is cleared
    /// the last value stays in asyncLoadProgress.
    /// </summary>
    float GetTotalProgress()
    {
        float fTotalProgress = 0;
        float fLoadedProgress = 0;

		fTotalProgress += 1f;
		//Feed the asynchronous loading 

		if (GameStateManager.Instance.async != null)
		{

			if (!GameStateManager.Instance.async.isDone)
			{
				asyncLoadProgress = GameStateManager.Instance.async.progress;
			}
			else
			{
                asyncLoadProgress = 1f;
			}
		}

		fLoadedProgress += asyncLoadProgress;

        fTotalProgress += 0.2f;
        if (gameDataLoaded)
        {
            fLoadedProgress += 0.2f;
        }

        fTotalProgress += 0.5f;
        if (BundleManager.Instance.AudioReady)
        {
            fLoadedProgress += 0.5f;
        }

        if (fTotalProgress == 0)
        {
            return 0f;
        }

        return  fLoadedProgress/fTotalProgress;
    }
	public override void Update(float deltaT)
    {
        // The bar is scaled to 0–100 and stops being updated once it reaches 100.
        if(loadProgressBar != null && loadProgressBar.value < 100)
        {
            loadProgressBar.value = Mathf.Clamp((GetTotalProgress() * 100f),0 ,100); 
        }


        // Initialization waits both for the additive load to finish and for World.Instance to
        // exist; async is cleared afterwards so this runs once and a new load can start.
        if (GameStateManager.Instance.async != null && GameStateManager.Instance.async.isDone && null != World.Instance)
        {
            BeginInitWorld();
            GameStateManager.Instance.async = null;
        }

        if (mBeginLoad)
        {
            Connection.Instance.Initialize();
            mBeginLoad = false;

			// The loader scene's bar and status text are looked up only now that it has loaded;
			// either may be absent.
			GameObject loadBar = GameObject.Find("LoaderProgressBar");
			if(loadBar != null)
			{
				loadProgressBar = loadBar.GetComponent<UIProgressBar>();
			}

            GameObject loadingText = GameObject.Find("LoaderStatus");
            if (loadingText != null)
            {
                loadStatus = loadingText.GetComponent<TextMesh>();

                var selectedLanguage = GameData.Instance.data.Localization.Language;

                // The font is picked by using the selected language's enum value as an index into
                // langFontMapping.
                Font langFont = GameData.Instance.langFontMapping[(int)selectedLanguage];
                GameUtils.ChangeFont(langFont, loadStatus.gameObject);

                loadStatus.text = GameData.Instance.data.Localization.Get (eLocalizationId.MSG_GEN_LOADING);
            }
        }

        // Counts down with frame time; reaching zero disarms the counter and requests a reboot.
        if (rebootCounter > -1f)
        {
            rebootCounter -= Time.deltaTime;
            if (rebootCounter <= 0f)
            {
                rebootCounter = -1f;
                GameStateManager.Instance.Reboot();
            }
        }
	}

    /// <summary>
    /// Both GameCenterManager handlers unsubscribe themselves after the first result, whichever
    /// arrives.
    /// </summary>
    static void OnPlayerAuthenticated()
    {
        GameCenterManager.playerAuthenticated -= OnPlayerAuthenticated;
        GameCenterManager.playerFailedToAuthenticate -= OnPlayerFailedToAuthenticate;
    }

    static void OnPlayerFailedToAuthenticate(string error)
    {
        // A cancelled sign-in removes the stored preference, so later world initializations skip
        // authentication.
        if (error.Contains("cancelled"))
        {
            UISetting.wasGameCenterLoginCancelled = true;
            Preferences.Instance.Delete(Preferences.ePreferences.loginGameCenter);
        }
        GameCenterManager.playerAuthenticated -= OnPlayerAuthenticated;
        GameCenterManager.playerFailedToAuthenticate -= OnPlayerFailedToAuthenticate;
    }

    void BeginInitWorld()
    {
        Player.Instance.InitializeFromServerLocal(Dto);

        // initialize world with data from server        
        World.Instance.InitializeFromServer(Dto, 0);
        
        Environment.Instance.SetPVPMode();

        if (Preferences.Instance.HasKey(Preferences.ePreferences.loginGameCenter))
        {
            // Removing before adding keeps each handler subscribed once even if this runs again.
            GameCenterManager.playerAuthenticated -= OnPlayerAuthenticated;
            GameCenterManager.playerAuthenticated += OnPlayerAuthenticated;

            GameCenterManager.playerFailedToAuthenticate -= OnPlayerFailedToAuthenticate;
            GameCenterManager.playerFailedToAuthenticate += OnPlayerFailedToAuthenticate;

            GameCenter.Instance.Authenticate();
        }

        // The next state is preloaded here, before the final fade and ahead of its OnBegin.
        nextState.Preload();
        GameStateManager.Instance.fader.FadeToBlack(OnLevelLoadComplete);
    }

    /// <summary>
    /// Runs when the fade to black finishes: post-initializes the world, destroys the loader object
    /// and pops this state, exposing the state pushed beneath it.
    /// </summary>
    void OnLevelLoadComplete()
    {
        World.Instance.PostInitialize();

        Loader = GameObject.FindWithTag("Loader");
        GameObject.DestroyObject(Loader);
        GameStateManager.Instance.Pop();
    }

    public override void OnEnd()
    {
        // cancel all coroutines
        GameStateManager.Instance.StopAllCoroutines();

        Connection.Instance.OnLoginComplete -= OnLoginComplete;
        Connection.Instance.OnGetPlayerComplete -= OnGetPlayerComplete;

        EtceteraBinding.hideActivityView();
    }

    /// <summary>
    /// Loads the loader scene non-additively while the screen is black, then fades in and flags
    /// Update to begin loading.
    /// </summary>
    void OnFadeOut()
    {
        if(useSplash)
            Application.LoadLevel("SplashLoader");
        else
            Application.LoadLevel("Loader");

        GameStateManager.Instance.fader.FadeIn(() =>
        {
            EtceteraBinding.showActivityView();
            mBeginLoad = true;
        });
    }

}
