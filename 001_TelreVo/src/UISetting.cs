/*
 * Runs the settings panel: it shows the player's ID, toggles music and sound, picks a language,
 * and offers Game Center sign-in, help and support. Show locks other input and calls Refresh.
 * Refresh clears the cached ID, asks the server for it, reads the music and sound preferences and
 * applies them to the audio and to the paired on/off buttons. The server reply only stores the ID,
 * and the periodic OnUIUpdate callback turned on in Start copies it to the label. Closing unlocks
 * input and, if the chosen language differs, asks for confirmation before saving it and rebooting.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Net;
using TelreVo.Ninja;
using TelreVo.Ninja.GameData;
using Store;

public class UISetting : UIEntity
{
  

    public UIButton closeBtn;

    // Player ID
    public UITextMeshShadow playerId;
    /// <summary>
    /// Stays empty while the server request is pending, and OnUIUpdate waits for it to become
    /// non-empty.
    /// </summary>
    private string playerIdStr;

    // Music set button
    public UIBorderToggleButton musicOnBtn;
    public UIBorderToggleButton musicOffBtn;
    /// <summary>
    /// Mirrors the stored music preference and defaults to true when none is saved.
    /// </summary>
    private bool isMusicOn = true;


    //Game Center
    public UIButton gameCenterBtn;
    public GameObject gameCenterOffBtn;
    /// <summary>
    /// Stops a second Game Center authentication from starting while one is still waiting for its
    /// callbacks.
    /// </summary>
    private bool gameCenterRequested = false;

    /// <summary>
    /// Static, so the cancel outlives this panel instance. It is set when an authentication error
    /// mentions "cancelled", and Refresh then forces the connect button off.
    /// </summary>
    public static bool wasGameCenterLoginCancelled;

    // Sound set button
    public UIBorderToggleButton soundOnBtn;
    public UIBorderToggleButton soundOffBtn;
    private bool isSoundOn = true;

    // Language set button
    public UISelection langSelection;
    string[] langList;

    // Help button
    public UIButton helpBtn;

    // Support button
    public UIButton supportBtn;

    public override string debugName()
    {
        return "Setting";
    }

    //-----------------------------------------------------------------------------
    public override void Start()
    {
        base.Start();

        closeBtn.evClick += OnClose;

        musicOnBtn.evClick += OnMusicClicked;
        musicOffBtn.evClick += OnMusicClicked;

        soundOnBtn.evClick += OnSoundClicked;
        soundOffBtn.evClick += OnSoundClicked;

        helpBtn.evClick += OnHelpClicked;
        supportBtn.evClick += OnSupportClicked;

        // Turns on the periodic OnUIUpdate callback at a 0.1 second interval so the ID label can
        // be filled once the server answers.
        isEnableUpdateUICallBack = true;
        uiUpdateInterval = 0.1f;

        gameCenterRequested = false;

        // True when the player is not authenticated, which offers the connect button. A remembered
        // cancel forces the off state instead.
        bool isGamCenterConnected = !GameCenter.Instance.IsPlayerAuthenticated();
        if (wasGameCenterLoginCancelled)
            isGamCenterConnected = false;

        gameCenterOffBtn.SetActive(!isGamCenterConnected);
        gameCenterBtn.gameObject.SetActive(isGamCenterConnected);
        // The click handler is attached only when the connect button is shown.
        if (isGamCenterConnected)
            gameCenterBtn.evClick += OnGameCenterConnect;
    }

    //-----------------------------------------------------------------------------
    public void Show()
    {
        // Other input stays locked while the panel is open, and OnClose releases it.
        InputManager.Instance.SetUIModalLock(true);
        SetActive(true);
        Refresh();
    }

    //-----------------------------------------------------------------------------
    private void GetPlayerId()
    {
        // Requests the ID only when the cache is empty, which Refresh ensures just before calling
        // this.
        if (playerIdStr == string.Empty)
        {
            ServiceClient server = Connection.Instance.Server;
            server.GetUserId(OnGetUserId);
        }
    }

    //-----------------------------------------------------------------------------
    private void OnGameCenterConnect(System.Object sender)
    {
        // Ignores repeat clicks while a request is outstanding.
        if (gameCenterRequested)
            return;

        if (!GameCenter.Instance.IsPlayerAuthenticated())
        {
            gameCenterBtn.SetActive(false);
            gameCenterOffBtn.gameObject.SetActive(true);
            GameCenter.Instance.Authenticate();

            // Each result handler unsubscribes both handlers when it fires, so a request leaves
            // none behind.
            GameCenterManager.playerAuthenticated += OnPlayerAuthenticated;
            GameCenterManager.playerFailedToAuthenticate += OnPlayerAuthenticateFail;

            gameCenterRequested = true;

        }
    }

    private void OnPlayerAuthenticated()
    {
        gameCenterRequested = false;
        GameCenterManager.playerAuthenticated -= OnPlayerAuthenticated;
        GameCenterManager.playerFailedToAuthenticate -= OnPlayerAuthenticateFail;
        // Records a successful sign-in as the string "true" in preferences.
        Preferences.Instance.Set(Preferences.ePreferences.loginGameCenter, "true");

        if (gameObject != null)
        {
            gameCenterRequested = false;
        }

        if (Preferences.Instance != null)
        {
            Preferences.Instance.Set(Preferences.ePreferences.loginGameCenter, "true");
        }
    }
    private void OnPlayerAuthenticateFail(string error)
    {
        // A cancellation is kept in the static flag. Any other error only ends the request and
        // shows the off button.
        if (error.Contains("cancelled"))
            wasGameCenterLoginCancelled = true;

        GameCenterManager.playerAuthenticated -= OnPlayerAuthenticated;
        GameCenterManager.playerFailedToAuthenticate -= OnPlayerAuthenticateFail;

        if (gameObject == null)
            return;
        
        gameCenterRequested = false;

        gameCenterBtn.SetActive(false);
        gameCenterOffBtn.gameObject.SetActive(true);

        Preferences.Instance.Set(Preferences.ePreferences.loginGameCenter, "false");
    }

    //-----------------------------------------------------------------------------
    private void OnGetUserId(Response response)
    {
        // A null payload leaves the ID empty, so the label keeps waiting.
        GetUserIdResponseDto res = (GetUserIdResponseDto)response.Object;
        if (res == null)
        {
            return;
        }
        playerIdStr = res.UserId;
    }

    //-----------------------------------------------------------------------------
    public override void OnUIUpdate()
    {
        base.OnUIUpdate();

        // The ID is written once, and then the callback is switched off.
        if (playerIdStr != string.Empty)
        {
            playerId.SetText(playerIdStr);
            isEnableUpdateUICallBack = false;
        }

    }

    //-----------------------------------------------------------------------------
    public void Refresh()
    {
        playerIdStr = string.Empty;
        GetPlayerId();

        {
            // A missing preference means on. A stored value must parse as a bool, such as "False"
            // saved by bool.ToString, because bool.Parse throws otherwise.
            string strMusicEnable = Preferences.Instance.Get(Preferences.ePreferences.music);
            isMusicOn = true;

            if (strMusicEnable != null)
            {
                isMusicOn = bool.Parse(strMusicEnable);
            }
        }

        {
            string strSoundEnable = Preferences.Instance.Get(Preferences.ePreferences.sound);
            isSoundOn = true;
            if (strSoundEnable != null)
            {
                isSoundOn = bool.Parse(strSoundEnable);
            }
        }

        // Applies the preferences to the audio before updating the buttons.
        PlaylistController.MuteMusic(!isMusicOn);
        MasterAudio.MuteAllGroup(!isSoundOn);

        // In each pair only the button that would change the state stays clickable. With music on,
        // the on button shows set and is disabled, while the off button is enabled.
        musicOnBtn.SetState(isMusicOn);
        musicOnBtn.Enabled = !isMusicOn;

        musicOffBtn.SetState(!isMusicOn);
        musicOffBtn.Enabled = isMusicOn;

        soundOnBtn.SetState(isSoundOn);
        soundOnBtn.Enabled = !isSoundOn;

        soundOffBtn.SetState(!isSoundOn);
        soundOffBtn.Enabled = isSoundOn;

        Localization Localize = GameData.Instance.data.Localization;
        
        // The current language's enum value is used as the selector index, and OnClose casts the
        // index back, so the list order must match eLanguages.
        UIGuild_Create.FillLang(langSelection, false);
        langSelection.Select((int)Localize.Language);

        // A cancelled sign-in overrides whatever Start chose for the Game Center buttons.
        if (wasGameCenterLoginCancelled)
        {
            gameCenterRequested = false;
            gameCenterBtn.SetActive(false);
            gameCenterOffBtn.gameObject.SetActive(true);
        }
    }

    //-----------------------------------------------------------------------------
    public void OnClose(UIButton sender)
    {
        // Destroys any help panel opened from this screen.
        if (UIMain.Instance.help != null)
        {
            Destroy(UIMain.Instance.help.gameObject);
            UIMain.Instance.help = null;
        }

        InputManager.Instance.SetUIModalLock(false);
        gameObject.SetActive(false);
        Localization Localize = GameData.Instance.data.Localization;
        // A changed language is not applied here. The message box asks first, and its OK handler
        // applies it.
        Localization.eLanguages curLang = (Localization.eLanguages)langSelection.current;

        if (GameData.Instance.data.Localization.Language != curLang)
        {
            UIMain.Instance.messageBox.Open(Localize.Get(eLocalizationId.MSG_GEN_POPUP_CHANGE_LANGUAGE_TITLE), Localize.Get(eLocalizationId.MSG_GEN_POPUP_CHANGE_LANGUAGE), OnSettingLanguages_OK, OnSettingLanguages_Cancel);
        }

    }

    /// <summary>
    /// Cancel keeps the old language. The selector is reset to it on the next Refresh.
    /// </summary>
    public void OnSettingLanguages_Cancel()
    {

    }
    public void OnSettingLanguages_OK()
    {
        Localization localization = GameData.Instance.data.Localization;
        Localization.eLanguages curLang = (Localization.eLanguages)langSelection.current;

        // Rechecks the change, then saves the language code, switches the localization and reboots
        // the game state.
        if (GameData.Instance.data.Localization.Language != curLang)
        {
            Preferences.Instance.Set(Preferences.ePreferences.language, Localization.GetLanguageCode(curLang));
            localization.SetLanguage(curLang);
            GameStateManager.Instance.Reboot();
        }
    }

    //-----------------------------------------------------------------------------
    public void OnMusicClicked(UIButton sender)
    {
        // Flips the flag, applies the mute, updates both buttons as Refresh does and saves the
        // value as "True" or "False".
        isMusicOn = !isMusicOn;

        PlaylistController.MuteMusic(!isMusicOn);

        musicOnBtn.SetState(isMusicOn);
        musicOnBtn.Enabled = !isMusicOn;

        musicOffBtn.SetState(!isMusicOn);
        musicOffBtn.Enabled = isMusicOn;

        Preferences.Instance.Set(Preferences.ePreferences.music, isMusicOn.ToString());
    }

    //-----------------------------------------------------------------------------
    public void OnSoundClicked(UIButton sender)
    {
        // Works like the music toggle, but mutes all MasterAudio groups.
        isSoundOn = !isSoundOn;

        MasterAudio.MuteAllGroup(!isSoundOn);

        soundOnBtn.SetState(isSoundOn);
        soundOnBtn.Enabled = !isSoundOn;

        soundOffBtn.SetState(!isSoundOn);
        soundOffBtn.Enabled = isSoundOn;

        Preferences.Instance.Set(Preferences.ePreferences.sound, isSoundOn.ToString());

    }

    //-----------------------------------------------------------------------------
    public void OnSupportClicked(UIButton sender)
    {
        Localization Localize = GameData.Instance.data.Localization;
        string sUrl = string.Empty;

        // Language value 0 opens HomePageEn, and any other language opens HomePageJp.
        if ((int)Localize.Language == 0)
            sUrl = Connection.Instance.HomePageEn;
        else
            sUrl = Connection.Instance.HomePageJp;

        Application.OpenURL(sUrl);
    }

    //-----------------------------------------------------------------------------
    public void OnHelpClicked(UIButton sender)
    {
        // Hides the settings and creates the help panel from its prefab once under the same
        // parent, then reuses it. OnClose destroys it.
        SetActive(false);
        if (UIMain.Instance.help == null)
        {
            GameObject obj = GameObject.Instantiate(UIMain.Instance.helpPrefab) as GameObject;
            obj.transform.parent = transform.parent;
            UIMain.Instance.help = obj.GetComponent<UIHelp>();
        }

        UIMain.Instance.help.Show();

    }
};
